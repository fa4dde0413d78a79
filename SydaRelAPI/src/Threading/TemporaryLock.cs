using System;
using System.Threading;

namespace SydaRel.API.Threading {
	public class TemporaryLock {
		/// <summary>
		/// Default timeout in seconds for ReaderWriterLock lock operation.
		/// If default timeout is exceeded, this is very likely a bug and a deadlock.
		/// </summary>
		private static readonly TimeSpan defaultTimeout= TimeSpan.FromSeconds(30);

		/// <summary>
		/// Controls if program should crash when deadlock was detected.
		/// If not, at least there's a chance to log diagnostics
		/// and find a bug when in alpha or beta.
		/// </summary>
		private static readonly bool deadlocksAreFatal = true;

		private bool lockWasDone;
        private bool lockWasUpgraded;
		private LockCookie upgradeCookie;
		private ReaderWriterLock lockObject;
		private TemporaryLockState state;

		/// <summary>
		/// Acquires only what the thread does not already hold, and records in lockWasDone whether
		/// Close must release it, so nested use on one thread releases only at the outermost level.
		/// </summary>
		public TemporaryLock(ReaderWriterLock lockObject, TemporaryLockState state) {
			if(lockObject== null) throw new ArgumentNullException("lockObject");
			this.lockObject= lockObject;
			this.state= state;
			switch(state) {
				case TemporaryLockState.NoLock:
					break;
				case TemporaryLockState.ReaderLock:
					// A writer lock already held also covers reading, so no reader lock is taken.
					if(!lockObject.IsReaderLockHeld && !lockObject.IsWriterLockHeld) {
						try {
							lockObject.AcquireReaderLock(defaultTimeout);
							lockWasDone= true;
						} catch (Exception e) {
							lockWasDone= false;
							LockFailed(e);
						}
					} else {
						lockWasDone= false;
					}
					break;
				case TemporaryLockState.WriterLock:
					if(!lockObject.IsWriterLockHeld) {
						// A thread holding a reader lock cannot request a writer lock directly, so
						// it upgrades and keeps the cookie needed to downgrade back in Close.
						if(lockObject.IsReaderLockHeld) {
							try {
								upgradeCookie= lockObject.UpgradeToWriterLock(defaultTimeout);
								lockWasUpgraded= true;
								lockWasDone= true;
							} catch(Exception e) {
								lockWasUpgraded= false;
								lockWasDone= false;
								LockFailed(e);
							}
						} else {
							lockWasUpgraded= false;
							try {
								lockObject.AcquireWriterLock(defaultTimeout);
								lockWasDone= true;
							} catch(Exception e) {
								lockWasDone= false;
								LockFailed(e);
							}
						}
					} else {
						lockWasDone= false;
					}
					break;
			}
		}
		/// <summary>
		/// With deadlocksAreFatal set, the original timeout exception is rethrown after logging;
		/// otherwise construction succeeds without a lock and Close releases nothing.
		/// </summary>
		private void LockFailed(Exception e) {
			Debugger.Warning("DEADLOCK DETECTED: TemporaryLock for {0} was not acquired in {1} period", state, defaultTimeout);
			if(deadlocksAreFatal)
				throw e;
		}

		/// <summary>
		/// Must be called exactly once on the same thread that constructed the lock;
		/// ReaderWriterLock releases are per thread.
		/// </summary>
		public void Close() {
			if(lockWasDone) {
				switch(state) {
					case TemporaryLockState.NoLock:
						break;
					case TemporaryLockState.ReaderLock:
						lockObject.ReleaseReaderLock();
						break;
					case TemporaryLockState.WriterLock:
						// An upgraded lock is downgraded rather than released, returning the
						// thread to the reader lock it held before.
						if(lockWasUpgraded) {
							lockObject.DowngradeFromWriterLock(ref upgradeCookie);
						} else {
							lockObject.ReleaseWriterLock();
						}								
						break;
				}
			}
		}
	}
}
