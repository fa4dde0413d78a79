/*
 * Serializes and deserializes object graphs with BinaryFormatter or SoapFormatter, using binary
 * unless a caller names another format. Each thread builds its own formatters, selector and binder
 * on first use, filling them from the configured selector and binder types. Every public call
 * funnels into SerializeInternal or DeserializeInternal. These first make sure the thread's
 * objects exist, then store the caller's context on the thread's selector before the formatter
 * runs. CloneObjectBySerialization sends one object through both directions on a single memory
 * stream to get a deep copy.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;

using SydaRel.API;


namespace SydaRel.API.Data.Serialization
{
	/// <summary>
	/// Serialization tools.
	/// </summary>
	public class SerializationTools
	{
		/// <summary>
		/// Xml selects the SOAP formatter and Binary the binary one.
		/// </summary>
		public enum FormatterType
		{
			Xml,
			Binary
		}
		
		const FormatterType defaultFormatterType = FormatterType.Binary;

		
		/// <summary>
		/// Thread-static, so each thread gets its own formatter and concurrent calls never share
		/// one; on every new thread the field starts as null.
		/// </summary>
		[ThreadStatic]
		static BinaryFormatter binaryFormatter;
		
		[ThreadStatic]
		static SoapFormatter soapFormatter;

		[ThreadStatic]
		static SydaRelSelectorBase selector = null;


		static void CreateThreadObjects()
		{
			// Only binaryFormatter is checked, because the selector, the binder and both
			// formatters are built together in this one pass and so exist or not together on a
			// thread.
			if(binaryFormatter == null)
			{
				// selector
				
				selector = new SydaRelSelectorBase();
				selector.selectorsList = new ArrayList();

				// One instance of each configured selector type is created through its
				// parameterless constructor and kept, in order, in the composite selector's list.
				foreach(Type t in Configuration.Selectors)
				{
					Debugger.Event("Adding selector {0}", t);
					selector.selectorsList.Add(Activator.CreateInstance(t) as ISurrogateSelector);
				}


				// binder
				
				SydaRelBinder binder = new SydaRelBinder();
				
				ArrayList binders = new ArrayList();
				foreach(Type t in Configuration.Binders)
				{
					Debugger.Event("Adding binder {0}", t);
					binders.Add(Activator.CreateInstance(t) as ICMLibBinder);
				}
				binder.binders = binders.ToArray(typeof(ICMLibBinder)) as ICMLibBinder[];

				
				// formaters
				
				binaryFormatter = new BinaryFormatter();
				// Simple assembly style lets deserialization accept an assembly whose version
				// differs from the one used when serializing.
				binaryFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
				binaryFormatter.TypeFormat = FormatterTypeStyle.XsdString;
				binaryFormatter.Binder = binder;
				binaryFormatter.SurrogateSelector = selector;
				
				soapFormatter = new SoapFormatter();
				soapFormatter.AssemblyFormat = FormatterAssemblyStyle.Simple;
				soapFormatter.TypeFormat = FormatterTypeStyle.XsdString;
				// Both formatters share one binder and one selector, so binary and XML output
				// resolve types and surrogates the same way.
				soapFormatter.Binder = binder;
				soapFormatter.SurrogateSelector = selector;
			}
		}
		
		static void SerializeInternal(
			FormatterType formatter, object o, object context, Stream stream)
		{
			if(o == null)
				throw new ArgumentNullException("o");

			if(stream == null)
				throw new ArgumentNullException("stream");
			
			CreateThreadObjects();
			
			// The context stays on this thread's selector after the call returns; only the next
			// call on the same thread replaces it.
			selector.Context = context;
			
			Debugger.Event("Serializing {0}", o.GetType());
			
			switch(formatter)
			{
				case FormatterType.Binary:
					binaryFormatter.Serialize(stream, o);
					break;
					
				case FormatterType.Xml:
					soapFormatter.Serialize(stream, o);
					break;
					
				default:
					// Only an integer cast to FormatterType outside the two defined values reaches
					// this branch.
					throw new ApplicationException();
			}
			
			Debugger.Event("Done serializing");
		}
		
		static object DeserializeInternal(
			FormatterType formatter, Stream stream, object context)
		{
			if(stream == null)
				throw new ArgumentNullException("stream");
			
			CreateThreadObjects();
			
			selector.Context = context;
			
			switch(formatter)
			{
				case FormatterType.Binary:
					return binaryFormatter.Deserialize(stream);
					
				case FormatterType.Xml:
					return soapFormatter.Deserialize(stream);
					
				default:
					throw new ApplicationException();
			}
		}
		
		static void CheckObject(object obj)
		{
		}

		public static void Serialize(object o, Stream stream)
		{
			Serialize(o, null, stream);
		}
		
		public static void Serialize(object o, object context, Stream stream)
		{
			Serialize(o, context, stream, defaultFormatterType);
		}
		
		public static void Serialize(object o, object context, Stream stream, FormatterType formatterType)
		{
			SerializeInternal(formatterType, o, context, stream);
		}
		
		public static object Deserialize(Stream stream)
		{
			return Deserialize(stream, null, defaultFormatterType);
		}

		public static object Deserialize(Stream stream, object context)
		{
			return Deserialize(stream, context, defaultFormatterType);
		}

		public static object Deserialize(Stream stream, object context, FormatterType formatterType)
		{
			object result = DeserializeInternal(formatterType, stream, context);
			CheckObject(result);
			return result;
		}
		
		public static byte[] SerializeToBuffer(object o, object context)
		{
			MemoryStream ms = new MemoryStream();

			SerializeInternal(defaultFormatterType, o, context, ms);

			ms.Seek(0, SeekOrigin.Begin);
			// ToArray copies every written byte whatever the position, so the returned array holds
			// the complete serialized graph.
			return ms.ToArray();
		}
		
		public static object DeserializeBuffer(byte[] buffer, object context)
		{
			// Reads with the default binary formatter, which pairs it with SerializeToBuffer.
			MemoryStream ms = new MemoryStream(buffer);
			
			object o = DeserializeInternal(defaultFormatterType, ms, context);
			CheckObject(o);
			return o;
		}
		
		/// <summary>
		/// Make a deep clone copy of an object. All object to clone should suport
		/// serialization.
		/// </summary>
		/// <param name="source">Source object.</param>
		/// <param name="context">Serialization context for our selector.</param>
		/// <returns>Deep clone of an object.</returns>
		public static object CloneObjectBySerialization(object source, object context)
		{
			Debugger.Event("CloneObjectBySerialization");
			
			if(source == null)
				throw new ArgumentNullException("source");
			
			MemoryStream st = new MemoryStream();

			Serialize(source, context, st);
			
			// Rewinds to the start, because serializing left the position at the end and
			// deserializing from there would find no data.
			st.Seek(0, SeekOrigin.Begin);
			try
			{
				return Deserialize(st, context);
			}
			finally
			{
				// Runs whether deserialization succeeds or throws.
				st.Close();
			}
		}
	}
}
