/*
 * Describes one device event: its ID, caption, icon, show mask, default project and which projects
 * may be assigned to it. The main constructor reads these from the Event section of an INI file.
 * The other two constructors either copy an existing instance under a new ID or take the values
 * directly. IsSupported combines the supported ID list with the acceptable type masks to decide
 * whether a project can be attached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    class EventInfo
    {
        #region --- Private Constants ---

        private const string EventKey = "Event";

        #endregion

        #region --- Private Fields ---

        private readonly int[] projectIDs;
        private readonly ProjectType[] acceptableTypeMasks = new ProjectType[0];

        #endregion

        #region --- Constructors ---

        public EventInfo(string fileName, int modelId)
        {
            var iniDoc = new IniDocument();
            var ids = new List<int>();
            var types = new List<ProjectType>();

            // load file
            iniDoc.Load(fileName);

            // set event id
            Id = iniDoc.GetValueAsInt(EventKey, "EventID", 0);

            // -1 marks a missing key. The lookup tries the model-specific key, then the DCU key,
            // then plain DefaultProject (default 0); for model ID 0x1A2B the first key is
            // "1A2B.DefaultProject". A stored value of -1 also falls through to the next key.
            int defaultProject = -1;
            if (modelId != 0)
            {
                // Search the model-specific project assigning button.
                defaultProject = iniDoc.GetValueAsInt(EventKey, modelId.ToString("X4", CultureInfo.InvariantCulture) + ".DefaultProject", -1);
            }
            if (defaultProject == -1)
            {
                // Search the generic project assigning button.
                defaultProject = iniDoc.GetValueAsInt(EventKey, "DCU.DefaultProject", -1);
            }
            if (defaultProject != -1)
            {
                DefaultProjectId = defaultProject;
            }
            else
            {
                DefaultProjectId = iniDoc.GetValueAsInt(EventKey, "DefaultProject", 0);
            }

            ShowMask = ProjectUtility.ReadHex(iniDoc.GetValueAsString(EventKey, "Show", ""));

            // supported project id
            string projectName = iniDoc.GetValueAsString(EventKey, "Project", "");
            // project list
            foreach (string name in projectName.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // project id
                ids.Add(int.Parse(name, CultureInfo.InvariantCulture));
            }
            // The Project value was split with RemoveEmptyEntries, so "1,,3" gives [1, 3] and an
            // empty value gives an empty array. A non-numeric entry makes int.Parse throw.
            projectIDs = ids.ToArray();

            // supported project type
            projectName = iniDoc.GetValueAsString(EventKey, "AcceptableProjectType", "");
            // Empty entries are kept here, so an empty value still produces one element, converted
            // by ReadHex like any other.
            foreach (string name in projectName.Split(','))
            {
                types.Add((ProjectType)ProjectUtility.ReadHex(name));
            }
            acceptableTypeMasks = types.ToArray();

            // set icon filename if available , otherwise use the embedded event information.
            string icon = iniDoc.GetValueAsString(EventKey, "Icon", "");
            // With no Icon key, the icon is taken from a folder named after the INI file:
            // Event01.ini gives EventInfoDir\Event01\icon.png.
            if (string.IsNullOrEmpty(icon))
            {
                icon = SpecialPath.EventInfoDir + "\\"
                    + Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
            }

            IconFile = icon;
            Name = ProjectUtility.LoadString(SpecialPath.EventInfoDir, Path.GetFileNameWithoutExtension(fileName), "Caption");
        }

        /// <summary>
        /// True only when nID is 700 and target lies in 700 to 799: (700, 742) is true, while (700,
        /// 800) and (701, 742) are false.
        /// </summary>
        public static bool IsCutomProjectId(int nID, int target)
        {
            return (nID == 700 && target >= 700 && target < 800);
        }

        /// <summary>
        /// True if any acceptable mask shares at least one bit with projectTypeMask, such as mask
        /// 0x06 with type 0x04. False when there are no masks.
        /// </summary>
        private bool IsSupportedProjectType(int projectTypeMask)
        {
            bool ret = false;
            foreach (ProjectType mask in acceptableTypeMasks)
            {
                ret = ((int)mask & projectTypeMask) != 0;
                if (ret)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Project ID 0 is accepted by the ID list alone when 0 is listed. Any other project needs
        /// a matching type mask plus either its own ID in the list or a listed 700 with its ID in
        /// 700 to 799. With list [0, 700] and a matching mask, project 742 is accepted and project
        /// 5 is not.
        /// </summary>
        public bool IsSupported(ProjectInfoBase pi)
        {
            if (pi == null)
            {
                return false;
            }

            //identify supporting ID
            if (Array.FindIndex(projectIDs, n =>
                {
                    if (n == pi.Id)
                    {
                        if (n == 0)
                        {
                            return true;
                        }
                    }
                    return false;
                }) >= 0)
            {
                return true;
            }

            //identify supporting Type
            if (IsSupportedProjectType(pi.ProjectTypeMask) &&
                Array.FindIndex(projectIDs, n =>
                {
                    if (n == pi.Id)
                    {
                        return true;
                    }
                    else
                    {
                        return IsCutomProjectId(n, pi.Id);
                    }
                }) >= 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The arrays are shared with the template, not copied.
        /// </summary>
        public EventInfo(EventInfo templateEvent, int eventId)
        {
            this.projectIDs = templateEvent.projectIDs;
            this.acceptableTypeMasks = templateEvent.acceptableTypeMasks;
            this.IconFile = templateEvent.IconFile;
            this.Name = templateEvent.Name;
            this.ShowMask = templateEvent.ShowMask;
            this.DefaultProjectId = templateEvent.DefaultProjectId;
            this.Id = eventId;
        }

        public EventInfo(int eventId, string name, int[] supportedProjectId, ProjectType[] masks, int showMask, int defaultProjectId)
        {
            this.Id = eventId;
            this.Name = name;
            this.projectIDs = supportedProjectId;
            this.acceptableTypeMasks = masks;
            this.DefaultProjectId = defaultProjectId;
            this.ShowMask = showMask;
        }

        #endregion

        #region --- Public Properties ---

        public string Name { get; private set; }
        public string IconFile { get; private set; }
        public int Id { get; private set; }
        public int ShowMask { get; private set; }
        /// <summary>
        /// Yields nothing when the ID array is null, which the value constructor allows.
        /// </summary>
        public IEnumerable<int> SupportedProjectIds
        {
            get
            {
                if (projectIDs == null)
                {
                    yield break;
                }
                foreach (int id in projectIDs) yield return id;
            }
        }
        public int DefaultProjectId { get; set; }

        #endregion
    }
}
