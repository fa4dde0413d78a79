using System;
using System.Runtime.CompilerServices;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.IO;

using SydaRel.API;
using SydaRel.API.Data.Serialization;
using SydaRel.API.Debug;
using SydaRel.API.Debug.Writers;

namespace SydaRel.API
{
	/// <summary>
	/// Debugger.
	/// <remarks>
	/// Debugger works in dispatcher agent. Production code never uses
	/// system console, it just puts messages on stack. These messages
	/// will be processed by debugger agent at unpredicted moment. Moreover,
	/// callers can never be sure that message will be displayed (assume
	/// application crash just after debugger message statement). So
	/// debugger polls it facilities constantly.
	/// </remarks>
	/// </summary>
	public class Debugger
	{
		static readonly object syncRoot = new object();
		/// <summary>
		/// Held while events are written and while writers change, taken before syncRoot.
		/// </summary>
		static readonly object writeSyncRoot = new object();

		private static IEventWriter[] writers = new IEventWriter[] { };

		/// <summary>
		/// List of caller's types which will be ignored.
		/// </summary>
		static readonly string[] ignoreClasses = new string[]
		{
		};


		static Queue eventQueue = new Queue();
		
		static bool shutdownRequest = false;
		static ManualResetEvent shutdownApproved = new ManualResetEvent(false);
		static bool Enabled = true;
		
		Debugger()
		{
		}
		
		static Debugger()
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
			
			Thread th = new Thread(new ThreadStart(DebuggerThread));
			// a background thread, so a program that never calls Close still ends
			th.IsBackground = true;
			th.Start();
		}
		
		
		public static void Close()
		{
			Event("Debugger shutdown requested");
			shutdownRequest = true;
			shutdownApproved.WaitOne();
		}
		

		public static void AddWriter(IEventWriter writer)
		{
			lock(writeSyncRoot)
			{
				WriteEvents();
				IEventWriter[] newWriters = new IEventWriter[writers.Length + 1];
				writers.CopyTo(newWriters, 0);
				newWriters[newWriters.Length - 1] = writer;
				writers = newWriters;
			}
		}
		
		public static bool RemoveWriter(IEventWriter writer)
		{
			lock(writeSyncRoot)
			{
				WriteEvents();
				
				ArrayList al = new ArrayList(writers);
				bool removed = al.Contains(writer);
				al.Remove(writer);
				writers = al.ToArray(typeof(IEventWriter)) as IEventWriter[];
				return removed;
			}
		}

		/// <summary>
		/// Dirty hack to dump fatal exceptions.
		/// </summary>
		static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception ex = e.ExceptionObject as Exception;

			if(ex is ThreadAbortException)
			{
				// ignore
				return;
			}
			else
			{
				CriticalErrorDump(ex);
				
				// terminate execution as usual
				throw ex;
			}
		}

		static void DebuggerThread()
		{
			Info("Debugger dispatcher running");

			while(true)
			{
				Thread.Sleep(100);
				
				WriteEvents();
				
				if(shutdownRequest)
				{
					try
					{
						// events logged since the last pass, Close's own message among them
						WriteEvents();
						foreach(IEventWriter writer in writers)
						{
							writer.Close();
						}
						Info("Debugger dispatcher down");
					}
					finally
					{
						shutdownApproved.Set();
					}
					
					break;
				}
			}
		}
		
		static void WriteEvents()
		{
			// One writer pass at a time, so batches keep their order and no writer is written
			// twice at once or after RemoveWriter.
			lock(writeSyncRoot)
			{
				// dequeue events
			
				Event[] events = null;
			
				lock(syncRoot)
				{
					if(writers.Length == 0)
					{
						eventQueue.Clear();
						return;
					}
				
					int count = eventQueue.Count;
					if(count > 0)
					{
						events = new Event[count];
						for(int i = 0; i < count; i++)
						{
							events[i] = eventQueue.Dequeue() as Event;
						}
					}
				}
			
				if(events != null)
				{
					// write enqueued events
					foreach(IEventWriter writer in writers)
					{
						writer.WriteEvents(events);
					}
				}
			}
		}
		
		static string CallerId(out bool sourceIsSystem, out string fullSourceName)
        {
        	try
        	{
				StackTrace st = new StackTrace(0);
				
				for(int i = 0; i < st.FrameCount; i++)
				{
					StackFrame sf = st.GetFrame(i);
					Type cls = sf.GetMethod().DeclaringType;
					
					if(cls != typeof(Debugger))
					{
						sourceIsSystem = false;
						
						string asmName = cls.Assembly.GetName().Name;
						if(
							asmName == "SydaRel" ||
							asmName == "SydaRelHostConsole" ||
							asmName == "SydaRelTools" ||
							asmName == "SydaRelAPI" ||
							asmName == "SydaRelCoreClassLibrary" ||
							asmName == "SydaRelCMS1")
						{
							sourceIsSystem = true;
						}
						
						fullSourceName = cls.FullName;
						return cls.Name;
					}
				}
				
				sourceIsSystem = true;
				fullSourceName = null;
				return null;
        	}
        	catch(Exception ex)
        	{
        		string strace = null;
        		try
        		{
					StackTrace st = new StackTrace(0);
	        		strace = st.ToString();
        		}
        		catch {}
        		
        		sourceIsSystem = false;
        		fullSourceName = null;
        		return "Error in CallerId: " + ex.ToString() + Environment.NewLine +
        				"Trace: " + Environment.NewLine + strace;
        	}
        }

		static void AddEvent(EventType eventType, string message)
        {
        	lock(syncRoot)
        	{
				bool sourceIsSystem;
				string fullSourceName;
				string source = CallerId(out sourceIsSystem, out fullSourceName);
				
				foreach(string ic in ignoreClasses)
				{
					if(ic == source)
					{
						return;
					}
				}

				Event evt = new Event(sourceIsSystem ? EventCategory.System : EventCategory.Application, eventType, source, message);
				eventQueue.Enqueue(evt);
        	}
        }
		
		/// <summary>
		/// Show debugging information by class and message.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="what"></param>
		public static void Event(EventType type, string what)
		{
			if(!Enabled)
			{
				return;
			}
			
			AddEvent(type, what);
		}
		
		/// <summary>
		/// Show debugging information by class and message,
		/// where the message is fromatted.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="what"></param>
		/// <param name="args"></param>
		public static void Event(EventType type, string what, params object[] args)
		{
			if(!Enabled)
			{
				return;
			}
			
			AddEvent(type, String.Format(what, args));
		}
		
		/// <summary>
		/// Show debug event.
		/// </summary>
		public static void Event(string what)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Debug, what);
		}
		
		/// <summary>
		/// Show formatted debug event.
		/// </summary>
		public static void Event(string what, params object[] args)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Debug, String.Format(what, args));
		}
		
		/// <summary>
		/// Show information.
		/// </summary>
		public static void Info(string what)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Info, what);
		}
		
		/// <summary>
		/// Show formatted information.
		/// </summary>
		public static void Info(string what, params object[] args)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Info, String.Format(what, args));
		}
		
		
		/// <summary>
		/// Show warinng.
		/// </summary>
		public static void Warning(string what)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Warning, what);
		}
		
		/// <summary>
		/// Show formatted warinng.
		/// </summary>
		public static void Warning(string what, params object[] args)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Warning, String.Format(what, args));
		}

		/// <summary>
		/// Show error.
		/// </summary>
		public static void Critical(string what)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Critical, what);
		}
		
		/// <summary>
		/// Show formatted error.
		/// </summary>
		public static void Critical(string what, params object[] args)
		{
			if(!Enabled)
			{
				return;
			}

			Event(EventType.Critical, String.Format(what, args));
		}


		/// <summary>
		/// Switch for debugger filters.
		/// </summary>
		public class Show
		{
			/// <summary>
			/// Show just messages
			/// </summary>
			public static bool PureOutput = false;
			
			/// <summary>
			/// Show event time with milliseconds.
			/// </summary>
			public static bool DateTime = true;
			
			/// <summary>
			/// Show managed thread ID.
			/// </summary>
			public static bool ThreadId = true;

			/// <summary>
			/// Show request and session ID.
			/// </summary>
			public static bool RequestId = false;
			
			/// <summary>
			/// Show event type (Info, Warning, etc).
			/// </summary>
			public static bool ClassAndType = false;
			
			/// <summary>
			/// Show event source (calling class name).
			/// </summary>
			public static bool Source = true;
			
			public static bool EventId = false;
		}
		
		
		/// <summary>
		/// In unfortunate event of crash dump debug stack to file.
		/// </summary>
		/// <param name="e"></param>
		public static void CriticalErrorDump(Exception e)
		{
        	string text = e.ToString();
        	
        	string fileName = "c:\\__dump_sydarel_"
        		+ DateTime.Now.ToString().Replace(".", "_").Replace(":", "_").Replace("-", "_").Replace("/", "_").Replace(" ", "_") + ".log";

        	string message = String.Format(
        		"\r\n" +
				"Fatal application exception condition.\r\n" +
				"Please report to developer of the application.\r\n" +
				"\r\n" +
				"Report was saved to file {0}.\r\n" +
				"\r\n" +
				"{1}\r\n", fileName, text);

			try
			{
				File.WriteAllText(fileName, text);
			}
			catch
			{
			}
		}
	}
}
