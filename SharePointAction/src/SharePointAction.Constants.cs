namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// The constants half of SharePointActionImpl. Where the shipped value is nowhere in the
	/// source, the plainest value that the code's own use implies is given.
	/// </summary>
	public partial class SharePointActionImpl
	{
		/// <summary>The host's SharePoint type id (DocumentCapture ConnectorUtility, JobRunnerImpl).</summary>
		internal const string C_ACTION_TYPE_ID = "DF6A46CC-D021-4802-8182-01E6C6D38FF4";

		/// <summary>Settings version before the address was stored encrypted.</summary>
		internal const string C_action_version_1_0_0_0 = "1.0.0.0";

		/// <summary>Settings version that stores the address encrypted; WriteXml writes it.</summary>
		internal const string C_action_version_1_0_0_1 = "1.0.0.1";

		/// <summary>Root element, as XmlRoot names it.</summary>
		internal const string C_SHARE_POINT_ACTION_NAME = "SharePointAction";

		internal const string C_VERSION_NAME = "Version";

		internal const string C_NAME_NAME = "Name";

		internal const string C_ID_NAME = "Id";

		internal const string C_USER_NAME = "UserName";

		internal const string C_OVER_WRITE_NAME = "OverwriteFile";

		internal const string C_PASSWORD_NAME = "Password";

		internal const string C_URI_NAME = "URI";

		/// <summary>The two flags that WriteXml's comment names IsCryptPassword and IsCryptURI.</summary>
		internal const string C_IS_CRYPT_PASSWORD = "IsCryptPassword";

		internal const string C_IS_CRYPT_URI = "IsCryptURI";

		/// <summary>Guid format of the Id element.</summary>
		internal const string C_ID_STRING = "D";

		/// <summary>
		/// Key of the legacy (1.0.0.0) address encryption. The shipped key is not in the source;
		/// this plain stand-in only lets such files be read when they were written with it.
		/// </summary>
		internal const string C_ACTION_Credential_type_1_0_0_0 = "SharePointAction1.0.0.0";

		/// <summary>
		/// Response header that marks a SharePoint server; the ping-mode request counts a file as
		/// present only when the response carries it.
		/// </summary>
		internal const string C_VW_IS_SHAREPOINT_NAME = "MicrosoftSharePointTeamServices";
	}

	/// <summary>HTTP methods of the requests the action sends.</summary>
	internal static class MessageType
	{
		public const string kPing = "OPTIONS";

		/// <summary>Asks for the headers of one file, to see whether it is there.</summary>
		public const string kPingMode = "HEAD";

		public const string kPut = "PUT";

		public const string kMkcol = "MKCOL";
	}

	/// <summary>Names of the file properties the action reads from IFileInfo.</summary>
	public static class FileInfoPropertyKey
	{
		/// <summary>The sub-folder, relative to the target address, that the file goes into.</summary>
		public const string Path = "Path";
	}
}
