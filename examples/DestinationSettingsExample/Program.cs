using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DocumentCapture;
using Mivolix.Action;

namespace DestinationSettingsExample
{
    /// <summary>
    /// Sets up a destination with its plug-in's setting control and saves it, as the program's
    /// destination settings do:
    ///   DestinationSettingsExample.exe programFolder                        lists the action types
    ///   DestinationSettingsExample.exe programFolder typeId actionsFolder   edits the type's first
    ///                                                                       saved action (or a new one)
    /// OK saves the action as actionsFolder\&lt;Uid&gt;.xml, the settings file ActionExecExample runs.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: DestinationSettingsExample.exe programFolder [typeId actionsFolder]");
                return 2;
            }

            string extensionsDir = Path.Combine(args[0], "Resources", "Applications", "Extensions");
            var store = new ActionStore(Directory.GetFiles(extensionsDir, "*.adi"), 0);
            if (args.Length == 1)
            {
                foreach (ActionManager am in store.Item)
                {
                    Console.WriteLine("{0}  {1}  {2}{3}", am.TypeId, am.ExtModule, am.Name, am.HasUIExtension2 ? "  (setting control)" : string.Empty);
                }
                return 0;
            }

            store.Location = Path.GetFullPath(args[2]);
            store.Load();
            ActionManager manager = store.GetActionManager(new Guid(args[1]));
            IActionSettingUI2 settingUI = manager?.CreateSettingControl();
            if (settingUI == null)
            {
                Console.Error.WriteLine("No action type with a setting control has this id.");
                return 1;
            }

            IAction current = null;
            if (manager.Actions.Count > 0)
            {
                current = store.CreateAction(manager.TypeId, manager.Actions[0].Uid);
            }

            using (settingUI)
            using (var form = new Form())
            {
                Control control = settingUI.CreateControl();
                if (current != null)
                {
                    settingUI.Action = current;
                }

                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                control.Location = new Point(8, 8);
                form.Text = manager.Name;
                form.ClientSize = new Size(control.Width + 16, control.Height + 16 + buttons.Height);
                form.Controls.Add(control);
                form.Controls.Add(buttons);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                ok.Enabled = settingUI.IsValidSetting;
                settingUI.SettingValueChanged += (s, e) => ok.Enabled = settingUI.IsValidSetting;

                if (form.ShowDialog() != DialogResult.OK)
                {
                    return 1;
                }

                IAction action = settingUI.CreateAction();
                action.Id = current != null ? current.Id : Guid.NewGuid();
                if (string.IsNullOrEmpty(action.Name))
                {
                    action.Name = current != null ? current.Name : manager.Name;
                }
                store.Update(manager.TypeId, new[] { action });
                Console.WriteLine(Path.Combine(store.Location, action.Id + ".xml"));
            }
            return 0;
        }
    }
}
