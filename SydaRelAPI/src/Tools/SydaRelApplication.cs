/*
 * Static helpers on the current application domain; the private constructor means the class is
 * never instantiated.
 */
using System;
using System.Collections;
using System.Reflection;
using SydaRel.API.Reflection;
using SydaRel.API.IO;
namespace SydaRel.API.Tools {
	public class SydaRelApplication {
		#region Private constructor
		private SydaRelApplication() {}
		#endregion

		#region Diagnostics

		public static string DescribeLoadedAssemblies(bool includeSystem) {
			ArrayList assemblies= new ArrayList(AppDomain.CurrentDomain.GetAssemblies());
			ArrayList include= new ArrayList();
			foreach(Assembly assembly in assemblies) {
				if(!includeSystem) {
					string name= assembly.GetName().Name;
					// Without includeSystem, skips assemblies whose simple name starts with
					// "mscorlib" or equals "System" in any case; "System.Xml", for example, is
					// still included.
					if(name.StartsWith("mscorlib") || name.ToUpper()== "SYSTEM") continue;
				}
				include.Add(assembly);
			}
			return Reflection.Tools.DescribeAssemblies(include.ToArray(typeof(Assembly)) as Assembly[]);
		}
		#endregion

		#region Base folder approach

		public static string BaseFolder {
			get {
				return AppDomain.CurrentDomain.BaseDirectory;
			}
		}
		#endregion
	}
}
