/*
 * Turns a project's scan profile, action and device button events into display strings for one
 * scan job. CreateJobSummary reads each setting, limits paper size and source to what the
 * connected device can do, and formats them through PropertyFormatter. It also looks up the
 * destination action's name, the separator label and the button assignment. GetSeparatorText maps
 * the job separation filter's type id to a localized label.
 */
using DocumentCapture.CommonControl;
using DocumentCapture.EventInfoExtensions;
using Mivolix.DocumentCaptureCore;
using System;
using System.Globalization;

namespace DocumentCapture.Utility
{
    /// <summary>
    /// Create JobSummary in Execute only tool
    /// </summary>
    class JobSummary
    {
        public string PaperSize { get; set; }
        public string DocumentSouce { get; set; }
        public string ImageType { get; set; }
        public string Format { get; set; }
        public string FileName { get; set; }
        public string Folder { get; set; }
        public string Separator { get; set; }

        /// <summary>
        /// UseIndex copies the project's CreateLog flag, and PresetIndex then holds the count of
        /// log output keys as invariant-culture text; otherwise PresetIndex stays empty.
        /// </summary>
        public bool UseIndex { get; set; }
        public string PresetIndex { get; set; }
        public string DestinationType { get; set; }
        public string ButtonAssignment { get; set; }
        /// <summary>
        /// IsButtonAssignment is true only when at least one device event targets the project;
        /// ButtonAssignment then holds the first event's button number, and otherwise the localized
        /// not-assigned text.
        /// </summary>
        public bool IsButtonAssignment { get; set; }

        /// <summary>
        /// Builds display strings for one project's scan job. Missing profile values fall back to
        /// AutoDetect paper size, Flatbed source, Color and JPEG, but projectManager, its
        /// Device and deviceEventManager must be non-null.
        /// </summary>
        internal static JobSummary CreateJobSummary(ProjectInfo info, ProjectManager projectManager, DeviceEventManager deviceEventManager)
        {
            JobSummary jobSummary = new JobSummary();
            // Every lookup here uses null-conditional access, so a null info, profile or paper
            // size yields the AutoDetect fallback rather than an exception.
            DocumentCapture.PaperSize paperSize = info?.ScanProfile?.PaperSize ?? DocumentCapture.PaperSize.AutoDetect;
            // AutoDetect is replaced by the locale default (Letter or A4) when the device
            // cannot auto-detect on every source it has, so the summary never shows a size the
            // scanner can't honour.
            if (paperSize == DocumentCapture.PaperSize.AutoDetect && !Utilities.IsSupportAutoSizeDetection(projectManager.Device.Capability))
            {
                paperSize = Utilities.GetDefaultPaperSize();
            }
            jobSummary.PaperSize = PropertyFormatter.GetString(paperSize);

            DocumentSource documentSource = info?.ScanProfile?.DocumentSource ?? DocumentSource.Flatbed;
            // A saved ADF source is shown as Flatbed on a flatbed-only device.
            if (documentSource == DocumentSource.ADF && Utilities.IsOnlyFlatbedSupported(projectManager.Device.Capability))
            {
                documentSource = DocumentSource.Flatbed;
            }
            jobSummary.DocumentSouce = PropertyFormatter.GetString(documentSource, projectManager.Device);
            // ImageType formatting also receives the profile's CustomDSData, which is null when
            // the profile is missing.
            jobSummary.ImageType = PropertyFormatter.GetString(info?.ScanProfile?.ImageType ?? DocumentCapture.ImageType.Color, info?.ScanProfile?.CustomDSData);
            jobSummary.Format = PropertyFormatter.GetString(info?.ScanProfile?.SaveSettings?.Format ?? SaveFormat.JPEG);
            // This is called on the naming scheme before the scheme is turned into text on the
            // next line.
            info?.ScanProfile?.SaveSettings?.FileNamingScheme?.SetFormNameItem();
            // From here on, info is dereferenced directly, so a null ProjectInfo throws. The file
            // name and folder fall back to empty strings when the profile or save settings are
            // missing.
            jobSummary.FileName = info.ScanProfile?.SaveSettings?.FileNamingScheme?.ToString() ?? string.Empty;
            jobSummary.Folder = info.ScanProfile?.SaveSettings?.GetSaveFolder() ?? string.Empty;
            // A missing action maps to Guid.Empty, and when no action manager is found for the id,
            // the destination name is empty.
            jobSummary.DestinationType = projectManager?.ActionDataStore?.GetActionManager(info?.Action?.TypeId ?? Guid.Empty)?.Name ?? string.Empty;
            jobSummary.Separator = GetSeparatorText(info);
            jobSummary.PresetIndex = "";
            jobSummary.UseIndex = info.LogSettings?.CreateLog ?? false;
            if (jobSummary.UseIndex)
            {
                // Example: CreateLog true with three log output keys gives PresetIndex "3"; null
                // keys leave it empty.
                string[] keys = info.LogOutputSettings.GetKeys();
                if (keys != null)
                {
                    jobSummary.PresetIndex = keys.Length.ToString(CultureInfo.InvariantCulture);
                }
            }

            // Null and empty results both count as unassigned. Only the first event's button is
            // shown, with an ellipsis when more follow. For example, events with ids 101 and 200
            // give 101 - 100 + 1 = 2, shown as "2...".
            EventInfo[] dialogInfo = deviceEventManager.FindEventsForProject(info);
            if (dialogInfo != null)
            {
                jobSummary.IsButtonAssignment = true;
                if (dialogInfo.Length != 0)
                {
                    int buttonIndex = dialogInfo[0].GetButtonIndex();
                    jobSummary.ButtonAssignment = buttonIndex.ToString(CultureInfo.InvariantCulture);
                    if (dialogInfo.Length > 1)
                    {
                        jobSummary.ButtonAssignment += "...";
                    }
                }
                else
                {
                    jobSummary.IsButtonAssignment = false;
                    jobSummary.ButtonAssignment = Properties.Resources.String_ButtonNotAssigned;
                }
            }
            else
            {
                jobSummary.IsButtonAssignment = false;
                jobSummary.ButtonAssignment = Properties.Resources.String_ButtonNotAssigned;
            }

            return jobSummary;
        }

        /// <summary>
        /// Returns Off when info is null, when separation is disabled or unset, or when the current
        /// filter's type id matches none of the known kinds; otherwise it returns the first
        /// matching filter's localized label.
        /// </summary>
        private static string GetSeparatorText(ProjectInfo info)
        {
            if (info != null)
            {
                // Comparing with true treats a null anywhere in this chain the same as separation
                // turned off.
                if (info.ScanProfile?.SaveSettings?.JobSeparationSettings?.UseJobSeparation == true)
                {
                    var typeId = info?.ScanProfile?.SaveSettings?.JobSeparationSettings?.CurrentFilter?.TypeId;
                    if (typeId == FixedPageFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_FixedPage;
                    }
                    else if (typeId == BlankPageFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_BlankPage;
                    }
                    else if (typeId == BarcodeFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_BarcodePage;
                    }
                    else if (typeId == OcrFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_OcrPage;
                    }
                    else if (typeId == FormFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_FormPage;
                    }
                    else if (typeId == SizeFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_FileSize;
                    }
                    else if (typeId == PatchCodeFilterSetting.GetTypeId())
                    {
                        return Properties.Resources.SeparatorType_PatchCode;
                    }
                    else
                    {
                        return Properties.Resources.String_Off;
                    }
                }
            }
            return Properties.Resources.String_Off;
        }
    }
}
