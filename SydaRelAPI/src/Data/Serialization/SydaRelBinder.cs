/*
 * Resolves a serialized assembly and type name by asking each ICMLibBinder in array order. The
 * first that returns true supplies the type. Otherwise Type.GetType on "typeName, assemblyName"
 * decides.
 */
using System; 
using System.Runtime.Serialization;
namespace SydaRel.API.Data.Serialization {
	sealed class SydaRelBinder : SerializationBinder {
		internal ICMLibBinder[] binders;

		public override Type BindToType(string assemblyName, string typeName) {
			Type type= null;
			foreach(ICMLibBinder b in binders) {
				if(b.BindToType(assemblyName, typeName, ref type)) {
					Debugger.Event("Binding to {0} for {1}, {2}", type.FullName, assemblyName, typeName);
					return type;
				}
			}
			Debugger.Event("Binding to default type for {0}, {1}", assemblyName, typeName);
			return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName)); 
		}
	}
}
