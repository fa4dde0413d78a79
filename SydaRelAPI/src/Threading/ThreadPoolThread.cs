/*
 * One pool worker loop: it waits on MethodPending, runs the assigned Method, then under the pool's
 * lock resets both. It returns if the pool requested exit. Being signalled while Method is null
 * also ends the thread.
 */
using System.Diagnostics;
using System.Threading;

namespace SydaRel.API.Threading {
	#region ThreadPoolThread class
	internal class ThreadPoolThread {
		public static int cnt= 0;

		public ManualResetEvent MethodPending= new ManualResetEvent(false);
		public ThreadStart Method;
		public ThreadPool Pool;
		public void Run() {
			Interlocked.Increment(ref cnt);
			if(ThreadPool.__debug) Debugger.Info("Thread pool thread started");
			while(true) {
				MethodPending.WaitOne();
				if(Method== null) break;
				Method();
				lock(Pool.syncRoot) {
					MethodPending.Reset();
					Method= null;
					if(Pool.exitRequest) {
						if(ThreadPool.__debug) Debugger.Info("Thread pool thread closed (pool is closed)");
						return;
					}
				}
			} 
			if(ThreadPool.__debug) Debugger.Info("Thread pool thread closed (pool is optimized)");
		}
	}
	#endregion
}
