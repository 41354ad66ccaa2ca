/*
 * Start raises the static StartHandler event with a null sender when it has subscribers, and
 * otherwise does nothing.
 */
using System;

namespace DocumentCaptureCore
{
    public static class ServerMethods
    {
        public static void Start()
        {
            if (StartHandler != null)
            {
                StartHandler(null, EventArgs.Empty);
            }
        }

        public static event EventHandler StartHandler;

    }
}
