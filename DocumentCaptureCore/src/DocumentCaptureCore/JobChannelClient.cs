/*
 * Opens a client IPC channel and asks the remote JobChannel for the given port whether it reports
 * running. Dispose unregisters that same channel, so it only has something to remove after
 * TryConnect has run.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace DocumentCaptureCore
{
	public sealed class JobChannelClient : IDisposable
	{
		IpcClientChannel clientChannel = null;

		/// <summary>
		/// 指定のポートで接続を試みる
		/// </summary>
		/// <param name="portName"></param>
		/// <returns></returns>
		public bool TryConnect(string portName)
		{
			try
			{
				clientChannel = new IpcClientChannel();
				ChannelServices.RegisterChannel(this.clientChannel, true);

				// リモートのオブジェクトを指定。
				JobChannel channel = JobChannel.CreateObject(portName);
				return channel.IsRunning;
			}
			catch (Exception)
			{
			}
			// Any exception, whether from registering the channel, creating the remote object or
			// reading IsRunning, is swallowed and reported as false.
			return false;
		}

		#region IDisposable メンバ

		public void Dispose()
		{
			try
			{
				if (this.clientChannel != null)
				{
					ChannelServices.UnregisterChannel(this.clientChannel);
				}
				this.clientChannel = null;
			}
			catch (Exception)
			{
			}
		}

		#endregion
	}
}
