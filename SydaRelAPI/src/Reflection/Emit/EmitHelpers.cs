/*
 * Static hooks that receive an interface member and the builder emitted for it;
 * GenericProxyBuilder invokes ImplementPropertyAttributes directly, so it must be assigned first.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace SydaRel.API.Reflection.Emit
{
	public class EmitHelpers
	{
		public delegate void ImplementMethodAttributesHandler(MethodInfo member, MethodBuilder mBuilder);
		public delegate void ImplementPropertyAttributesHandler(PropertyInfo member, PropertyBuilder mBuilder);
		public static ImplementMethodAttributesHandler ImplementMethodAttributes;
		public static ImplementPropertyAttributesHandler ImplementPropertyAttributes;
	}
}
