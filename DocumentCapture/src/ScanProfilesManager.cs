using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DocumentCapture
{
    /// <summary>
    /// The scan profiles of a device: first the current settings (no Uid, never saved here), then
    /// the saved profiles, one settings file each, named by its Uid, in the device's ScanProfiles
    /// folder (beside its merged driver data).
    /// </summary>
    public static class ScanProfilesManager
    {
        private const string ProfilePattern = "*.ini";

        public static IEnumerable<ScanSetting> GetProfiles(DeviceInfo deviceInfo)
        {
            string folder = SpecialPath.GetDeviceScanProfilePath(deviceInfo);
            var current = new ScanSetting() { Name = Properties.Resources.String_CurrentSetting };
            return new[] { current }.Concat(Directory.GetFiles(folder, ProfilePattern).OrderBy(file => File.GetCreationTimeUtc(file))
                .Select(file => new ScanSetting(file))).ToList();
        }

        /// <summary>
        /// Writes every saved profile and removes the files of profiles no longer in the list.
        /// </summary>
        public static void Save(List<ScanSetting> profiles, DeviceInfo deviceInfo)
        {
            string folder = SpecialPath.GetDeviceScanProfilePath(deviceInfo);
            profiles = profiles.Where(profile => profile.Uid != System.Guid.Empty).ToList();
            var files = profiles.Select(profile => Path.Combine(folder, profile.Uid.ToString() + ".ini")).ToList();
            foreach (string file in Directory.GetFiles(folder, ProfilePattern).Except(files))
            {
                File.Delete(file);
            }
            for (int i = 0; i < profiles.Count; i++)
            {
                profiles[i].Save(files[i]);
            }
        }
    }
}
