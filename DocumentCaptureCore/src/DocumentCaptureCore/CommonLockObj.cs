/*
 * Holds one shared static object that callers can lock on together.
 */
namespace DocumentCaptureCore
{
	public static class CommonLockObj
	{
		public static readonly object LOCK_ES2PR = new object();
	}
}
