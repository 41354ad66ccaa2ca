using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// The receiving end of the pipe through which the scan hands over each page as it is
    /// scanned: the scanner's runner gets ClientHandleString (as /serverPipe) and writes one
    /// 1024-byte frame per page holding {"filename":"..."}, the core's DeviceRunner closes with a
    /// "::EndOfData" frame. StartTask reports every page file until then.
    /// </summary>
    public sealed class ScanServer : IDisposable
    {
        private const int FrameSize = 1024;
        private const string EndOfData = "::EndOfData";

        private readonly AnonymousPipeServerStream pipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
        private readonly string clientHandle;
        private bool disposed;

        public ScanServer()
        {
            clientHandle = pipe.GetClientHandleAsString();
        }

        /// <summary>
        /// The handle of the writing end, for the scanner's runner.
        /// </summary>
        public string ClientHandleString => clientHandle;

        /// <summary>
        /// Reads the frames on a worker thread and hands each page file to onFile; ends at the
        /// end-of-data frame, at the end of the pipe or when the server is disposed.
        /// </summary>
        public Task StartTask(Action<string> onFile)
        {
            return Task.Run(() =>
            {
                var frame = new byte[FrameSize];
                while (!disposed)
                {
                    int read = 0;
                    try
                    {
                        while (read < FrameSize)
                        {
                            int n = pipe.Read(frame, read, FrameSize - read);
                            if (n == 0)
                            {
                                return;
                            }
                            read += n;
                        }
                    }
                    catch (Exception) when (disposed)
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        return;
                    }
                    string file = GetFileName(frame);
                    if (file == EndOfData)
                    {
                        return;
                    }
                    if (!string.IsNullOrEmpty(file))
                    {
                        onFile(file);
                    }
                }
            });
        }

        /// <summary>
        /// The file of a frame. The runner writes UTF-16, the core's end frame is UTF-8: a zero
        /// second byte (after the ASCII '{') tells UTF-16.
        /// </summary>
        internal static string GetFileName(byte[] frame)
        {
            var encoding = frame.Length > 1 && frame[1] == 0 ? Encoding.Unicode : Encoding.UTF8;
            string text = encoding.GetString(frame).TrimEnd('\0');
            try
            {
                return (string)JObject.Parse(text)["filename"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            // The runner has its own copy of the writing end by now: releasing this one ends the
            // pipe, so the reader ends also where nothing wrote the end of data.
            pipe.DisposeLocalCopyOfClientHandle();
            pipe.Dispose();
        }
    }
}
