using System;
using System.Reflection;
using System.Reflection.Emit;

namespace SydaRel.API.Reflection.Emit
{
	/// <summary>
	/// A named run-time dynamic assembly with one module, in which types are defined.
	/// </summary>
	public class DynamicModule
	{
		public readonly ModuleBuilder Module;

		public DynamicModule(string name)
		{
			AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
			Module = ab.DefineDynamicModule(name);
		}
	}
}
