using Mivolix.DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// Builds the list of connectors shown as installed, leaving out the built-in destinations
    /// below.
    /// </summary>
    class ConnectorUtility
    {
        static readonly Guid FtpTypeId              = new Guid("{9B98A4C6-FAF2-4DFF-9E63-5393B6DE8029}");
        static readonly Guid MaiTypeId              = new Guid("{FA68145A-E8A6-42B9-BEC1-3F157D013667}");
        static readonly Guid FolderTypeId           = new Guid("{10EF8CE2-EF9C-479e-8A2E-83EA3265CDFA}");
        static readonly Guid PrintTypeId            = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");
        static readonly Guid SharePointTypeId       = new Guid("{DF6A46CC-D021-4802-8182-01E6C6D38FF4}");
        static readonly Guid WebFolderTypeId        = new Guid("{DE39C694-1CB9-41D0-B59B-A52843D7FBF3}");
        static readonly Guid SugarSyncTypeId        = new Guid("{C7531DE3-D5E3-4B72-9924-12DCF65C0FC5}");
        static readonly Guid GoogleDriveTypeId      = new Guid("{D6E2B268-AF8F-4ba2-B7B3-6931466675E1}");
        static readonly Guid EvernoteTypeId         = new Guid("{F8F56EBC-FE66-4C52-925B-CB2F9115BCF6}");

        /// <summary>
        /// Built-in destination type ids that are never reported as installed connectors.
        /// </summary>
        static readonly List<Guid> DefaultDestinationList = new List<Guid>() {
                                                            FtpTypeId,
                                                            MaiTypeId,
                                                            FolderTypeId,
                                                            PrintTypeId,
                                                            SharePointTypeId,
                                                            WebFolderTypeId,
                                                            SugarSyncTypeId,
                                                            GoogleDriveTypeId,
                                                            EvernoteTypeId
                                                        };

        /// <summary>
        /// Each entry gets the name and the ExtModule ProductVersion, resolved against the
        /// application path, or "-" when the version is null. A destination whose version lookup
        /// throws, such as a missing file, is left out without any report.
        /// </summary>
        public static List<SoftwareInfo> CreateInstalledConnectorList ()
        {
            string appPath = DocumentCaptureCore.Utility.GetApplicationPath();
            List<SoftwareInfo> softwareInfoList = new List<SoftwareInfo>();
            IEnumerable<ActionManager> availableDestinations = GetAvailableDestinations();

            foreach (ActionManager actionManager in availableDestinations)
            {
                // Created for every destination but added only when the lookup succeeds.
                SoftwareInfo softwareInfo = new SoftwareInfo();

                if(!DefaultDestinationList.Contains(actionManager.TypeId))
                {
                    try
                    {
                        FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(appPath, actionManager.ExtModule));
                        softwareInfo.SoftwareName = actionManager.Name;
                        softwareInfo.InstalledVer = fileVersionInfo?.ProductVersion ?? "-";
                        softwareInfoList.Add(softwareInfo);
                    }
                    catch
                    {
                    }
                }
            }

            return softwareInfoList;
        }

        /// <summary>
        /// Loads the .adi descriptors and keeps those with a non-empty TypeId that support one-time
        /// actions. An OrderHint saved in the global settings overrides the descriptor's own hint.
        /// </summary>
        static ObservableCollection<ActionManager> GetAvailableDestinations()
        {
            var actionManagers = new ActionStore(Directory.GetFiles(SpecialPath.ActionExtensionsDir, "*.adi"), 0)
                                 .Item.Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported)
                                 .OrderBy(am => am.OrderHint);

            var destinationList = new List<ActionManager>();
            foreach (var actionManager in actionManagers)
            {
                var typeid = actionManager.TypeId.ToString();
                // Settings keys must use Guid.ToString's default form: lowercase, with hyphens and
                // no braces.
                if (DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions.ContainsKey(typeid))
                {
                    var option = DocumentCaptureCore.AppGlobalSettings.Instance.ActionOptions[typeid];
                    actionManager.OrderHint = option.OrderHint;
                }
                destinationList.Add(actionManager);
            }

            // Sorted again because the first ordering used the hints before the saved overrides
            // were applied.
            return new ObservableCollection<ActionManager>(destinationList.Where(am => am.TypeId != Guid.Empty && am.IsOnetimeActionSupported).OrderBy(am => am.OrderHint));
        }
    }
}
