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
    ///   ... typeId actionsFolder dialog   opens the type's setting dialog (its list of saved actions)
    ///   ... typeId actionsFolder runner   opens the type's runner form on its first saved action
    /// OK saves the action as actionsFolder\&lt;Uid&gt;.xml, the settings file ActionExecExample runs.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length == 2 || args.Length > 4)
            {
                Console.Error.WriteLine("usage: DestinationSettingsExample.exe programFolder [typeId actionsFolder [dialog|runner]]");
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
            if (args.Length == 4)
            {
                return args[3] == "runner" ? ShowRunnerForm(store, manager) : ShowSettingForm(store, manager);
            }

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

                SaveAction(store, manager, settingUI.CreateAction(), current, current != null ? current.Name : manager.Name);
            }
            return 0;
        }

        /// <summary>
        /// Saves the action as the type's first saved action (a new one where there is none),
        /// named defaultName where it has no name, and prints its settings file.
        /// </summary>
        static void SaveAction(ActionStore store, ActionManager manager, IAction action, IAction current, string defaultName)
        {
            action.Id = current != null ? current.Id : Guid.NewGuid();
            if (string.IsNullOrEmpty(action.Name))
            {
                action.Name = defaultName;
            }
            store.Update(manager.TypeId, new[] { action });
            Console.WriteLine(Path.Combine(store.Location, action.Id + ".xml"));
        }

        /// <summary>
        /// The setting dialog edits all saved actions of the type; OK saves the list it gives back.
        /// </summary>
        static int ShowSettingForm(ActionStore store, ActionManager manager)
        {
            using (IActionSettingUI ui = manager?.CreateSettingForm())
            {
                if (ui == null)
                {
                    Console.Error.WriteLine("No action type with a setting dialog has this id.");
                    return 1;
                }
                var actions = new System.Collections.Generic.List<IAction>();
                foreach (ActionProject project in manager.Actions)
                {
                    IAction action = store.CreateAction(manager.TypeId, project.Uid);
                    if (action != null)
                    {
                        actions.Add(action);
                    }
                }
                ui.SetActions(actions.ToArray());
                if (ui.ShowSetting(null) != DialogResult.OK)
                {
                    return 1;
                }
                store.Update(manager.TypeId, ui.GetActions());
                foreach (ActionProject project in manager.Actions)
                {
                    Console.WriteLine(Path.Combine(store.Location, project.Uid + ".xml"));
                }
            }
            return 0;
        }

        /// <summary>
        /// The runner form picks the action to run once; OK saves it as the type's first action.
        /// </summary>
        static int ShowRunnerForm(ActionStore store, ActionManager manager)
        {
            using (IActionRunnerUI ui = manager?.CreateRunnerForm())
            {
                if (ui == null)
                {
                    Console.Error.WriteLine("No action type with a runner form has this id.");
                    return 1;
                }
                IAction current = manager.Actions.Count > 0 ? store.CreateAction(manager.TypeId, manager.Actions[0].Uid) : null;
                if (current != null)
                {
                    ui.SelectedAction = current;
                }
                if (ui.ShowSetting(null) != DialogResult.OK)
                {
                    return 1;
                }
                SaveAction(store, manager, ui.SelectedAction, current, manager.Name);
            }
            return 0;
        }
    }
}