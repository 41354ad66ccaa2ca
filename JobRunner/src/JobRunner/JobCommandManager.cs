/*
 * Overrides a loaded project's scan, paper, resolution, image type, save format, action and print
 * copy settings with values from the command line. ApplyJobProperties is the entry point. It calls
 * UpdateScanProperty, which may call UpdatePaperProperty, and then sets the action Uid and the
 * Copies property. Each CommandParser getter receives the project's current value alongside the
 * arguments. When the project stores custom data-source settings, they are parsed into a profile,
 * updated to match the project, and written back as a string, so both copies of the settings stay
 * in step.
 */
using System.IO;
using DocumentCapture.Scanner;
using DocumentCapture;

namespace JobRunner
{
    class JobCommandManager
    {
        #region Private properties

        /// <summary>
        /// Custom keeps the profile's stored resolution, or 200 when none is stored (0); any
        /// index not listed here also falls back to 200.
        /// </summary>
        static private int GetResolution(ResolutionIndex resolutionIndex, int resolution)
        {
            switch (resolutionIndex)
            {
                case ResolutionIndex.Custom:
                    // Example: Custom with a stored 0 gives 200, and Custom with a stored 400
                    // gives 400.
                    return (resolution == 0) ? 200 : resolution;
                case ResolutionIndex.High:
                    return 600;
                case ResolutionIndex.Middle:
                    return 300;
                case ResolutionIndex.Low:
                    return 200;
            }
            return 200;
        }

        /// <summary>
        /// Returns null when no custom data-source settings are stored. UpdateScanProperty then
        /// treats stitching as off and skips every profile update.
        /// </summary>
        static private IScanProfile? GetCustomProfile(ProjectInfo projectInfo)
        {
            if (projectInfo.ScanProfile.CustomDSData != null)
            {
                return MivolixScanProfile.Create(projectInfo.ScanProfile.CustomDSData, null);
            }
            return null;
        }

        static private void UpdateScanProperty(string[] args, ProjectInfo projectInfo)
        {
            IScanProfile? profile = GetCustomProfile(projectInfo);

            // Stitching is on only when a custom profile exists and its Stitching value is
            // non-zero. In that mode the document source and paper size are left untouched.
            bool isStitching = false;
            if (profile != null)
            {
                isStitching = (profile.Stitching != 0);
            }

            if (!isStitching)
            {
                DocumentSource documentSource = CommandParser.GetDocumentSource(args, projectInfo.ScanProfile.DocumentSource);
                // An ADF request on a project already set to DuplexADF keeps DuplexADF, so asking
                // for ADF never turns a duplex job single-sided. Any other result replaces the
                // stored source.
                if ((documentSource == DocumentSource.ADF) && (projectInfo.ScanProfile.DocumentSource == DocumentSource.DuplexADF))
                {
                    projectInfo.ScanProfile.DocumentSource = DocumentSource.DuplexADF;
                }
                else
                {
                    projectInfo.ScanProfile.DocumentSource = documentSource;
                }
            }
            var scanOrientation = CommandParser.GetScanOrientation(args, projectInfo.ScanProfile.Orientation);
            if (!isStitching) 
            {
                UpdatePaperProperty(args, projectInfo, scanOrientation);
            }
            // The index must be updated first, because GetResolution reads the new index together
            // with the stored resolution.
            projectInfo.ScanProfile.ResolutionIndex = CommandParser.GetResolutionIndex(args, projectInfo.ScanProfile.ResolutionIndex);
            projectInfo.ScanProfile.Resolution = GetResolution(projectInfo.ScanProfile.ResolutionIndex, projectInfo.ScanProfile.Resolution);
            projectInfo.ScanProfile.ImageType = CommandParser.GetImageType(args, projectInfo.ScanProfile.ImageType);
            projectInfo.ScanProfile.SaveSettings.Format = CommandParser.GetFileFormat(args, projectInfo.ScanProfile.SaveSettings.Format);

            string deviceName = CommandParser.GetDeviceName(args);
            if (profile != null)
            {
                if (!isStitching)
                {
                    // These two device names always get the Flatbed source in the custom profile,
                    // whatever source the project holds.
                    if (deviceName == "MIVOLIX Perfection V39II" || deviceName == "MIVOLIX GT-S660")
                    {
                        profile.DocumentSource = DocumentSource.Flatbed;
                    }
                    else
                    {
                        profile.DocumentSource = projectInfo.ScanProfile.DocumentSource;
                    }
                    profile.PaperSize = projectInfo.ScanProfile.PaperSize;
                }
                profile.ImageType = projectInfo.ScanProfile.ImageType;
                profile.Resolution = projectInfo.ScanProfile.Resolution;
                // Only Landscape is copied into the profile's placement. Any other orientation
                // leaves the profile's existing placement as it was.
                if (scanOrientation == ScanOrientation.Landscape)
                {
                    profile.DocumentPlacement = scanOrientation;
                }
                // Serializing the updated profile back keeps CustomDSData consistent with the
                // fields changed above.
                projectInfo.ScanProfile.CustomDSData = profile.ToString();
            }
        }

        static private void UpdatePaperProperty(string[] args, ProjectInfo projectInfo, ScanOrientation scanOrientation)
        {
            projectInfo.ScanProfile.PaperSize = CommandParser.GetPaperSize(args, projectInfo.ScanProfile.PaperSize);
            // AutoDetect has no fixed area, so the stored width and height are kept.
            if (projectInfo.ScanProfile.PaperSize != PaperSize.AutoDetect)
            {
                var paperRect = ScanSetting.GetPaperArea(projectInfo.ScanProfile.PaperSize);
                projectInfo.ScanProfile.PaperWidth = (float)paperRect.Width;
                projectInfo.ScanProfile.PaperHeight = (float)paperRect.Height;
                // Landscape swaps the dimensions and sets ShouldSkipPaperSizeUpdate. For example,
                // an area 8.5 wide and 11 high is stored as 11 wide and 8.5 high.
                if (scanOrientation == ScanOrientation.Landscape)
                {
                    projectInfo.ScanProfile.PaperWidth = (float)paperRect.Height;
                    projectInfo.ScanProfile.PaperHeight = (float)paperRect.Width;
                    projectInfo.ScanProfile.ShouldSkipPaperSizeUpdate = true;
                }
            }
        }

        #endregion

        #region Public method

        static public void ApplyJobProperties(string[] args, ProjectInfo projectInfo)
        {
            UpdateScanProperty(args, projectInfo);

            // The action Uid is replaced only when the project has an action.
            if (projectInfo.Action != null)
            {
                projectInfo.Action.Uid = CommandParser.GetActionUid(args, projectInfo.Action.Uid);
            }

            int copies;
            // Copies is stored only when the arguments yield a count; otherwise any attached
            // Copies value stays.
            if (CommandParser.GetPrintCopies(args, out copies))
            {
                projectInfo.SetAttchedActionProperties("Copies", copies);
            }
        }
        #endregion
    }
}
