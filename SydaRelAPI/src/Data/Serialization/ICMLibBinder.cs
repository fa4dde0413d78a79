/*
 * Maps an assembly name and a type name onto a Type passed by reference.
 */
using System;

namespace SydaRel.API.Data.Serialization
{
	public interface ICMLibBinder
	{
		bool BindToType(string assemblyName, string typeName, ref Type targetType);
	}
}
