using System;
using System.Runtime.Serialization.Formatters.Soap;
using SydaRel.API.Threading;
using SydaRel.API.Web.Server;

namespace SydaRel.API
{
	/// <summary>
	/// Initialization and shutdown of the library.
	/// </summary>
	public class Library
	{
		static LibraryStatus libStatus = LibraryStatus.Invalid;

		/// <summary>
		/// Ascertain the state of the library.
		/// </summary>
		public static LibraryStatus Status
		{
			get 
			{
				return libStatus;
			}
		}

		/// <summary>
		/// True when running under Mono.
		/// </summary>
		public static bool RuntimeIsMono
		{
			get
			{
				return Type.GetType("Mono.Runtime") != null;
			}
		}

		/// <summary>
		/// Call to initialize the library.
		/// </summary>
		public static void Init()
		{
			// Init is accepted only in the Invalid state. State never returns to Invalid, so a
			// second Init, or an Init after Close, throws.
			if (libStatus != LibraryStatus.Invalid)
				throw new ApplicationException("Library state invalid. Please ensure one call to Init()," + 
					" one call to Close().");

			libStatus = LibraryStatus.Online;

			Debugger.Info("Library Init()");
		}

		/// <summary>
		/// Call this method (presumably on app exit) to close down the sydarel api.
		/// </summary>
		public static void Close()
		{
			Debugger.Info("Library Close()");

			// Status reads Closing while the pool, web server and debugger shut down.
			libStatus = LibraryStatus.Closing;

			ThreadPool.Instance.Close();
			RemotingWebServer.Close();
			// The debugger closes last so the earlier steps can still log.
			Debugger.Close();

			libStatus = LibraryStatus.Closed;
		}
	}
}
