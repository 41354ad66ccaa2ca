/*
 * Collects EventHandler delegates in a process-wide stack and runs them when the AppDomain unloads
 * or the process exits. A single instance is built by the static constructor, which subscribes one
 * handler to both events. AddHandler pushes under a shared lock, and on shutdown the stack is
 * walked top first, so the most recently added handler runs first.
 */
namespace ModuleSupport {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;
    using System.Security;
    using System.Threading;

    internal class ModuleUninitializer : Stack {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload so that a push cannot interleave with the
        /// shutdown walk.
        /// </summary>
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler) {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time so that calling it during unload does not
                // first need JIT work.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            } finally {
                if (lockTaken) {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer() {
            // The lock is created before the singleton, so it exists before the constructor
            // subscribes the shutdown handler and before any AddHandler call.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer() {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            // The same delegate is attached to both events, so the stack is walked each time
            // either event is raised.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments) {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try {
                Monitor.Enter(@lock, ref lockTaken);
                // A Stack enumerates from the top, so handlers run in reverse order of
                // registration; an exception from one handler stops the rest, though the finally
                // block still releases the lock.
                IEnumerator enumerator = this.GetEnumerator();
                while (enumerator.MoveNext()) {
                    EventHandler current = (EventHandler)enumerator.Current;
                    current(source, arguments);
                }
            } finally {
                if (lockTaken) {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
