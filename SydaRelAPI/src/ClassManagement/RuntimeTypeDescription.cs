/*
 * Holds a type's identity as two strings, its full name and its assembly's full name, either read
 * from a Type or given directly.
 */
using System;
namespace SydaRel.API.ClassManagement
{
	[Serializable]
	public class RuntimeTypeDescription
	{
		readonly string typeName;
		readonly string typeAssembly;
		public RuntimeTypeDescription(Type type)
		{
			typeName = type.FullName;
			typeAssembly = type.Assembly.FullName;
		}
		public RuntimeTypeDescription(string assemblyName, string typeName)
		{
			this.typeName = typeName;
			this.typeAssembly = assemblyName;
		}
		public string FullName
		{
			get { return typeName; }
		}
		public string Assembly
		{
			get { return typeAssembly; }
		}
		/// <summary>
		/// The assembly comes first, then the type, e.g. "Lib, Lib.Foo".
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, {1}", typeAssembly, typeName);
		}
	}
}
