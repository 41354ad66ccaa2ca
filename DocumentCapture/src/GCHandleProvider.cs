/*
 * Gives objects GCHandle and IntPtr forms so they can travel through native code as opaque context
 * pointers. GCHandleProvider owns one handle and frees it in Dispose, or in its finalizer if
 * Dispose was never called.
 */
using System;
using System.Runtime.InteropServices;

namespace DocumentCapture
{
    public static class ObjectHandleExtensions
    {
        /// <summary>
        /// Allocates a new Normal handle on every call and does not free it. The object stays
        /// reachable until someone frees the handle behind the returned pointer.
        /// </summary>
        public static IntPtr ToIntPtr(this object target)
        {
            return GCHandle.Alloc(target).ToIntPtr();
        }

        public static GCHandle ToGcHandle(this object target)
        {
            return GCHandle.Alloc(target);
        }

        public static IntPtr ToIntPtr(this GCHandle target)
        {
            return GCHandle.ToIntPtr(target);
        }
    }

    public class GCHandleProvider : IDisposable
    {
        public GCHandleProvider(object target)
        {
            this.Handle = target.ToGcHandle();
        }

        /// <summary>
        /// Converts the same stored handle each time, so repeated reads give the same pointer until
        /// the handle is freed.
        /// </summary>
        public IntPtr Pointer
        {
            get
            {
                return this.Handle.ToIntPtr();
            }
        }

        public GCHandle Handle { get; private set; }

        private void ReleaseUnmanagedResources()
        {
            // 明示的に解放できるようにしておく(Dispose)
            if (this.Handle.IsAllocated)
            {
                // GCHandle is a struct, so Free runs on a local copy and the copy is written back.
                // The stored value then reports IsAllocated false, and a later Dispose or
                // finalizer call skips freeing it again.
                var handle = this.Handle;
                handle.Free();
                this.Handle = handle;
            }
        }

        public void Dispose()
        {
            this.ReleaseUnmanagedResources();
            GC.SuppressFinalize(this);
        }

        ~GCHandleProvider()
        {
            this.ReleaseUnmanagedResources();
        }
    }
}
