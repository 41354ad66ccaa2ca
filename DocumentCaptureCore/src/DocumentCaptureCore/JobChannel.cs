/*
 * Exposes a remotable object that other processes reach over a named IPC channel, so a client can
 * ask the hosting process to start a job and can read or set shared job state. CreateObject builds
 * the channel URL from a port name, gets a proxy and stores that URL on the remote object. When
 * Start is called through the proxy, it runs in the hosting process and uses the stored URL as the
 * key into ChannelMethods. The hosting process must therefore have registered its handler under
 * exactly the same string.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Permissions;


namespace DocumentCaptureCore
{
    /// <summary>
    /// プロセス間通信チャネルクラス
    /// </summary>
    public sealed class JobChannel : MarshalByRefObject
    {
        public const string ChennelName = "DCU_JobRunner_IPC";
        public const string ClassName = "BullteinBoard";
        public const string RootPort = "DCU_RootPort";

        /// <summary>
        /// ジョブ実行状態
        /// </summary>
        private bool isRunning = false;

        public JobChannel() : base()
        {
        }

        /// <summary>
        /// 指定ポートのリモートオブジェクトを取得します
        /// </summary>
        /// <returns></returns>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public static JobChannel CreateObject(string portName)
        {
            try
            {
                string subChennelName = string.Format("ipc://{0}_{1}/{2}", ChennelName, portName, ClassName);

                JobChannel cy = (JobChannel)Activator.GetObject(typeof(JobChannel), subChennelName);

                // Set through the proxy, so the value lives on the object in the hosting process,
                // where Start later reads it.
                cy.ChannelName = subChennelName;

                return cy;
            }
            catch (Exception)
            {
            }

            // Any exception while building the proxy yields null, so callers must check the
            // result.
            return null;
        }

        /// <summary>
        /// Jobの実行を開始します
        /// </summary>
        public void Start(PushScanRequestType requestType, int operationTimeOut)
        {
            EventArgs arg = EventArgs.Empty;
            // Only the five listed request types carry the timeout, wrapped in a
            // PushScanEventArgs; any other value sends EventArgs.Empty, and the timeout is not
            // forwarded.
            switch (requestType)
            {
                case PushScanRequestType.OneSidePush:
                case PushScanRequestType.FileUpload:
                case PushScanRequestType.SetSuccessOperationCount:
                case PushScanRequestType.SetFailureOperationCount:
                case PushScanRequestType.SetOperationTimeOutExecute:
                    arg = new PushScanEventArgs(requestType, operationTimeOut);
                    break;
            }

            ChannelMethods.FireEvent(ChannelName, this, arg);
        }

        /// <summary>
        /// ジョブ実行状態
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
            set
            {
                this.isRunning = value;
            }
        }

        /// <summary>
        /// 現在のデバイス名
        /// </summary>
        public string CurrentDevice { get; set; }

        /// <summary>
        /// プロセス間通信チャネル名を取得/設定します
        /// </summary>
        public string ChannelName { get; set; }
    }
}
