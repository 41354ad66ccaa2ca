/*
 * Decides whether premium mode is on and caches the answer in two static flags. Verify reads an
 * INI file under the common application data folder. It computes an HMAC-SHA1 hex string of a
 * fixed key string, keyed by a per-install user GUID kept in that file, and turns premium mode on
 * when the stored Id equals it. Given a device whose driver name is in the model list, it also
 * writes that Id. If this stage does not end in premium mode, a provider assembly's public key
 * token is compared with an expected token. IsPremiumMode runs Verify(null) on its first read.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentCapture;
using Mivolix.DocumentCaptureCore;

namespace DocumentCaptureCore
{
    public static class AppEnvironment
    {
        /// <summary>
        /// Reads before any explicit Verify call run Verify(null), which skips the device check;
        /// calling Verify later with a device can still switch premium mode on.
        /// </summary>
        public static bool IsPremiumMode
		{
            get
            {
                if (!isVerified)
                {
                    Verify(null);
                }
                return isPremiumMode;
            }
        }

        private static bool isPremiumMode;
        /// <summary>
        /// Set at the end of Verify on every path, including when all checks throw, so the getter's
        /// own Verify call happens once rather than on each read.
        /// </summary>
        private static bool isVerified;

		private const string SectionKey = "Identity";

		/// <summary>
		/// Computes hexadecimal representation of MAC of the specified text with the specified encoding.
		/// </summary>
		/// <param name="s">The string to encode.</param>
		/// <param name="key">The key by which MAC will be calculated.</param>
		/// <returns>a hexadecimal representation of MAC for the specified text.</returns>
		internal static string ComputeStringHash(string s, string key)
		{
			System.Text.Encoding encoding = System.Text.Encoding.UTF8;
			string result;

			using (System.Security.Cryptography.HMACSHA1 hmac = new System.Security.Cryptography.HMACSHA1(encoding.GetBytes(key))) {
	            byte[] bytes = encoding.GetBytes(s);
	            byte[] hash = hmac.ComputeHash(bytes);
 				// BitConverter yields upper-case pairs joined by dashes, such as "3F-A0";
 				// lower-casing with the invariant culture and removing dashes gives "3fa0", so the
 				// 20-byte SHA-1 MAC becomes 40 hex characters.
 				result = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToLower(BitConverter.ToString(hash)).Replace("-", "");
			}
 
            return result;
		}

        public static void Verify(DeviceInfo deviceInfo)
        {
            try
            {
				String path = GetProductIdentityPath();

				// Clears the Hidden attribute left by an earlier run before the file is loaded and
				// possibly saved; it is hidden again only if the checks below finish without
				// throwing.
				ResetFileAttribute(path);

                IniDocument doc = new IniDocument();
				doc.Load(path);

				// On first run this also creates and stores a new User GUID, so the hash below
				// cannot match an Id that was never written.
				string result = GetIdentityKey(path, doc);
					
				// Case-insensitive; a missing Id reads as empty and never equals the 40-character
				// hash.
				if(String.Compare(result, doc.GetValueAsString(SectionKey, "Id", string.Empty), StringComparison.OrdinalIgnoreCase) == 0) {
					isPremiumMode = true;
                }

                if (deviceInfo != null)
                {
                    // Gets the same hash, so a listed device stores it as Id and later runs
                    // without a device pass the file comparison above.
                    VerifyDevice(deviceInfo, path, doc, result);
                }

                isVerified = true;
                // An exception anywhere above skips this and the early return, falling through to
                // the component check.
                File.SetAttributes(path, FileAttributes.Hidden);

                if (isPremiumMode)
                {
                    return;
                }
            }
            catch
            {
            }

            try
            {
                // Also runs when the file check threw.
                VerifyComponent();
            }
            catch
            {
            }

            isVerified = true;
        }

        private static string GetIdentityKey(string path, IniDocument doc)
        {
            string id = GetCustomerId(path, doc);

            return ComputeStringHash(GetKeyString(), id);
        }

        private static string GetProductIdentityPath()
        {
            string commonDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(commonDataPath, "Mivolix\\Document Capture\\identity.config");
        }

        private static void VerifyComponent()
        {
            try
            {
                // Creating the provider first makes a missing provider end this check through an
                // exception rather than reaching the token comparison.
                new IdentityProvidor.Providor();

                string assemblyPath = Path.Combine(SpecialPath.ExecutingAssemblyDirectory, "IdentityProvidor.dll");
                var currentProvidor = Assembly.LoadFile(assemblyPath);
                // The loaded assembly's public key token is compared byte for byte with the
                // expected token.
                var currentToken = currentProvidor.GetName().GetPublicKeyToken();

                var authorizedToken = GetAuthorizedPublicKeyToken();

                if (IsMatched(currentToken, authorizedToken) == true)
                {
                    isPremiumMode = true;
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// True only when lengths match and every byte is equal; all bytes are walked even after a
        /// difference. Example: {1,2} vs {1,3} gives false, {1,2} vs {1,2,3} fails on length.
        /// </summary>
        private static bool IsMatched(byte[] data2, byte[] pkt)
        {
            var ret = data2.Length == pkt.Length;
            if (data2.Length == pkt.Length)
            {
                for (var i = 0; i < data2.Length; i++)
                {
                    ret = ret && (data2[i] == pkt[i]);
                }
            }
            return ret;
        }

        private static byte[] GetAuthorizedPublicKeyToken()
        {
            var token = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            return token;
        }

        /// <summary>
        /// Matched whole and case-insensitively against the driver name, so a name equal to only
        /// one part of a slash-joined entry does not match it.
        /// </summary>
        private static readonly string[] PModels = { "MIVOLIX DS-5500/6500/7500", "MIVOLIX DS-50000/60000/70000", "MIVOLIX DS-860", "MIVOLIX DS-760/860", "MIVOLIX DS-780N", "MIVOLIX DS-975", "MIVOLIX DS-970", "MIVOLIX DS-875", "MIVOLIX DS-870" };

        private static void VerifyDevice(DeviceInfo di, string path, IniDocument doc, string result)
        {
            string deviceName = di.DriverInfo.Name;
            // FirstOrDefault returns null when no entry matches, which IsNullOrEmpty rejects; an
            // empty driver name is skipped outright.
            if (!string.IsNullOrEmpty(deviceName) && !string.IsNullOrEmpty(PModels.FirstOrDefault(device => string.Compare(device, deviceName, StringComparison.OrdinalIgnoreCase) == 0)))
            {
                // PRO mode device found. create product file
                doc.SetValueAsString(SectionKey, "Id", result);
                isPremiumMode = true;
                // Premium mode is already set, so if Save throws, Verify's catch keeps it on but
                // skips re-hiding the file.
                doc.Save(path);
            }
        }

        /// <summary>
        /// Failures are swallowed so Verify still goes on to load the file.
        /// </summary>
        private static void ResetFileAttribute(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// If saving the new GUID fails it lives only in memory, and the next run creates a
        /// different one, changing the expected hash.
        /// </summary>
        private static string GetCustomerId(string path, IniDocument doc)
        {
            string id = doc.GetValueAsString(SectionKey, "User", string.Empty);

            if (string.IsNullOrEmpty(id)) {
				id = Guid.NewGuid().ToString();
				doc.SetValueAsString(SectionKey, "User", id);
				try{
                    doc.Save(path);

                }catch{}
			}

            return id;
        }

        internal static string GetKeyString()
		{
			// Fixed message whose HMAC, keyed by the customer GUID, forms the expected Id.
			return "{KEY-PLACEHOLDER}" + "+SALT-PLACEHOLDER";
		}
    }
}
