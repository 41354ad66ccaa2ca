/*
 * Hosts JobChannel as a singleton remoting service over an IPC server channel, either per instance
 * through CreateServer or once per application domain through CreateAppRootServer, which keeps its
 * channel in a static field. Both build the channel with CreateIpcServerChannel, register it,
 * publish the service and set the domain-wide lease times to zero. RemoveChannel and Dispose
 * unregister only the per-instance channel, so the static channel stays registered.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Security.Permissions;
using System.Security.Principal;

namespace DocumentCaptureCore
{
	public sealed class JobChannelServer : IDisposable
	{
		private System.Runtime.Remoting.Channels.Ipc.IpcServerChannel servChannel = null;

		/// <summary>
		/// Shared by every instance: once it is set, later CreateAppRootServer calls return true
		/// without registering anything.
		/// </summary>
		private static System.Runtime.Remoting.Channels.Ipc.IpcServerChannel appRootServer = null;

		#region パブリック関数
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateServer(string portName)
		{
			try
			{
				// IPC チャネル
				servChannel = CreateIpcServerChannel(portName);
				ChannelServices.RegisterChannel(servChannel, true);

				// リモートオブジェクトを登録
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(DocumentCaptureCore.JobChannel), "BullteinBoard", WellKnownObjectMode.Singleton);

                //Timeを0に設定すると接続タイムアウトしない
                LifetimeServices.LeaseTime = TimeSpan.Zero;
                LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
            }
			catch (Exception)
			{
				return false;
			}
			return true;                        
		}

		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateAppRootServer(string portName)
		{
			try
			{
				if (appRootServer == null)
				{
					// IPC チャネル
					appRootServer = CreateIpcServerChannel(portName);
					ChannelServices.RegisterChannel(appRootServer, true);

					// リモートオブジェクトを登録
					RemotingConfiguration.RegisterWellKnownServiceType(typeof(DocumentCaptureCore.JobChannel), "BullteinBoard", WellKnownObjectMode.Singleton);

					//Timeを0に設定すると接続タイムアウトしない
					LifetimeServices.LeaseTime = TimeSpan.Zero;
					LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
				}
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		private static System.Runtime.Remoting.Channels.Ipc.IpcServerChannel CreateIpcServerChannel(string portName)
		{
			IDictionary properties = new Hashtable();
			// The pipe name is a fixed prefix followed by portName.
			properties["portName"] = "DCU_JobRunner_IPC_" + portName;
			using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
			{
				// Using the current account's name as the authorized group limits connections to
				// that account. The identity is disposed as soon as its name has been read.
				properties["authorizedGroup"] = identity.Name;
			}
			return new System.Runtime.Remoting.Channels.Ipc.IpcServerChannel(properties, null);
		}

		public void RemoveChannel()
		{
			try
			{
				// servChannel is not cleared here, so a second call tries to unregister it again
				// and the resulting exception is swallowed.
				if (servChannel != null)
				{
					ChannelServices.UnregisterChannel(servChannel);
				}
			}
			catch (Exception)
			{
			} 
		}
		#endregion

		#region IDisposable メンバ

		public void Dispose()
		{
			this.RemoveChannel();
			this.servChannel = null;
		}

		#endregion
	}
}
