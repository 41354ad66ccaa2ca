using System.Globalization;
using System.Resources;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace OneNoteAction.Properties
{
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[DebuggerNonUserCode]
	internal class Resources
	{
		internal Resources()
		{
		}

		internal static ResourceManager GetResourceManager()
		{
			if (object.ReferenceEquals(resourceManager, null))
			{
				ResourceManager manager = new ResourceManager(StringTable.t(882669064), typeof(Resources).Assembly);
				resourceManager = manager;
			}
			return resourceManager;
		}

		internal static CultureInfo GetResourceCulture()
		{
			return resourceCulture;
		}

		internal static void SetResourceCulture(CultureInfo culture)
		{
			resourceCulture = culture;
		}

		internal static string GetPrimaryMessage()
		{
			return GetResourceManager().GetString(StringTable.t(882669153), resourceCulture);
		}

		internal static string GetSecondaryMessage()
		{
			return GetResourceManager().GetString(StringTable.t(882669123), resourceCulture);
		}

		internal static string GetTertiaryMessage()
		{
			return GetResourceManager().GetString(StringTable.t(882669218), resourceCulture);
		}

		internal static string GetLoginFailedMessage()
		{
			return GetResourceManager().GetString(StringTable.t(882669195), resourceCulture);
		}

		internal static string GetAttachmentLabel()
		{
			return GetResourceManager().GetString(StringTable.t(882669201), resourceCulture);
		}

		private static ResourceManager resourceManager;

		private static CultureInfo resourceCulture;
	}
}
