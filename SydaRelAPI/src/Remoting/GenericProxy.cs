/*
 * Creates an instance of the type GenericProxyBuilder produces for the given interfaces. It then
 * hands that instance the symbolic proxy through the protected InvokeTarget field.
 */
using System; 
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Proxies;

using SydaRel.API.Reflection.Emit;

namespace SydaRel.API.Remoting {
	public class GenericProxy: IGenericProxy {
		#region Create

		public static GenericProxy Create(IGenericSymbolicProxy proxy, params Type[] interfaces) {
			Type type= GenericProxyBuilder.ImplementGenericProxy(interfaces);
			GenericProxy gp= Activator.CreateInstance(type) as GenericProxy;
			gp.InvokeTarget= proxy;
			return gp;
		}
		#endregion

		protected IGenericSymbolicProxy InvokeTarget;
	}
}
