namespace DocumentCaptureCore
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using DocumentCapture;
	using Mivolix.DocumentCaptureCore.ImagingCore;
	using DocumentCaptureCore.JobRunner;

	/// <summary>
	/// Static Utility class 
	/// </summary>
	public static class Utility
	{
		// Device port strings
		private const string DevicePortIp = "ip://";
		private const string DevicePortUsb = "usb://";

		/// <summary>
		/// Get bit depth
		/// </summary>
		/// <param name="imageDb">Image database</param>
		/// <param name="pageIndex">Number of the page</param>
		/// <returns>Bit depth</returns>
		public static int GetBitDepth(IImageDatabase imageDb, int pageIndex)
		{
			return GetBitDepth(imageDb.GetPixelFormat(pageIndex));
		}

		/// <summary>
		/// Get bit depth
		/// </summary>
		/// <param name="format">Pixel format</param>
		/// <returns>Bit depth</returns>
		public static int GetBitDepth(DcPixelFormats format)
		{
			// Any format not listed, Format24bppRgb included, counts as 24-bit.
			switch (format) {
			case DcPixelFormats.Format8bppGrayScale:
				return 8;
			case DcPixelFormats.Format1bppIndexed:
				return 1;
			case DcPixelFormats.Format24bppRgb:
			default:
				return 24;
			}
		}

		/// <summary>
		/// Gets the application interface that is used to communicate with the device.
		/// Can be network device, USB, or just an application for USB image import or image generation
		/// </summary>
		/// <param name="device">Device in discussion</param>
		/// <param name="ipAddress">out param of ip address of the device</param>
		/// <returns>Deivce information for output</returns>
		public static string GetDeviceInterfaceInfo(DeviceInfo device, out string ipAddress)
		{
			string deviceInfo = "Application";
			ipAddress = string.Empty;

			// A null or empty port, or one with an unknown scheme, is reported as "Application"
			// with an empty IP address.
			if (!string.IsNullOrEmpty(device.DevicePort))
			{
				// Get the interface type
				if (device.DevicePort.StartsWith(
					DevicePortIp,
					StringComparison.OrdinalIgnoreCase))
				{
					deviceInfo = "Network Device";
					ipAddress = device.DevicePort.Substring(DevicePortIp.Length);

					// In case of IPv4, the IP of the device is reserved on 8 bytes in hexadecimal form.
					// We convert this data to a IPv4 address format.
					if (ipAddress.Length == 8) {
						ipAddress = FormatV4Address(ipAddress);
					}
				}

				if (device.DevicePort.StartsWith(
					DevicePortUsb,
					StringComparison.OrdinalIgnoreCase))
				{
					deviceInfo = "USB Device";
				}
			}

			return deviceInfo;
		}

		private static string FormatV4Address(string ipAddress) {
			try {
				ipAddress =
					int.Parse(ipAddress.Substring(0, 2), NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture) + "." +
					int.Parse(ipAddress.Substring(2, 2), NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture) + "." +
					int.Parse(ipAddress.Substring(4, 2), NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture) + "." +
					int.Parse(ipAddress.Substring(6, 2), NumberStyles.AllowHexSpecifier).ToString(CultureInfo.InvariantCulture);
			} catch {
			}

			return ipAddress;
		}

		/// <summary>
		/// Writes an image property when it is not set.
		/// </summary>
		/// <param name="imageDb">Image database to be written</param>
		/// <param name="pageIndex">index of the page</param>
		/// <param name="key">key to be confirmed</param>
		/// <param name="value">value to be set</param>
		public static void WriteOnceImageProperty(IImageDatabase imageDb, int pageIndex, string key, object value)
		{
			// A null value is never written, and a value already on the page is never replaced, so
			// calling this again keeps the first value.
			if ((value != null) && (imageDb.GetImageProperty(pageIndex, key) == null))
			{
				imageDb.SetImageProperty(pageIndex, key, value);
			}
		}

		/// <summary>
		/// Updates the metadata for a given page
		/// </summary>
		/// <param name="pageIndex">The page index</param>
		/// <param name="executionInfo">The execution info</param>
		/// <param name="imageDb">The image database</param>
		/// <param name="properties">The properties</param>
		private static void UpdateDatabasePropertiesImpl(int pageIndex, ExecutionInfo executionInfo, IImageDatabase imageDb, PageAnnotationList properties = null)
		{
			// Annotation values go in first, so they win over the computed and execution values
			// written after them.
			if (properties != null) {
				PageAnnotation ann = properties.GetPage(pageIndex);
				if (ann != null) {
					foreach (string propertyName in ann.PropertyNames) {
						WriteOnceImageProperty(imageDb, pageIndex, propertyName, ann.GetProperty(propertyName));
					}
				}
			}

			// Bit depth.
			var bitDepth = GetBitDepth(imageDb, pageIndex);
			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.BitDepth, bitDepth.ToString(CultureInfo.InvariantCulture));

			if (executionInfo != null)
			{
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.DestinationName, executionInfo.DestinationName);
			}

			if (executionInfo != null)
			{
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.Driver, executionInfo.Driver);
			}

			// Image height, width and resolution
			var dimensions = imageDb.GetImageSize(pageIndex);
			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.ImageHeight, dimensions.Height.ToString(CultureInfo.InvariantCulture));
			// The horizontal resolution is rounded to a whole number: 299.6 is stored as "300".
			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.ImageResolution, ((int)Math.Round((double)imageDb.GetResolutionX(pageIndex))).ToString(CultureInfo.InvariantCulture));
			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.ImageWidth, dimensions.Width.ToString(CultureInfo.InvariantCulture));

			if (executionInfo != null)
			{
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.JobName, executionInfo.JobName);
			}

			if (executionInfo != null)
			{
				string jobStarted = executionInfo.JobStarted;
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.JobStarted, jobStarted);
			}

			// Machine and user names come from the process running the code, not from the scanner.
			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.MachineName, Environment.MachineName);

			WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.UserName, Environment.UserName);

			if (executionInfo != null)
			{
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.IpAddress, executionInfo.IpAddress);
			}

			if (executionInfo != null)
			{
				WriteOnceImageProperty(imageDb, pageIndex, IndexKeys.JobRequestInterface, executionInfo.JobRequestInterface);
			}
		}

		/// <summary>
		/// Updates the metadata for a given page and the last page number
		/// </summary>
		/// <param name="pageIndex">The page index</param>
		/// <param name="executionInfo">The execution info</param>
		/// <param name="imageDb">The image database</param>
		/// <param name="properties">The properties</param>
		public static void UpdateDatabaseProperties(int pageIndex, ExecutionInfo executionInfo, IImageDatabase imageDb, PageAnnotationList properties = null)
		{
			UpdateDatabasePropertiesImpl(pageIndex, executionInfo, imageDb, properties);
			// Page numbers are assigned after the other metadata, over the whole database and not
			// only this page.
			UpdateLastPageNumber(executionInfo, imageDb);
		}

		/// <summary>
		/// Updates the last page number, based on data that has already been scanned.
		/// </summary>
		private static void UpdateLastPageNumber(ExecutionInfo executionInfo, IImageDatabase imageDb)
		{
			// Begins at 0 with no execution info, so numbering then starts at 1.
			int maxPageNumber = 0;

			// Start from the last page number of the execution info
			if (executionInfo != null)
			{
				maxPageNumber = executionInfo.LastPageNumber;
			}

			if (imageDb != null)
			{
				// See if there are any existing page number metadata on any of the stored images.
				// Take the highest one and make that the last page number
				for (int i = 0; i < imageDb.ItemCount; i++)
				{
					var pageNumberAsObject = imageDb.GetImageProperty(i, IndexKeys.ScanPageNumber);
					if (pageNumberAsObject != null)
					{
						// Scan page numbers are stored as strings, so this cast assumes every
						// stored value is a numeric string.
						int pageNumber = Convert.ToInt32((string)pageNumberAsObject);
						if (pageNumber > maxPageNumber)
						{
							maxPageNumber = pageNumber;
						}
					}
				}

				// Go back and run through all items and set the page number up one
				// if it isn't set
				for (int i = 0; i < imageDb.ItemCount; i++)
				{
					if (imageDb.GetImageProperty(i, IndexKeys.ScanPageNumber) == null)
					{
						maxPageNumber++;

						imageDb.SetImageProperty(i, IndexKeys.ScanPageNumber, maxPageNumber.ToString(CultureInfo.InvariantCulture));
					}
				}
			}

			// Finally, save the page number back to the execution info
			if (executionInfo != null)
			{
				// The highest number used is written back so the next batch goes on from it.
				executionInfo.LastPageNumber = maxPageNumber;
			}
		}

		/// <summary>
		/// Updates the metadata for all the pages with certain data from the execution info object.
		/// Works the same but for all the images, as opposed to running the single image one for each of them
		/// </summary>
		/// <param name="executionInfo">The execution info</param>
		/// <param name="imageDb">The image database</param>
		/// <param name="properties">The properties</param>
		public static void UpdateDatabaseProperties(ExecutionInfo executionInfo, IImageDatabase imageDb, PageAnnotationList properties = null)
		{
			// Page numbers are set once after all pages are updated, not once per page.
			for (int pageIndex = 0; pageIndex < imageDb.ItemCount; pageIndex++)
			{
				UpdateDatabasePropertiesImpl(pageIndex, executionInfo, imageDb, properties);
			}

			UpdateLastPageNumber(executionInfo, imageDb);
		}

		/// <summary>
		/// Returns the directory of the executing assembly.
		/// </summary>
		/// <returns>The application path</returns>
		public static string GetApplicationPath()
		{
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		}

		/// <summary>
		/// Checks the license status.
		/// </summary>
		/// <returns><c>true</c>, if the job may run, <c>false</c> otherwise.</returns>
		/// <param name="device">Device.</param>
		/// <param name="project">Project.</param>
		public static bool CheckJobLicenseStatus(DeviceInfo device, ProjectInfo project)
		{
			// A licence is checked only when the project needs enhanced OCR and the device is not
			// a scanner; in every other case the job may run.
			if (project.IsEnhanceOCRLicenseRequired(device.IsInternalOfficeSupported) && !device.IsScanner) {
				if (!device.IsSupportEnhancedOCR) {
					return false;
				}

				if (!LicenseManager.Instance.IsLicenseFunctionAvailable) {
					return false;
				}
			}

			return true;
		}
	}
}
