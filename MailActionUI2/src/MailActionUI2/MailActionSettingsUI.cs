/*
 * Adapts MailActionSettingControl to the IActionSettingUI3 host interface. CreateControl builds
 * the control, keeps a reference to it and forwards its change event as SettingValueChanged.
 * Action, CreateAction and IsValidSetting all go through that reference, so before CreateControl
 * they give null, a blank action and false.
 */
using Mivolix.Action;
using Mivolix.Mail;
using System;
using System.Windows.Controls;


namespace MailActionUI2
{
    internal class MailActionSettingsUI : IActionSettingUI3
    {
        public IAction Action
        {
            get
            {
                return control?.Action;
            }
            set
            {
                // A null value leaves the current action in place, and a value that is not a
                // MailActionImpl fails the cast and is ignored.
                try
                {
                    if (control != null)
                    {
                        if (value != null)
                        {
                            control.Action = (MailActionImpl)value;
                        }
                    }
                }
                catch
                {
                }
            }
        }

        MailActionSettingControl control;

        public UserControl CreateControl()
        {
            control = new MailActionSettingControl();
            control.SetttingsValueChanged += MailSettingsChanged;
            return control;
        }

        void MailSettingsChanged(object sender,EventArgs e)
        {
            SettingValueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Copies settings and recipients field by field into a new action, so the host gets an
        /// object separate from the one the control keeps editing.
        /// </summary>
        public IAction CreateAction()
        {
            MailActionImpl action = new MailActionImpl();
            if (control != null)
            {
                action.Subject = control.Subject;
                action.Body = control.Action.Body;
                action.DoNotGenerateException = control.Action.DoNotGenerateException;
                action.MaxTotalFileSize = control.Action.MaxTotalFileSize;
                action.Setting = control.Action.Setting;
                action.UseFileSizeLimitation = control.Action.UseFileSizeLimitation;
                action.UseManualSending = control.Action.UseManualSending;
                // With manual sending on, DoNotGenerateException is forced true whatever value was
                // copied.
                if (action.UseManualSending)
                {
                    action.DoNotGenerateException = true;
                }

                ContactInfo[] recips = control.Action.GetRecipients();
                foreach (ContactInfo recip in recips)
                    action.AddRecipient(recip);
            }
            return action;
        }


        public void Dispose()
        {
        }

        public bool IsValidSetting
        {
            get
            {
                if (control == null || control.Action == null)
                {
                    return false;
                }
                // Valid when manual sending is on or at least one recipient is set.
                return ( control.Action.UseManualSending | (control.Action.GetRecipients().Length != 0));
            }
        }

        public event EventHandler SettingValueChanged;
    }
}
