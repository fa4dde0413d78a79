/*
 * A surrogate selector that serves XmlDocument with SurrogateForXmlDocument and otherwise asks its
 * child selectors before falling back to the base SurrogateSelector. A Context value set on it is
 * copied down to every child.
 */
using System;
using System.Collections;
using System.Xml;
using System.Runtime.Serialization;
namespace SydaRel.API.Data.Serialization {
	public class SydaRelSelectorBase: SurrogateSelector {
		object context;

		internal ArrayList selectorsList;

		public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector) {
			if(selectorsList!= null) {
				if(type== typeof(XmlDocument)) {
					selector= this;
					return new SurrogateForXmlDocument();
				}
				// Walks from the end, so the last-added child selector gets the first chance, and
				// the first non-null surrogate wins.
				for(int i= selectorsList.Count-1;i>= 0;--i) {
					ISurrogateSelector s= selectorsList[i] as ISurrogateSelector;
					ISurrogateSelector ss;
					ISerializationSurrogate ret= s.GetSurrogate(type, context, out ss);
					if(ret!= null) {
						selector= ss;
						return ret;
					}
				}
			}
			return base.GetSurrogate(type, context, out selector);
		}

		public object Context {
			get {
				return context;
			}
			// Setting Context pushes the value to every child selector. Every entry in
			// selectorsList must be a SydaRelSelectorBase, or the foreach cast throws.
			set {
				context= value;
				if(selectorsList!= null) {
					foreach(SydaRelSelectorBase selector in selectorsList)
						selector.Context= value;
				}
			}
		}
	}
}
