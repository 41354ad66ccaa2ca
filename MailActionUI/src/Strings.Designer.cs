namespace MailActionUI
{
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings()
        {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MailActionUI.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to A test mail was sent to {0}..
        /// </summary>
        internal static string Bubble_XOAuth_Test_Mail_Send
        {
            get
            {
                return ResourceManager.GetString("Bubble_XOAuth_Test_Mail_Send", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Google.
        /// </summary>
        internal static string Mail_OAuth_Google
        {
            get
            {
                return ResourceManager.GetString("Mail_OAuth_Google", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to User name and password.
        /// </summary>
        internal static string Mail_SMTP_Auth_PLAIN
        {
            get
            {
                return ResourceManager.GetString("Mail_SMTP_Auth_PLAIN", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OAuth 2.0 (XOAUTH2).
        /// </summary>
        internal static string Mail_SMTP_Auth_XOAUTH
        {
            get
            {
                return ResourceManager.GetString("Mail_SMTP_Auth_XOAUTH", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Mail sending result.
        /// </summary>
        internal static string Mail_Sending_Result
        {
            get
            {
                return ResourceManager.GetString("Mail_Sending_Result", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Send test mail.
        /// </summary>
        internal static string Mail_Test_Email_Send
        {
            get
            {
                return ResourceManager.GetString("Mail_Test_Email_Send", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Test mail.
        /// </summary>
        internal static string Mail_Test_Email_Title
        {
            get
            {
                return ResourceManager.GetString("Mail_Test_Email_Title", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to This is a test mail sent from the mail account settings..
        /// </summary>
        internal static string Mail_Test_Email_Title2
        {
            get
            {
                return ResourceManager.GetString("Mail_Test_Email_Title2", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to OAuth sign-in failed..
        /// </summary>
        internal static string Mail_XOAuth
        {
            get
            {
                return ResourceManager.GetString("Mail_XOAuth", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to {0}{1}{2}.
        /// </summary>
        internal static string Msg_X_New_Line_Y
        {
            get
            {
                return ResourceManager.GetString("Msg_X_New_Line_Y", resourceCulture);
            }
        }
    }
}
