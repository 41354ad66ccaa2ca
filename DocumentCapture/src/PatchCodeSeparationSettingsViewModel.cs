/*
 * Holds the PatchCodeFilterSetting given to its constructor, which replaces the instance created
 * by the field initializer.
 */
using System.Windows;
using DocumentCapture;
using DocumentCaptureCore;
using Microsoft.Win32;


namespace DocumentCapture
{
    public class PatchCodeSeparationSettingsViewModel
    {
        PatchCodeFilterSetting settings = new PatchCodeFilterSetting();
        public PatchCodeSeparationSettingsViewModel(PatchCodeFilterSetting settings)
        {
            this.settings = settings;
        }
    }
}
