/*
 * Backs the dialog that assigns a project to each device button. The view model first builds one
 * list of assignable project items. It then walks the manager's events in order, creating a
 * ButtonSetting per event with a 1-based index, an icon, a caption and that list. A ButtonSetting
 * reads and writes its assignment straight through DeviceEventManager, so a selection takes effect
 * on the manager at once. The window builds the view model, fills the instruction text and closes
 * with a DialogResult.
 */
using DocumentCapture.Properties;
using DocumentCapture.Utility;
using DocumentCaptureCore;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DocumentCapture
{
    public class EventSettingsViewModel
    {
        internal EventSettingsViewModel(DeviceEventManager eventManager, ProjectManager projectManager, bool isEnableSimpleScanButtonAssign)
        {
            this.EventManager = eventManager;
            // The item list is built first because every button's list is taken from it.
            var projectList = CreateProjectList(projectManager.Projects, projectManager, isEnableSimpleScanButtonAssign);
            this.CreateEventList(projectManager.Projects, projectList);
        }

        internal DeviceEventManager EventManager { get; private set; }

        public List<ButtonSetting> Settings { get; set; } = new List<ButtonSetting>();

        public class ButtonSetting
        {
            private EventInfo eventInfo = null;
            private DeviceEventManager eventManager = null;

            internal ButtonSetting(EventInfo eventInfo, DeviceEventManager eventManager)
            {
                this.eventInfo = eventInfo;
                this.eventManager = eventManager;
            }

            public string Name { get; set; }

            public string Index { get; set; }

            public ImageSource Icon { get; set; }

            public List<ProjectItem> Projects { get; set; }

            /// <summary>
            /// The getter looks up the manager's mapped ID in this button's list. ProjectItem is a
            /// struct, so an ID with no item gives a default item with Id 0 and no name rather than
            /// null. The setter looks the chosen ID up among all projects and passes that
            /// ProjectInfo to the manager, leaving the mapping unchanged when none matches.
            /// </summary>
            public ProjectItem SelectedProject
            {
                get
                {
                    int id = this.eventManager.GetMappedProjectId(this.eventInfo);
                    return this.Projects.Find(p => id == p.Id);
                }
                set
                {
                    var project = this.OriginProjects.Find(p => value.Id == p.Id);
                    if (project != null)
                    {
                        this.eventManager.SetProject(this.eventInfo, project);
                    }
                }
            }

            /// <summary>
            /// Holds all projects, predefined ones included, and is used to turn a selected item
            /// back into a ProjectInfo.
            /// </summary>
            public List<ProjectInfo> OriginProjects { get; set; }

            /// <summary>
            /// Being a struct, each item is copied wherever it is passed; ToString returns Name for
            /// display in lists.
            /// </summary>
            public struct ProjectItem
            {
                public int Id { get; set; }
                public string Name { get; set; }
                public ImageSource Icon { get; set; }
                public string Color { get; set; }

                public override string ToString()
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Builds "Name - source/size/resolution dpi/format", plus "/title" when the project's
        /// action has a manager with a name. Auto-detect size is shown as the default size on
        /// devices without size detection, and ADF is shown as flatbed on flatbed-only devices.
        /// Only local copies change; the profile itself is left as it is.
        /// </summary>
        private static string GetDescriptionString(ProjectManager projectManager, ProjectInfo pi)
        {
            PaperSize size = pi.ScanProfile.PaperSize;
            if (size == PaperSize.AutoDetect && Utilities.IsSupportAutoSizeDetection(projectManager.Device.Capability) == false)
            {
                size = Utilities.GetDefaultPaperSize();
            }

            DocumentSource source = pi.ScanProfile.DocumentSource;
            if (source == DocumentSource.ADF && Utilities.IsOnlyFlatbedSupported(projectManager.Device.Capability))
            {
                source = DocumentSource.Flatbed;
            }

            string s = pi.Name + " - "
                + PropertyFormatter.GetString(source, projectManager.Device) + "/"
                + PropertyFormatter.GetString(size) + "/"
                + pi.ScanProfile.Resolution + Resources.DpiLabel_Text + "/"
                + PropertyFormatter.GetString(pi.ScanProfile.SaveSettings.Format);

            if (pi.Action != null)
            {
                var title = projectManager.ActionDataStore.GetActionManager(pi.Action.TypeId)?.Name;
                if (!string.IsNullOrEmpty(title))
                {
                    s += "/" + title;
                }
            }

            return s;
        }

        private void CreateEventList(IEnumerable<ProjectInfo> projects, List<ButtonSetting.ProjectItem> items)
        {
            var list = new List<ProjectInfo>(projects);

            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dir = Path.Combine(dir, "Resources\\Icons\\buttons");

            int i = 1;
            var nullObject = ProjectInfo.CreateNullProject();
            foreach (EventInfo evt in this.EventManager.Events)
            {
                // The default is cleared on the shared EventInfo itself, so the change stays on
                // the manager's event after this dialog.
                if (evt.DefaultProjectId < 700)
                {
                    // If it's a not a custom action, don't use it.
                    evt.DefaultProjectId = 0;
                }

                var settings = new ButtonSetting(evt, this.EventManager);

                // setup index
                settings.Index = i + ":";

                // load icon
                ImageSource icon = LoadIcon(dir, i);
                settings.Icon = icon;

                // event name
                settings.Name = String.IsNullOrEmpty(evt.Name) ? (i + 1).ToString(CultureInfo.CurrentCulture) : evt.Name;

                if (i == 1) // Button #1 is for a menu, so [未設定] is not needed.
                {
                    // FindAll returns a new list, so only button 1 gets its own list; every other
                    // button shares the single items instance.
                    settings.Projects = items.FindAll(item => item.Id != nullObject.Id);
                }
                else
                {
                    settings.Projects = items;
                }

                settings.OriginProjects = list;

                this.Settings.Add(settings);
                i++;
            }
        }

        /// <summary>
        /// Skips predefined projects. Simple-scan projects appear only when
        /// isEnableSimpleScanButtonAssign is true, with a fixed icon and a title prefix. Other
        /// projects get their own icon and a description from GetDescriptionString. The null item
        /// is always appended last.
        /// </summary>
        private static List<ButtonSetting.ProjectItem> CreateProjectList(IEnumerable<ProjectInfo> projects, ProjectManager projectManager, bool isEnableSimpleScanButtonAssign)
        {
            var list = new List<ButtonSetting.ProjectItem>();

            foreach (ProjectInfo pi in projects)
            {
                if (pi.Predefined == false)
                {
                    if (pi.IsSimpleScan == true)
                    {
                        if (isEnableSimpleScanButtonAssign == true)
                        {
                            BitmapImage image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri("Resources/i_job_simplescan_48.png", UriKind.Relative);
                            image.EndInit();
                            ButtonSetting.ProjectItem item = new ButtonSetting.ProjectItem()
                            {
                                Icon = image,
                                Name = Resources.String_SimpleScan_Title + " - " + pi.Name,
                                Color = JobButtonColor.GetRgbString(pi.JobColorIndex),
                                Id = pi.Id
                            };
                            list.Add(item);
                        }
                    }
                    else
                    {
                        ButtonSetting.ProjectItem item = new ButtonSetting.ProjectItem()
                        {
                            Icon = ApplicationUtility.LoadJobIconData(pi),
                            Name = GetDescriptionString(projectManager, pi),
                            Color = JobButtonColor.GetRgbString(pi.JobColorIndex),
                            Id = pi.Id
                        };
                        list.Add(item);
                    }
                }
            }
            AddNullAction(list);

            return list;
        }

        /// <summary>
        /// Appends an item built from CreateNullProject, whose Id CreateEventList uses to drop it
        /// from button 1's list.
        /// </summary>
        private static void AddNullAction(List<ButtonSetting.ProjectItem> items)
        {
            ProjectInfo pi = ProjectInfo.CreateNullProject();
            ButtonSetting.ProjectItem item = new ButtonSetting.ProjectItem()
            {
                Name = pi.Name,
                Id = pi.Id,
                Color = "{ x:Null}"
            };
            items.Add(item);
        }

        /// <summary>
        /// Index 3 loads job03.png and index 12 loads job12.png from dir. Freeze makes the image
        /// read-only so it can be shared across threads.
        /// </summary>
        private static BitmapImage LoadIcon(string dir, int index)
        {
            BitmapImage icon = new BitmapImage();

            icon.BeginInit();
            string s = Path.Combine(dir, "job" + index.ToString("D2", CultureInfo.InvariantCulture) + ".png");
            icon.UriSource = new Uri(s);
            icon.EndInit();
            icon.Freeze();

            return icon;
        }
    }

    /// <summary>
    /// EventSettingsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EventSettingsWindow : Window
    {
        public EventSettingsViewModel ViewModel { get; set; }

        /// <summary>
        /// Assignments are changed through the view model while the dialog is open; OK and Cancel
        /// only set DialogResult.
        /// </summary>
        internal EventSettingsWindow(DeviceEventManager eventManager, ProjectManager projectManager, bool isEnableSimpleScanButtonAssign)
        {
            InitializeComponent();
            ApplicationUtility.SetLayout(this);
            var model = new EventSettingsViewModel(eventManager, projectManager, isEnableSimpleScanButtonAssign);
            this.SetInstructionText(eventManager);
            this.DataContext = this.ViewModel = model;
        }

        /// <summary>
        /// Leaves DataContext and ViewModel unset and skips the layout call.
        /// </summary>
        public EventSettingsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When UsbEventCount differs from EventCount, a warning is appended and formatted with
        /// UsbEventCount + 1 and EventCount: counts of 4 and 6 give 5 and 6.
        /// </summary>
        private void SetInstructionText(DeviceEventManager eventManager)
        {
            if (eventManager.UsbEventCount != eventManager.EventCount)
            {
                this.buttonSettingsInstructionText.Text =
                    Properties.Resources.String_JobEventSettingNotice + System.Environment.NewLine +
                    String.Format(System.Globalization.CultureInfo.CurrentCulture, Properties.Resources.String_JobEventSettingWarning,
                        eventManager.UsbEventCount + 1, eventManager.EventCount);
            }
            else
            {
                this.buttonSettingsInstructionText.Text = Properties.Resources.String_JobEventSettingNotice;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            HelpUtility.ShowHelpOnBrowser(2200);
        }
    }
}
