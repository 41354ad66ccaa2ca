using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// The action types read from the *.adi descriptors that fit one device model, and the saved
    /// actions under Location: one settings file &lt;Uid&gt;.xml per action, and actionTable.ini
    /// with a section per Uid holding its TypeId (the layout job export and import read).
    /// </summary>
    public class ActionStore
    {
        private const string ActionTableFile = "actionTable.ini";
        private readonly List<ActionManager> managers = new List<ActionManager>();

        /// <summary>
        /// modelId 0 keeps every action type.
        /// </summary>
        public ActionStore(string[] adiFiles, int modelId)
        {
            foreach (string adiFile in adiFiles)
            {
                var manager = new ActionManager(adiFile);
                // A descriptor with no type id names no type the host can create or a job can name.
                if (manager.IsForModel(modelId) && manager.TypeId != Guid.Empty)
                {
                    managers.Add(manager);
                }
            }
            Location = string.Empty;
        }

        /// <summary>
        /// Folder of the saved actions.
        /// </summary>
        public string Location { get; set; }

        public ActionManager[] Item => managers.ToArray();

        /// <summary>
        /// Lists the saved actions under Location into the Actions of their types.
        /// </summary>
        public void Load()
        {
            var table = new IniDocument();
            table.Load(Path.Combine(Location, ActionTableFile));
            var found = new List<KeyValuePair<int, ActionProject>>();
            foreach (ActionManager manager in managers)
            {
                manager.Actions.Clear();
            }

            if (!Directory.Exists(Location))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(Location, "*.xml"))
            {
                string uid = Path.GetFileNameWithoutExtension(file);
                string typeId = table.GetValueAsString(uid, "TypeId", string.Empty);
                ActionManager manager = typeId.Length > 0 ? GetActionManager(new Guid(typeId)) : null;
                if (manager != null)
                {
                    var project = new ActionProject { Uid = new Guid(uid), TypeId = manager.TypeId, SettingBaseLocation = Location };
                    found.Add(new KeyValuePair<int, ActionProject>(table.GetValueAsInt(uid, "Index", 0), project));
                }
            }

            // Kept in the order Update wrote them.
            found.Sort((a, b) => a.Key.CompareTo(b.Key));
            foreach (var item in found)
            {
                GetActionManager(item.Value.TypeId).Actions.Add(item.Value);
            }
        }

        public ActionManager GetActionManager(Guid typeId)
        {
            return managers.Find(m => m.TypeId == typeId);
        }

        /// <summary>
        /// The saved action uid of the type; Guid.Empty gives the type's empty action. Null when
        /// the type is unknown or the action cannot be created.
        /// </summary>
        public IAction CreateAction(Guid typeId, Guid uid)
        {
            return CreateAction(typeId, uid, Location);
        }

        public IAction CreateAction(Guid typeId, Guid uid, string location)
        {
            ActionManager manager = GetActionManager(typeId);
            if (manager == null)
            {
                return null;
            }

            string fileName = uid == Guid.Empty ? string.Empty : Path.Combine(location, uid + ".xml");
            if (fileName.Length > 0 && !File.Exists(fileName))
            {
                return null;
            }

            try
            {
                return manager.CreateAction(fileName);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e);
                return null;
            }
        }

        /// <summary>
        /// Makes the actions the saved actions of the type: each is saved as &lt;Id&gt;.xml (a new
        /// action gets its Id here), and the files of the type's actions no longer in the list are
        /// deleted.
        /// </summary>
        public void Update(Guid typeId, IAction[] actions)
        {
            ActionManager manager = GetActionManager(typeId);
            if (manager == null)
            {
                return;
            }

            Directory.CreateDirectory(Location);
            string tablePath = Path.Combine(Location, ActionTableFile);
            var table = new IniDocument();
            table.Load(tablePath);

            var kept = new List<ActionProject>();
            for (int i = 0; i < actions.Length; i++)
            {
                IAction action = actions[i];
                if (action.Id == Guid.Empty)
                {
                    action.Id = Guid.NewGuid();
                }
                action.Save(Path.Combine(Location, action.Id + ".xml"));
                string uid = action.Id.ToString();
                table.SetValueAsString(uid, "TypeId", typeId.ToString());
                table.SetValueAsInt(uid, "Index", i);
                kept.Add(new ActionProject(action) { SettingBaseLocation = Location });
            }

            foreach (ActionProject old in manager.Actions)
            {
                if (!kept.Exists(p => p.Uid == old.Uid))
                {
                    File.Delete(Path.Combine(Location, old.Uid + ".xml"));
                    table.DeleteSection(old.Uid.ToString());
                }
            }

            table.Save(tablePath);
            manager.Actions.Clear();
            manager.Actions.AddRange(kept);
        }
    }
}
