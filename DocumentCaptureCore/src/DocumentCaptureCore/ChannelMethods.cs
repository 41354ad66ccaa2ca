/*
 * Keeps one static, process-wide map from a channel name to a single EventHandler, so that code
 * elsewhere in the same process can raise that handler by name.
 */
using System;
using System.Collections.Generic;

namespace DocumentCaptureCore
{
    public static class ChannelMethods
    {
        private static Dictionary<string, EventHandler> methods = new Dictionary<string,EventHandler>();

        public static void AddMethod(string channelName, EventHandler handler)
        {
            // Indexer assignment replaces any handler already registered under the name instead of
            // throwing.
            methods[channelName] = handler;
        }

        public static void FireEvent(string channelName, object sender, EventArgs e)
        {
            if (methods.ContainsKey(channelName))
            {
                methods[channelName].Invoke(sender, e);
            }
        }

        public static void RemoveMethod(string channelName)
        {
            if (methods.ContainsKey(channelName))
            {
                methods.Remove(channelName);
            }
        }
    }
}
