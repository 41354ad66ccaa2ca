/*
 * Holds the general settings shown by the settings page, read from and written to the event
 * setting INI and the global settings object. Save stores the values and refreshes the tray icon,
 * and the license properties depend on the license state and the current device.
 */
using DocumentCaptureCore;
using System.ComponentModel;

namespace DocumentCapture
{
	public class GeneralSettingsViewModel : INotifyPropertyChanged
	{
		private const string TrayIconKey = "DCU_TrayIcon";
		private const string TrayIconShowKey = "bShow";
		private const string UpdateKey = "DCU_Update";
		private const string UpdateNotifyKey = "bNotify";

		public GeneralSettingsViewModel()
		{
			var profile = SpecialPath.EventSettingFile;
			var iniDoc = new IniDocument();
			iniDoc.Load(profile);
			// A missing key defaults to 1, so the tray icon is on unless stored as 0.
			ShowTrayIcon = iniDoc.GetValueAsInt(TrayIconKey, TrayIconShowKey, 1) != 0;
			// The update notice shows what the start window acts on; Save mirrors it into the INI.
			IsConfirmConnectorVesion = AppGlobalSettings.Instance.IsNotifyCanUpdateConnector;
		}

		public void Save()
		{
			// The protection flag is copied from the actual protection state, not from a value
			// edited on the page.
			DocumentCaptureCore.AppGlobalSettings.Instance.IsJobSettingProtected = IsJobProtected;
			DocumentCaptureCore.AppGlobalSettings.SaveToXmlFile();

			var profile = SpecialPath.EventSettingFile;
			var iniDoc = new IniDocument();
			iniDoc.Load(profile);
			// Booleans are stored as 1 or 0 in the INI.
			iniDoc.SetValueAsInt(TrayIconKey, TrayIconShowKey, ShowTrayIcon ? 1 : 0);
			iniDoc.SetValueAsInt(UpdateKey, UpdateNotifyKey, IsConfirmConnectorVesion ? 1 : 0);
			iniDoc.Save(profile);
			DeviceManager.UpdateTaskTray();
		}

		public void Update()
		{
			// Only IsShowUnavailableLicense is refreshed; other bound values are not re-read.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsShowUnavailableLicense)));
		}

		/// <summary>
		///　ジョブ設定変更保護をする場合はtrueを返します。
		/// </summary>
		public bool IsJobProtected
		{
			get
			{
				return ApplicationUtility.IsJobProtected;
			}
		}

		public bool IsConfirmConnectorVesion { get; set; }
		public bool ShowTrayIcon { get; set; }

		public DeviceInfo Device { get; set; }

		public DocumentCaptureCore.LicenseManager LicenseManagerInstance
		{
			get { return DocumentCaptureCore.LicenseManager.Instance; }
		}

		public bool UnavailableLicense
		{
			get
			{
				// A full license or an unlimited trial forces the stored flag to false on every
				// read.
				if (
					 LicenseManagerInstance.IsLicenseEnabled
					 || (LicenseManagerInstance.IsInTrial
					 && LicenseManagerInstance.IsTrialLimited == false)
					)
				{
					DocumentCaptureCore.AppGlobalSettings.Instance.UnavailableLicense = false;
				}
				return DocumentCaptureCore.AppGlobalSettings.Instance.UnavailableLicense;
			}

			set
			{
				if (
					 LicenseManagerInstance.IsLicenseEnabled
					 || (LicenseManagerInstance.IsInTrial
					 && LicenseManagerInstance.IsTrialLimited == false)
					)
				{
					// The same rule applies on write, so a licensed user cannot set the flag to
					// true; the OCR settings are then updated for the current Device.
					value = false;
				}
				DocumentCaptureCore.AppGlobalSettings.Instance.UnavailableLicense = value;
				DocumentCaptureCore.OcrEngineConfiguration.Instance.UpdateOcrEngineConfiguration(Device);
			}
		}

		public bool IsShowUnavailableLicense
		{
			get
			{
				if (
					 LicenseManagerInstance.IsLicenseEnabled
					 || (LicenseManagerInstance.IsInTrial
					 && LicenseManagerInstance.IsTrialLimited == false)
					)
				{
					return false;
				}

				// Device must be set here; for example, a limited trial with a non-scanner device
				// whose IsLargeFormatModel is 0 shows the option.
				return !Device.IsScanner && Device.IsLargeFormatModel != 1;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
