/*
 * Process-wide static lists of selector and binder types, filled through AddSelector and AddBinder
 * and internal to this assembly.
 */
using System;
using System.Collections;
namespace SydaRel.API.Data.Serialization {
	public class Configuration {
		#region Internal static parts

		static internal ArrayList Selectors= new ArrayList();
		static internal ArrayList Binders= new ArrayList();

		#endregion
		#region Public static methods

		public static void AddSelector(Type selector) {
			Selectors.Add(selector);
		}
		public static void AddBinder(Type binder) {
			Binders.Add(binder);
		}
		#endregion
	}
}
