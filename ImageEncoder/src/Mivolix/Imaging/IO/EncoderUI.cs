using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Mivolix.Imaging.IO
{
    /// <summary>
    /// The settings of one format and a plain dialog that edits them: a check box for each true
    /// or false setting, a text box for the others.
    /// </summary>
    internal class EncoderUI : IFileEncoderUI
    {
        private readonly EncoderSettings settings;

        public EncoderUI(EncoderSettings settings)
        {
            this.settings = settings;
        }

        public IFileEncoderSettings Settings => settings;

        public string CreateDescription()
        {
            return string.Join(", ", Enumerable.Range(0, settings.Count)
                .Select(i => settings.GetKey(i))
                .Where(key => !key.EndsWith("Password", StringComparison.Ordinal))
                .Select(key => key + ": " + settings.GetValue(key)));
        }

        public bool ShowSetting(IntPtr owner)
        {
            using (var form = new Form { Text = "Settings", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, AutoSize = true, StartPosition = FormStartPosition.CenterParent })
            {
                var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill, Padding = new Padding(8) };
                var editors = new Dictionary<string, Control>();
                for (int i = 0; i < settings.Count; i++)
                {
                    string key = settings.GetKey(i);
                    object value = settings.GetValue(key);
                    Control editor = value is bool check
                        ? (Control)new CheckBox { Checked = check }
                        : new TextBox { Text = value?.ToString(), Width = 200, UseSystemPasswordChar = key.EndsWith("Password", StringComparison.Ordinal) };
                    table.Controls.Add(new Label { Text = key, AutoSize = true, Anchor = AnchorStyles.Left });
                    table.Controls.Add(editor);
                    editors[key] = editor;
                }
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                table.Controls.Add(ok);
                table.Controls.Add(cancel);
                form.Controls.Add(table);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog(NativeWindow.FromHandle(owner)) != DialogResult.OK)
                    return false;
                foreach (var editor in editors)
                {
                    object old = settings.GetValue(editor.Key);
                    if (editor.Value is CheckBox box)
                        settings.SetValue(editor.Key, box.Checked);
                    else if (old is int)
                        settings.SetValue(editor.Key, int.TryParse(editor.Value.Text, out int number) ? number : old);
                    else
                        settings.SetValue(editor.Key, editor.Value.Text);
                }
                return true;
            }
        }
    }
}
