/*
 * Builds at run time a class that derives from GenericProxy and implements a given set of
 * interfaces by forwarding every call to InvokeTarget.Invoke, passing the method name and its
 * arguments in an object array. Generated types live in one shared dynamic module created by the
 * static constructor. A type is reused when the same interface list is requested again. Properties
 * are declared before methods so that each get_ or set_ method can be attached to its property as
 * it is emitted.
 */
using System;
using System.Collections;
using SydaRel.API.Remoting;

namespace SydaRel.API.Reflection.Emit
{
	using System.Reflection;
	using System.Reflection.Emit;
	
	/// <summary>
	/// http://www.ondotnet.com/pub/a/dotnet/2002/10/14/emitreflection.html?page=3
	/// </summary>
	public class GenericProxyBuilder
	{
		static DynamicModule module;
		private static void DefineModule()
		{
			module = new DynamicModule("GenericProxyImplementations");
		}
		static GenericProxyBuilder()
		{
			DefineModule();
		}
		internal static Type ImplementGenericProxy(Type[] interfaces)
		{
			lock (typeof(GenericProxyBuilder))
			{
				ILGenerator ilMethod;
				string typeName = string.Empty;
				for (int i = 0; i < interfaces.Length; i++)
				{
					typeName += "_IOf_" + interfaces[i].FullName + "_" + interfaces[i].AssemblyQualifiedName;
				}
				// The name depends on the order of the interfaces, so the same set in another
				// order yields a separate type.
				typeName = "_Impl_" + typeName.GetHashCode();
				// The lookup and the definition both run under the lock, so two threads cannot
				// define the same name.
				Type ret = module.Module.GetType(typeName);
				if (ret != null)
					return ret;

				Type parentType = typeof(GenericProxy);
				TypeBuilder tb = module.Module.DefineType(typeName,
					TypeAttributes.Public | TypeAttributes.Serializable,
					parentType);

				foreach (Type newInterface in interfaces)
				{
					tb.AddInterfaceImplementation(newInterface);
				}

				foreach (Type newInterface in interfaces)
				{
					foreach (EventInfo ei in newInterface.GetEvents())
					{
						tb.DefineEvent(ei.Name, ei.Attributes, ei.EventHandlerType);
					}
				}
				Hashtable propertyBuilders = new Hashtable();
				foreach (Type newInterface in interfaces)
				{
					foreach (PropertyInfo pi in newInterface.GetProperties())
					{
						// Index parameter types are read from the property itself, so setter-only
						// properties and overloaded indexers work too.
						ParameterInfo[] indexArgs = pi.GetIndexParameters();
						Type[] indexTypes = new Type[indexArgs.Length];
						for (int i = 0; i < indexArgs.Length; i++)
						{
							indexTypes[i] = indexArgs[i].ParameterType;
						}
						PropertyBuilder p = tb.DefineProperty(pi.Name, pi.Attributes, pi.PropertyType, indexTypes);

						EmitHelpers.ImplementPropertyAttributes(pi, p);
						propertyBuilders[pi.Name] = p;
					}
				}
				foreach (Type newInterface in interfaces)
				{
					foreach (MethodInfo mi in newInterface.GetMethods())
					{
						Type[] types = new Type[mi.GetParameters().Length];
						int ind = 0;
						foreach (ParameterInfo p in mi.GetParameters())
						{
							types[ind] = p.ParameterType;
							ind++;
						}

						MethodBuilder mb = tb.DefineMethod(
							mi.Name,
							MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Virtual,
							mi.ReturnType,
							types);
						int paramInd = 1;
						bool hasOut = false;
						foreach (ParameterInfo p in mi.GetParameters())
						{
							if (p.IsOut || p.IsRetval)
								hasOut = true;
							mb.DefineParameter(paramInd, p.Attributes, p.Name);
							paramInd++;
						}

						ilMethod = mb.GetILGenerator();
						// Any out or retval parameter makes the whole method throw
						// NotSupportedException when called.
						if (hasOut)
						{
							ilMethod.ThrowException(typeof(NotSupportedException));
						}
						else
						{
						
							// The call needs this stack: this.InvokeTarget, the method name, then
							// the argument array or null.
							ilMethod.Emit(OpCodes.Ldarg_0);
							ilMethod.Emit(OpCodes.Ldfld, parentType.GetField("InvokeTarget", BindingFlags.Instance | BindingFlags.NonPublic));
							ilMethod.Emit(OpCodes.Ldstr, mb.Name);
							if (ind > 0)
							{
								ilMethod.Emit(OpCodes.Ldc_I4, ind);
								ilMethod.Emit(OpCodes.Newarr, typeof(object));
								for (int i = 0; i < ind; i++)
								{
									ilMethod.Emit(OpCodes.Dup);
									ilMethod.Emit(OpCodes.Ldc_I4, i);
									// Argument i is at position i + 1 because position 0 is this.
									ilMethod.Emit(OpCodes.Ldarg, i + 1);
									// A ref parameter passes the value it points to.
									Type argType = types[i].IsByRef ? types[i].GetElementType() : types[i];
									if (types[i].IsByRef)
										ilMethod.Emit(OpCodes.Ldobj, argType);
									if (argType.IsValueType)
										ilMethod.Emit(OpCodes.Box, argType);
									// Value types are boxed so that every element fits the object
									// array.
									ilMethod.Emit(OpCodes.Stelem_Ref);
								}
							}
							else
							{
								ilMethod.Emit(OpCodes.Ldnull);
							}
							ilMethod.Emit(OpCodes.Callvirt, typeof(IGenericSymbolicProxy).GetMethod("Invoke",
								new Type[] { typeof(string), typeof(object[]) }));
							// A void method discards Invoke's result, a value-type return is
							// unboxed and copied out, and a reference return is left as is.
							if (mi.ReturnType == typeof(void))
							{
								ilMethod.Emit(OpCodes.Pop);
							}
							else if (mi.ReturnType.IsValueType)
							{
								ilMethod.Emit(OpCodes.Unbox, mi.ReturnType);
								ilMethod.Emit(OpCodes.Ldobj, mi.ReturnType);
							}
						}
						ilMethod.Emit(OpCodes.Ret);

						// Accessors are matched to properties by the name after the prefix, e.g.
						// get_Count to Count; a name with no matching property stays a plain
						// method.
						if (mi.Name.StartsWith("get_"))
						{
							PropertyBuilder p = propertyBuilders[mi.Name.Substring("get_".Length)] as PropertyBuilder;
							if (p != null)
							{
								p.SetGetMethod(mb);
							}
						}

						if (mi.Name.StartsWith("set_"))
						{
							PropertyBuilder p = propertyBuilders[mi.Name.Substring("set_".Length)] as PropertyBuilder;
							if (p != null)
							{
								p.SetSetMethod(mb);
							}

						}

						// Binds the emitted method to the interface method it implements.
						tb.DefineMethodOverride(mb, mi);
					}
				}
				return tb.CreateType();
			}
		}
	}
}
