/*
 * Names three lock levels: no lock, a reader lock or a writer lock.
 */
namespace SydaRel.API.Threading
{
	public enum TemporaryLockState {
		NoLock,
		ReaderLock,
		WriterLock
	}
}
