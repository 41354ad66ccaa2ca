using System;
using System.Windows.Forms;
using DocumentCapture.Properties;

namespace DocumentCapture
{
    /// <summary>
    /// A dialog to input a password.
    /// </summary>
    public partial class PasscodeForm : Form
    {
        private bool isNewPasswordMode;

#region Constructor

        /// <summary>
        /// constructor
        /// </summary>
        public PasscodeForm()
        {
            InitializeComponent();
        }

#endregion

#region Methods

        /// <summary>
        /// Checks password and confirm password and closes this form if they match.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void okButton_Click(object sender, EventArgs e)
        {
            // On a mismatch the method returns before DialogResult is set, so the dialog stays
            // open. The comparison is exact and case-sensitive. Outside new-password mode the
            // confirmation field is ignored.
            if (this.NewPasswordMode)
            {
                if (this.confirmPasswordText.Text != this.passwordText.Text)
                {
                    MessageBox.Show(this, Resources.Message_ConfirmPasswordError,
                        Resources.String_AppName,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1,
                        (MessageBoxOptions)ProjectUtility.GetMessageBoxOptions());
                    return;
                }
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

#endregion

#region Properties

        /// <summary>
        /// Gets or sets a value whether the form should display confirm password field or not.
        /// </summary>
        public bool NewPasswordMode
        {
            get { return this.isNewPasswordMode; }
            set
            {
                // Set this before showing the dialog. It shows or hides the confirmation field
                // together with its label.
                this.confirmPasswordLabel.Visible =
                    this.confirmPasswordText.Visible = value;
                this.isNewPasswordMode = value;
            }
        }

        /// <summary>
        /// Gets the password.
        /// </summary>
        public string Password
        {
            // Returned even after Cancel, so check DialogResult first.
            get { return this.passwordText.Text; }
        }

#endregion

        private void passwordText_TextChanged(object sender, EventArgs e)
        {
            // OK stays enabled only while a password is entered.
            this.okButton.Enabled = this.passwordText.Text.Length > 0;
        }
    }
}
