using System;

namespace DocumentCapture
{
    /// <summary>
    /// This class is to manage the connection between the App application and Scanning service.
    /// </summary>
    internal sealed class AppScanIPCConnection : IDisposable
    {
        /// <summary>
        /// Instance of <see cref="JobChannel"/> used for IPC.
        /// </summary>
        private DocumentCaptureCore.JobChannel channel = null;

        /// <summary>
        ///  Instance of <see cref="JobChannelServer"/> class. Used for IPC.
        /// </summary>
        private DocumentCaptureCore.JobChannelServer server = null;

        /// <summary>
        /// Instance of <see cref="JobChannelClient"/>,used for IPC.
        /// </summary>
        private DocumentCaptureCore.JobChannelClient client = null;

        /// <summary>
        /// AppScanIPCConnection constructor
        /// </summary>
        /// <param name="driverName">Name of the selected scanner driver</param>
        /// <param name="startHandler">Share Information update event handler</param>
        public AppScanIPCConnection(string driverName, EventHandler startHandler)
        {
            // Failures are swallowed, so any of server, client or channel may be left null;
            // Dispose checks each one.
            try
            {
                // The server is created first so the root port exists when the client connects to
                // it under the same name.
                server = CreateAppServer();
                client = CreateScanClient();
                channel = CreateJobChannel(driverName, startHandler);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Creates an IPC JobChannel.
        /// </summary>
        /// <param name="driverName">Name of the selected scanner driver</param>
        /// <param name="startHandler">Share Information update event handler</param>
        private static DocumentCaptureCore.JobChannel CreateJobChannel(string driverName, EventHandler startHandler)
        {
            DocumentCaptureCore.JobChannel channel;

            try
            {
                // The channel uses the same port name as the server and client.
                channel = DocumentCaptureCore.JobChannel.CreateObject("DCU_RootPort");
                channel.CurrentDevice = driverName;
                channel.IsRunning = true;

                if (channel != null)
                {
                    // The handler is registered under the channel name; EndIpcConnection removes
                    // it by that same name.
                    DocumentCaptureCore.ChannelMethods.AddMethod(channel.ChannelName, startHandler);
                }

                return channel;
            }
            catch (Exception)
            {
            }

            // Reached only on failure; the handler is then not registered.
            return null;
        }

        /// <summary>
        /// Creates an IPC JobChannel client.
        /// </summary>
        private static DocumentCaptureCore.JobChannelClient CreateScanClient()
        {
            DocumentCaptureCore.JobChannelClient client = new DocumentCaptureCore.JobChannelClient();
            try
            {
                client.TryConnect("DCU_RootPort");
                return client;
            }
            catch (Exception)
            {
                // A client that failed to connect is disposed here and null is returned, so the
                // caller never holds a half-open client.
                if (client != null)
                {
                    client.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Creates an IPC JobChannelServer server.
        /// </summary>
        private static DocumentCaptureCore.JobChannelServer CreateAppServer()
        {
            DocumentCaptureCore.JobChannelServer server = new DocumentCaptureCore.JobChannelServer();
            try
            {
                server.CreateAppRootServer("DCU_RootPort");
                return server;
            }
            catch (Exception)
            {
                // A server that failed to start is disposed here and null is returned instead.
                if (server != null)
                {
                    server.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// Disable IPC connection
        /// </summary>
        /// <param name="channel">Instance of <see cref="JobChannel" /> used for IPC.</param>
        private static void EndIpcConnection(DocumentCaptureCore.JobChannel channel)
        {
            try
            {
                if (channel != null)
                {
                    DocumentCaptureCore.ChannelMethods.RemoveMethod(channel.ChannelName);
                    channel.IsRunning = false;
                }
            }
            catch (Exception)
            {
            }
        }

        #region IDisposable Support

        /// <summary>
        /// Release appScanIPCConnection
        /// </summary>
        public void Dispose()
        {
            // The channel handler is removed and the channel stopped before the server and client
            // it runs over are disposed.
            EndIpcConnection(channel);
            if (server != null)
            {
                server.Dispose();
            }

            if (client != null)
            {
                client.Dispose();
            }
        }
        #endregion
    }
}
