using Mivolix.Action;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace DocumentCapture
{
    /// <summary>
    /// One action type (destination) as its *.adi descriptor describes it. The descriptor is an
    /// INI file with one [Action] section; the plug-in DLLs it names are loaded on first use and
    /// their factories are created by their fixed class names.
    /// </summary>
    public class ActionManager
    {
        private const string Section = "Action";
        private const string ActionFactoryName = "Mivolix.Action.ActionFactory";
        private const string SettingUIFactoryName = "Mivolix.Action.SettingUIFactory";
        private const string SettingUIFactory2Name = "Mivolix.Action.SettingUIFactory2";
        private const string SettingUIFactory3Name = "Mivolix.Action.SettingUIFactory3";

        private readonly string uiModule;
        private readonly string uiModule2;
        private readonly string uiModule3;
        private readonly SaveFormat[] fileFormats;
        private readonly int[] models;
        private IActionFactory factory;

        /// <summary>
        /// Reads the descriptor. Module and icon names are relative to the program folder, which
        /// holds Resources\Applications\Extensions (SpecialPath.ActionExtensionsDir).
        /// </summary>
        internal ActionManager(string adiFile)
        {
            IniDocument ini = new IniDocument();
            ini.Load(adiFile);
            string appDir = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(adiFile)), "..", "..", ".."));

            string typeId = ini.GetValueAsString(Section, "TypeId", string.Empty);
            TypeId = typeId.Length > 0 ? new Guid(typeId) : Guid.Empty;
            Name = ini.GetValueAsString(Section, "Name", string.Empty);
            ExtModule = GetFile(appDir, ini.GetValueAsString(Section, "Module", string.Empty));
            uiModule = GetFile(appDir, ini.GetValueAsString(Section, "SettingUI", string.Empty));
            uiModule2 = GetFile(appDir, ini.GetValueAsString(Section, "SettingUI2", string.Empty));
            uiModule3 = GetFile(appDir, ini.GetValueAsString(Section, "SettingUI3", string.Empty));
            IconFile = GetFile(appDir, ini.GetValueAsString(Section, "Icon", string.Empty));
            OrderHint = ini.GetValueAsInt(Section, "OrderHint", 0);
            Enabled = ini.GetValueAsInt(Section, "Enabled", 1) != 0;
            IsOnetimeActionSupported = ini.GetValueAsInt(Section, "OnetimeAction", 0) != 0;
            CanDeleteFile = ini.GetValueAsInt(Section, "CanDeleteFile", 0) != 0;
            CanCreateEmptyAction = ini.GetValueAsInt(Section, "CanCreateEmptyAction", 0) != 0;

            var formats = new List<SaveFormat>();
            foreach (string name in Split(ini.GetValueAsString(Section, "FileFormats", string.Empty)))
            {
                formats.Add((SaveFormat)Enum.Parse(typeof(SaveFormat), name, true));
            }
            fileFormats = formats.ToArray();

            // An empty list means every model.
            var modelList = new List<int>();
            foreach (string model in Split(ini.GetValueAsString(Section, "Models", string.Empty)))
            {
                modelList.Add(int.Parse(model, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
            }
            models = modelList.ToArray();

            Actions = new List<ActionProject>();
        }

        public Guid TypeId { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Full path of the action DLL.
        /// </summary>
        public string ExtModule { get; private set; }

        public string IconFile { get; private set; }

        public int OrderHint { get; set; }

        public bool Enabled { get; set; }

        public bool IsOnetimeActionSupported { get; private set; }

        public bool CanDeleteFile { get; private set; }

        public bool CanCreateEmptyAction { get; private set; }

        public bool HasSettingUI => uiModule.Length > 0 || uiModule2.Length > 0 || uiModule3.Length > 0;

        public bool HasUIExtension2 => uiModule2.Length > 0;

        public bool HasUIExtension3 => uiModule3.Length > 0;

        /// <summary>
        /// The saved actions of this type, as ActionStore.Load and Update list them.
        /// </summary>
        public List<ActionProject> Actions { get; private set; }

        public SaveFormat[] GetSupportedFileFormat()
        {
            return (SaveFormat[])fileFormats.Clone();
        }

        public bool IsSupported(SaveFormat format)
        {
            return Array.IndexOf(fileFormats, format) >= 0;
        }

        internal bool IsForModel(int modelId)
        {
            return modelId == 0 || models.Length == 0 || Array.IndexOf(models, modelId) >= 0;
        }

        /// <summary>
        /// Creates the action from its settings file through the plug-in's ActionFactory.
        /// </summary>
        public IAction CreateAction(string fileName)
        {
            if (factory == null)
            {
                factory = (IActionFactory)CreateInstance(ExtModule, ActionFactoryName);
            }
            return factory.Create(TypeId, fileName);
        }

        public IActionSettingUI CreateSettingForm()
        {
            return uiModule.Length > 0 ? ((IActionSettingUIFactory)CreateInstance(uiModule, SettingUIFactoryName)).Create(TypeId) : null;
        }

        /// <summary>
        /// The plug-in's runner form; where the descriptor names no setting UI, the host's, which
        /// shows nothing and gives a new action of the plug-in's action class.
        /// </summary>
        public IActionRunnerUI CreateRunnerForm()
        {
            if (uiModule.Length > 0)
            {
                return ((IActionSettingUIFactory)CreateInstance(uiModule, SettingUIFactoryName)).CreateRunnerUI(TypeId);
            }
            Type actionType = Array.Find(Assembly.LoadFrom(ExtModule).GetExportedTypes(), t => typeof(IAction).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
            return new HostRunnerUI { SelectedAction = (IAction)Activator.CreateInstance(actionType) };
        }

        public IActionSettingUI2 CreateSettingControl()
        {
            return uiModule2.Length > 0 ? ((IActionSettingUIFactory2)CreateInstance(uiModule2, SettingUIFactory2Name)).Create(TypeId) : null;
        }

        public IActionSettingUI3 CreateSettingControl3()
        {
            return uiModule3.Length > 0 ? ((IActionSettingUIFactory3)CreateInstance(uiModule3, SettingUIFactory3Name)).Create(TypeId) : null;
        }

        public override string ToString()
        {
            return Name;
        }

        private static object CreateInstance(string module, string typeName)
        {
            // LoadFrom, so that the plug-in's own references are found beside it.
            object instance = Assembly.LoadFrom(module).CreateInstance(typeName);
            if (instance == null)
            {
                throw new FileLoadException("Cannot load module.", module);
            }
            return instance;
        }

        private class HostRunnerUI : IActionRunnerUI
        {
            public IAction SelectedAction { get; set; }

            public System.Windows.Forms.DialogResult ShowSetting(System.Windows.Forms.IWin32Window parent)
            {
                return System.Windows.Forms.DialogResult.OK;
            }

            public void Dispose()
            {
            }
        }

        private static string GetFile(string appDir, string name)
        {
            return name.Length > 0 ? Path.Combine(appDir, name) : string.Empty;
        }

        private static IEnumerable<string> Split(string list)
        {
            foreach (string item in list.Split(','))
            {
                if (item.Trim().Length > 0)
                {
                    yield return item.Trim();
                }
            }
        }
    }
}
