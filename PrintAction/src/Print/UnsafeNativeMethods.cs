using System;
using System.Runtime.InteropServices;

namespace Mivolix.Action.Print
{
	/// <summary>
	/// Locking of the global memory block that holds the saved DEVMODE.
	/// </summary>
	internal static class UnsafeNativeMethods
	{
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GlobalUnlock(IntPtr hMem);
	}
}
