using System;
using System.IO;
using SydaRel.API.IO;
using SydaRel.API.Threading;
using SydaRel.API.Debug;

namespace SydaRel.API.Tools
{
	/// <summary>
	/// The SydaRelConsole is a wrapper around a .Net Console.
	/// You should call the AttachConsole* redirect to push
	/// all debug lines from System.Console.Out to our output stream.
	/// Optionally call DetachWriter to remove a writer from our debug line list.
	/// </summary>

	public class SydaRelConsole
	{
		static object syncRoot = new object();
		/// <summary>
		/// Guarded by syncRoot, so the redirect is set up at most once.
		/// </summary>
		static bool consoleRedirected = false;

		static TextWriterRedirector Redirector = new TextWriterRedirector();

		/// <summary>
		/// Only static members are used, so no instance is ever created.
		/// </summary>
		private SydaRelConsole()
		{
		}

		static void EnableRedirect()
		{
			// Real standard output is kept as one writer so text still reaches the console. Its
			// encoding is read from Console.Out before SetOut replaces it.
			Redirector.TextWriters.Add(new StreamWriter(Console.OpenStandardOutput(), Console.Out.Encoding));
			Console.SetOut(Redirector);
			consoleRedirected = true;
		}

		/// <summary>
		/// Convenience method to assign default watching.  Enables the SydaRelConsole interface if not done so already.
		/// </summary>
		public static void AttachConsoleToDebugger()
		{
			lock (syncRoot)
			{
				if (!consoleRedirected)
					EnableRedirect();

				// the debugger
				
				Redirector.TextWriters.Add(new SydaRel.API.Debug.TextWriter());
			}
		}

		/// <summary>
		/// Hook up a StreamWriter to the SydaRelConsole.  Enables the SydaRelConsole interface if not done so already.
		/// </summary>
		/// <param name="w"></param>
		public static void AttachStreamWriter( StreamWriter w )
		{
                        lock (syncRoot)
                        {
				if (!consoleRedirected)
					EnableRedirect();

				// The writer is added as passed and stays in the list until DetachWriter removes
				// it.
				Redirector.TextWriters.Add(w);
                        }
		}

		/// <summary>
		/// Remove a TextWriter from the Redirector list.
		/// </summary>
		/// <param name="w"></param>
		public static void DetachWriter( object w )
		{
			lock (syncRoot)
			{
				Redirector.TextWriters.Remove(w);
			}
		}
	}
}
