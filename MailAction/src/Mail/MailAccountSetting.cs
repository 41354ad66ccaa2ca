/*
 * Holds one mail account's sending configuration (MAPI or SMTP mode, server, port, credentials,
 * OAuth choice) and saves and loads it as XML through IXmlSerializable. WriteXml emits a flat list
 * of named elements, protects the server and password with DPAPI and stamps a config version.
 * ReadXml maps each element name to a handler that sets the matching property. Only after the
 * whole element is parsed does it use the version it found to decide how to decode the server and
 * password. Mode, auth method and provider are written as their enum names, which ReadXml matches
 * back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Mivolix.Core;
using System.Security;
using System.Security.Cryptography;
using Mivolix.Mail.OAuth;

namespace Mivolix.Mail
{
    /// <summary>
    /// Every property is a plain pass-through to its field, and no setter validates its value, so a
    /// negative port or an empty address is stored as given.
    /// </summary>
    public class MailAccountSetting : IXmlSerializable
    {

        private string _mapiProfileName;
        private string _smtpServer;
        private bool _enableSsl;
        private string _fromAddress;
        private MailMode _mode;
        private SmtpAuthMethod _smtpAuthMethod;
        private OAuthProvider _oAuthProvider;
        private int _smtpPort;
        private string _authentificationUserName;
        private string _authentificationPassword;
        private bool _useMapiDialog;
        private bool _hasConfirmedSettings;
        /// <summary>
        /// Backs UseLegacyEncryption, which is read from the AGK element. It only affects loading
        /// when the file's ConfigVersion is below 0.0.0.1.
        /// </summary>
        private bool _checkKey;

        public MailAccountSetting()
        {
            // The port starts at 25, while the other settings start as null strings, false, or the
            // zero enum value. ReadXml does not reset anything, so a file without a Port element
            // keeps 25.
            SmtpPort = 25;
        }

        public string MapiProfileName
        {
            get { return _mapiProfileName; }
            set { _mapiProfileName = value; }
        }
        public string SmtpServer
        {
            get { return _smtpServer; }
            set { _smtpServer = value; }
        }

        public bool EnableSsl
        {
            get { return _enableSsl; }
            set { _enableSsl = value; }
        }

        public string FromAddress
        {
            get { return _fromAddress; }
            set { _fromAddress = value; }
        }

        public MailMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }
        public SmtpAuthMethod SmtpAuthMethod
        {
            get { return _smtpAuthMethod; }
            set { _smtpAuthMethod = value; }
        }

        public OAuthProvider OAuthProvider
        {
            get { return _oAuthProvider; }
            set { _oAuthProvider = value; }
        }

        public int SmtpPort
        {
            get { return _smtpPort; }
            set { _smtpPort = value; }
        }

        public string AuthentificationUserName
        {
            get { return _authentificationUserName; }
            set { _authentificationUserName = value; }
        }

        public string AuthentificationPassword
        {
            get { return _authentificationPassword; }
            set { _authentificationPassword = value; }
        }

        public bool UseMapiDialog
        {
            get { return _useMapiDialog; }
            set { _useMapiDialog = value; }
        }
        public bool hasConfirmedSettings
        {
            get
            {
                return _hasConfirmedSettings;
            }
            set
            {
                _hasConfirmedSettings = value;
            }
        }
        public bool UseLegacyEncryption
        {
            get { return _checkKey; }
            set { _checkKey = value; }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Version loadedXmlVersion = new Version("0.0.0");
            // Each handler must consume its own element from the shared reader. The ConfigVersion
            // handler writes to the captured local rather than to a property. Elements absent from
            // the file leave their properties unchanged. Port is parsed with Convert.ToInt32 in
            // the current culture, so an empty or non-numeric value throws FormatException.
            Dictionary<string, XmlElementFoundEventHandler> elementHandlerDictionary =
                new Dictionary<string, XmlElementFoundEventHandler>
                    {
                        {"ConfigVersion", delegate { loadedXmlVersion = new Version(reader.ReadElementString()); }},
                        {"SmtpServer", delegate { SmtpServer = reader.ReadElementString(); }},
                        {"MapiProfileName", delegate { MapiProfileName = reader.ReadElementString(); }},
                        {"User", delegate { AuthentificationUserName = reader.ReadElementString(); }},
                        {"Password", delegate { AuthentificationPassword = reader.ReadElementString(); }},
                        {"FromAddress", delegate { FromAddress = reader.ReadElementString(); }},
                        {"Port", delegate { SmtpPort = Convert.ToInt32(reader.ReadElementString()); }},
                        {"EnableSsl", delegate { EnableSsl = SerializationUtility.ReadBooleanElement(reader); }},
                        {
                            "Mode",
                            delegate
                            {
                                // These names are exactly the ones WriteXml produces with
                                // Mode.ToString(), so all three modes survive a save and reload.
                                string mode = reader.ReadElementString();
                                switch (mode)
                                {
                                    case "EXTENDED_MAPI":
                                        Mode = MailMode.EXTENDED_MAPI;
                                        break;
                                    case "MAPI":
                                        Mode = MailMode.MAPI;
                                        break;
                                    case "SMTP":
                                        Mode = MailMode.SMTP;
                                        break;
                                    // Unknown mode names fall back to SMTP instead of
                                    // failing.
                                    default:
                                        Mode = MailMode.SMTP;
                                        break;
                                }
                            }
                        },
                        {
                            "UseMapiDialog",
                            delegate
                            {
                                UseMapiDialog = SerializationUtility.ReadBooleanElement(reader);
                            }
                        },
                        {
                            "SmtpAuthMethod",
                            delegate
                            {
                                // Matching is case-sensitive, so a stored "oauth2" falls through
                                // to BASIC.
                                string authMethod = reader.ReadElementString();
                                switch (authMethod)
                                {
                                    case "OAUTH2":
                                        this.SmtpAuthMethod = SmtpAuthMethod.OAUTH2;
                                        break;
                                    case "BASIC":
                                    // Any unrecognised method name is treated as user name and
                                    // password authentication.
                                    default:
                                        this.SmtpAuthMethod = SmtpAuthMethod.BASIC;
                                        break;
                                }
                            }
                        },
                        {
                            "OAuthProvider",
                            delegate
                            {
                                string provider = reader.ReadElementString();
                                // Unlike Mode and SmtpAuthMethod, this switch has no default case.
                                // An unrecognised provider name leaves OAuthProvider at whatever
                                // value it already held.
                                switch (provider)
                                {
                                    case "None":
                                        OAuthProvider = OAuthProvider.None;
                                        break;
                                    case "Google":
                                        OAuthProvider = OAuthProvider.Google;
                                        break;
                                    case "MicrosoftOffice365":
                                        OAuthProvider = OAuthProvider.MicrosoftOffice365;
                                        break;
                                }
                            }
                        },
                        {"hasConfirmedSettings", delegate {hasConfirmedSettings =  SerializationUtility.ReadBooleanElement(reader);}},
                        {"AGK", delegate { UseLegacyEncryption = SerializationUtility.ReadBooleanElement(reader); }}
                    };


            // Decoding waits until the whole element is parsed, because ConfigVersion may appear
            // after the encrypted values and the branch below depends on it.
            SerializationUtility.ParseTree(reader, elementHandlerDictionary, "MailAccountSetting");
            if (loadedXmlVersion >= new Version("0.0.0.1"))
            {
                // WriteXml protects the server and the password with DPAPI.
                SmtpServer = KeyUtility.DecryptDpapi(SmtpServer);
                AuthentificationPassword = KeyUtility.DecryptDpapi(AuthentificationPassword);
            }
            else
            {
                // In this branch only the server is decoded, and only when the AGK flag read true;
                // the password is kept exactly as read.
                if (UseLegacyEncryption)
                {
                    SmtpServer = KeyUtility.DecryptString(SmtpServer, "egk");
                }
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            writer.WriteElementString("ConfigVersion", "0.0.0.1");
            // A null server is encrypted as an empty string, so after a reload it comes back as
            // the decryption of that value rather than as null. The password on the Password line
            // below is handled the same way.
            writer.WriteElementString("SmtpServer", KeyUtility.EncryptDpapi(this.SmtpServer ?? string.Empty));
            writer.WriteElementString("MapiProfileName", this.MapiProfileName);
            writer.WriteElementString("User", this.AuthentificationUserName);
            writer.WriteElementString("Password", KeyUtility.EncryptDpapi(this.AuthentificationPassword ?? string.Empty));
            writer.WriteElementString("FromAddress", this.FromAddress);
            // The invariant culture keeps the number in plain digits for the Convert.ToInt32 call
            // in ReadXml.
            writer.WriteElementString("Port", SmtpPort.ToString(CultureInfo.InvariantCulture));
            SerializationUtility.WriteBooleanElement(writer, "EnableSsl", EnableSsl);
            writer.WriteElementString("Mode", Mode.ToString());
            SerializationUtility.WriteBooleanElement(writer, "UseMapiDialog", UseMapiDialog);
            writer.WriteElementString("SmtpAuthMethod", SmtpAuthMethod.ToString());
            writer.WriteElementString("OAuthProvider", OAuthProvider.ToString());
            SerializationUtility.WriteBooleanElement(writer, "hasConfirmedSettings", true);
            SerializationUtility.WriteBooleanElement(writer, "AGK", true);
        }
    }


}
