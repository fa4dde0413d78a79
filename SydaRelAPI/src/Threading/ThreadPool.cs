using System;
using System.Collections;
using System.Threading;
using SydaRel.API;
using SydaRel.API.Threading;

namespace SydaRel.API.Threading
{
	/// <summary>
	/// Only supports methods with no param and returns.
	/// </summary>
	public class ThreadPool
	{
		/// <summary>
		/// When true, AddWorkItem logs whether each job ran at once or went to the queue.
		/// </summary>
		static internal bool __debug = false;

		/* Interface API * * * * * * * * * * * * * * * * * * * * * * * * * * * */

		// the singleton pool

		public static readonly ThreadPool Instance =
			new ThreadPool(30, 120);

		/// <summary>
		/// The manager thread starts here and loops until Close sets exitRequest, so every pool,
		/// including the static Instance, runs one from construction on.
		/// </summary>
		public ThreadPool( int minThreads, int maxThreads )
		{
			MinThreads = minThreads;
			MaxThreads = maxThreads;

			// Start thread master... scheduler / watchdog / self-tune

		  Thread m = new Thread(new ThreadStart(this.ThreadManagerLoop));
			m.Priority = ThreadPriority.Highest;
			m.Start();

			Debugger.Info("Thread pool started, min/max = {0}/{1}", minThreads, maxThreads);
		}

		// add item to timer queue at given unique (or possibly shifted) time
		void ScheduleAction( DateTime when, ThreadPoolQueueItem t )
		{
			// The SortedList needs unique keys, so a clash moves the item one tick later. For
			// example, two items due at T land at T and T plus one tick. The caller must hold
			// syncRoot.
			while (true)
			{
				if (!queue.ContainsKey(when))
				{
					queue.Add(when, t);
					break;
				}
				else
					when += TimeSpan.FromTicks(1);
			}
		}

		// attempt to run the action
		bool RunAction( ThreadStart method )
		{
			// find pool thread without job
			ThreadPoolThread pt = null;

			// An idle thread, one whose Method is null, is reused before a new thread is created.
			foreach (ThreadPoolThread p in pool)
				if (p.Method == null)
				{
					pt = p;
					break;
				}

			if (pt == null)
			{
				// Returns false when all MaxThreads threads are busy, and the caller must keep the
				// job queued.
				if (pool.Count == MaxThreads)
					return false;

				pt = new ThreadPoolThread();
				pt.Pool = this;
				Thread inst = new Thread(new ThreadStart(pt.Run));
				inst.Start();

				pool.Add(pt);
			}

			// Method is set before the signal so the woken thread finds its job, and a non-null
			// Method marks the thread busy to later searches.
			pt.Method = method;

			pt.MethodPending.Set();
			return true;
		}

		public object AddPeriodicItem( ThreadStart method, TimeSpan interval )
		{
			lock (syncRoot)
			{
				ThreadPoolQueueItem q = new ThreadPoolQueueItem();
				q.method = method;
				q.interval = interval;

				// The first run is due at once, then once per interval. The returned item is the
				// handle for RemovePeriodicItem.
				ScheduleAction(DateTime.Now, q);

				return q;
			}
		}

		public void RemovePeriodicItem( object item )
		{
			lock (syncRoot)
			{
			  int index = queue.IndexOfValue(item);

			  // This throws when the item is not queued, for example after Close cleared the
			  // queue.
			  if (index == -1)
				throw new ApplicationException("Item not found.");

			  queue.RemoveAt(index);
			}
		}

	/// <summary>
	/// Add a new workitem for the threadpool system
	/// </summary>
	/// <param name="method">A ThreadStart method.</param>
        /// <returns>0 if processing immediatly otherwise returns the queue position that it has within the pool</returns>
		public int AddWorkItem( ThreadStart method )
		{
			lock (syncRoot)
			{
				// A full pool sends the job to the timer queue with a zero interval, so it runs
				// once. The returned count includes periodic items.
				if (this.pool.Count == this.MaxThreads)
				{
					if (__debug)
						Debugger.Info("Action scheduled to queue");

					ThreadPoolQueueItem q = new ThreadPoolQueueItem();
					q.method = method;
					q.interval = TimeSpan.Zero;

					ScheduleAction(DateTime.Now, q);
					return this.queue.Count;
				}
				
				if (__debug)
					Debugger.Info("Action scheduled instantly");
				
				// Below MaxThreads there is always an idle thread or room for a new one.
				RunAction(method);
				return 0;
			}
		}

		internal bool exitRequest;

		// Minimum number of threads to create
		public readonly int MinThreads;

		// Maximum number of threads that are allowed to exist
		public readonly int MaxThreads;

		internal object syncRoot = new object();

		// The actual thread pool
		// threads created as needed when jobs are run
		// idle threads are let go when no jobs in a while
		ArrayList pool = new ArrayList();

		// The timer queue is a sorted list of queue items, sorted by time
		SortedList queue = new SortedList();

		void ThreadManagerLoop()
		{
			DateTime lastScale = DateTime.Now;

			while (true)
			{
				if (exitRequest)
					break;

				int sleepTime;

				lock (syncRoot)
				{
					if (queue.Count > 0)
					{
						DateTime now = DateTime.Now;
						DateTime firstItem = (DateTime) queue.GetKey(0);
						// A negative span means the first item is already due.
						TimeSpan timeToFirst = firstItem - now;

						if (timeToFirst.TotalSeconds < 0)
						{
							// the first item is due, try to run it

							ThreadPoolQueueItem r = queue.GetByIndex(0) as ThreadPoolQueueItem;

							if (RunAction(r.method))
							{
								queue.RemoveAt(0);

								// not running once only
								if (r.interval != TimeSpan.Zero)
									ScheduleAction(now + r.interval, r);

								// keep executing, there may be more events
								// that we need to cycle through
								sleepTime = -1;
							}
							else
								// could not run the first action at this point in the queue.. may need to 
								// wait for threads to free up
								sleepTime = 1;
						}
						else
							sleepTime = 1;
					}
					else
						sleepTime = 1;

					//
					// periodically check thread count, cleanup unitilized threads
					//

					if ((DateTime.Now - lastScale) > TimeSpan.FromSeconds(30))
					{
						// Every 30 seconds, idle threads beyond MinThreads are released. With 40
						// threads and a minimum of 30, up to 10 idle ones go.
						int eliminated = this.pool.Count - this.MinThreads;

						if (eliminated > 0)
						{
							ArrayList al = new ArrayList();

							foreach (ThreadPoolThread p in pool)
							{
								if (p.Method == null)
								{
									al.Add(p);

									// p is waiting on MethodPending
									// lets let it die

									p.MethodPending.Set();

									if ((--eliminated) == 0)
										break;
								}
							}

							// Removal waits until after the loop because the ArrayList cannot
							// change while it is enumerated.
							foreach (object p in al)
								pool.Remove(p);
						}

						lastScale = DateTime.Now;
					}
				}

				// A value of -1 skips the sleep so due items are drained at once. Sleeping outside
				// the lock lets callers add work meanwhile.
				if (sleepTime >= 0)
					Thread.Sleep(sleepTime);
			}
		}

		public void Close()
		{
			lock (syncRoot)
			{
				// wake up idle ones, and dispatch signals for them to die

				exitRequest = true;
			  queue.Clear();

			  // Only idle threads are signalled here. Busy threads are not woken.
			  foreach (ThreadPoolThread p in pool)
				if (p.Method == null)
				  p.MethodPending.Set();

			  Debugger.Info("Thread pool closed (event dispatched to threads)");
			}
		}

		internal class ThreadPoolQueueItem
		{
			public ThreadStart method;
			/// <summary>
			/// Zero means run once. Any other value reschedules the item after each dispatch.
			/// </summary>
			public TimeSpan interval;
		}
	}
}
