/*
 * Carries a push-scan request type and an operation timeout value as event data.
 */
using System;

namespace DocumentCaptureCore
{
	public class PushScanEventArgs : EventArgs
	{
		public PushScanEventArgs(PushScanRequestType type, int operationTimeOut)
		{
			this.RequestType = type;
			this.OperationTimeOut = operationTimeOut;
		}

		public int OperationTimeOut { get; set; }

		public PushScanRequestType RequestType { get; set; }
	}
}
