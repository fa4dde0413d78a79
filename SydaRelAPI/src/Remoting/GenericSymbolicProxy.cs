using System;
using System.Reflection;
namespace SydaRel.API.Remoting {
	[Serializable]
	public class GenericSymbolicProxy: IGenericSymbolicProxy {
		public object InvokeTarget= null;
		public GenericSymbolicProxy(object target) {
			InvokeTarget= target;
		}

		public object Invoke(string method) {
			return Invoke(method, new object[0]);
		}
		/// <summary>
		/// Overloads are chosen by the runtime types of the arguments. A null argument, marked
		/// typeof(void), has no type to look up by, so such a call is bound by the runtime's
		/// default binder, where null fits any parameter that can hold it. Declared base or
		/// interface parameter types only match when the runtime type is an exact fit.
		/// </summary>
		public object Invoke(string method, params object[] args) {
			Type[] types;
			if(args== null) {
				types= new Type[0];
			} else {
				types= new Type[args.Length];
				for(int i=0;i<args.Length;++i)
					types[i]= args[i]== null? typeof(void): args[i].GetType();
			}
			if(Array.IndexOf(types, typeof(void))>= 0)
				return InvokeTarget.GetType().InvokeMember(method, BindingFlags.InvokeMethod| BindingFlags.Public| BindingFlags.Instance, null, InvokeTarget, args);
			// Only public instance members are found, which is the default for GetMethod and
			// GetProperty.
			MethodInfo mi= InvokeTarget.GetType().GetMethod(method, types);
			if(mi== null) throw new ArgumentException("Method '"+method+"' not found.");
			return mi.Invoke(InvokeTarget, args);
		}
		public object Get(string name) {
			PropertyInfo pi= InvokeTarget.GetType().GetProperty(name);
			if(pi== null) throw new ArgumentException("Property '"+name+"' not found.");
			return pi.GetValue(InvokeTarget, null);
		}
		public void Set(string name, object val) {
			PropertyInfo pi= InvokeTarget.GetType().GetProperty(name);
			if(pi== null) throw new ArgumentException("Property '"+name+"' not found.");
			pi.SetValue(InvokeTarget, val, null);
		}
	}
}
