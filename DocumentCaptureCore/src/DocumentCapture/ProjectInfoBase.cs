/*
 * Holds what every job shares (name, description, numeric Id, Uid, type mask and action) and the
 * INI write path: Save sets ProjectFile, creates the Uid-named support folder, lets the
 * overridable SaveProperties fill the Launch and Event_Launch_Win sections, writes Name and
 * Description to String.def in that folder, and writes the INI file last. SupportDataDirectory and
 * TempDirectory are derived from ProjectFile and throw until it is set.
 */
using System.IO;

namespace DocumentCapture
{
	public abstract class ProjectInfoBase
	{
		/// <summary>
		/// Written as ActionID whenever a job is saved.
		/// </summary>
		protected const int NoActionId = -1;

		protected const string EventLaunchKey = "Event_Launch_Win";

		protected const string LaunchKey = "Launch";

		protected const int NullId = 0;

		public string Name { get; set; }

		public string Description { get; set; }

		public int Id { get; set; }

		public System.Guid Uid { get; protected set; }

		public int ProjectTypeMask { get; protected set; }

		public ActionProject Action { get; set; }

		public string ProjectFile { get; protected set; }

		protected string CaptionFileName => Path.Combine(SupportDataDirectory, "String.def");

		/// <summary>
		/// The job file's folder plus the Uid; Jobs/a.ini with Uid g gives Jobs/g.
		/// </summary>
		protected string SupportDataDirectory
		{
			get
			{
				if (string.IsNullOrEmpty(ProjectFile))
				{
					throw new System.InvalidOperationException();
				}
				return Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + Uid.ToString();
			}
		}

		/// <summary>
		/// Image folder beside the job file, where deleted jobs' images are kept by job Id.
		/// </summary>
		protected string TempDirectory
		{
			get
			{
				if (string.IsNullOrEmpty(ProjectFile))
				{
					throw new System.InvalidOperationException();
				}
				return Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + "image";
			}
		}

		/// <summary>
		/// A fresh job gets a random Uid, Id 0, an empty action and the name Job.
		/// </summary>
		protected ProjectInfoBase()
		{
			Uid = System.Guid.NewGuid();
			Id = 0;
			Action = new ActionProject();
			Name = "Job";
		}

		/// <summary>
		/// Copies the identity fields but always draws a new Uid, so the copy and its source never
		/// share a support folder; Action is shared by reference.
		/// </summary>
		protected ProjectInfoBase(ProjectInfoBase info)
		{
			Uid = System.Guid.NewGuid();
			Id = info.Id;
			Action = info.Action;
			Name = info.Name;
			Description = info.Description;
			ProjectTypeMask = info.ProjectTypeMask;
		}

		/// <summary>
		/// ProjectFile must be set before SupportDataDirectory is read, and the folder must exist
		/// before SaveProperties writes icon and image files into it.
		/// </summary>
		public void Save(string fileName)
		{
			IniDocument iniDocument = new IniDocument();
			ProjectFile = fileName;
			Directory.CreateDirectory(SupportDataDirectory);
			SaveProperties(iniDocument);
			SaveCaptionString();
			iniDocument.Save(fileName);
		}

		private void SaveCaptionString()
		{
			if (!string.IsNullOrEmpty(SupportDataDirectory))
			{
				Directory.CreateDirectory(SupportDataDirectory);
			}
			string captionFileName = CaptionFileName;
			IniDocument iniDocument = new IniDocument();
			iniDocument.SetValueAsString("String", "Caption", Name);
			iniDocument.SetValueAsString("String", "Description", Description);
			iniDocument.Save(captionFileName);
		}

		/// <summary>
		/// ActionID ends up -1 whether or not an action is set; a set action is stored by its Uid
		/// and TypeId, and the loader treats an empty TypeId with ActionID -1 as no action.
		/// </summary>
		protected virtual void SaveProperties(IniDocument document)
		{
			document.SetValueAsInt(LaunchKey, "ProjectID", Id);
			document.SetValueAsString(LaunchKey, "ProjectUid", Uid.ToString());
			document.SetValueAsInt(LaunchKey, "ActionID", Action?.Id ?? NoActionId);
			document.SetValueAsString(LaunchKey, "ProjectType", ProjectUtility.CreateHexString(ProjectTypeMask));
			document.SetValueAsString(LaunchKey, "ProjectVersion", "3.0");
			document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);
			if (Action != null)
			{
				document.SetValueAsString(EventLaunchKey, "ExtActionUid", Action.Uid.ToString());
				document.SetValueAsString(EventLaunchKey, "ExtActionTypeId", Action.TypeId.ToString());
				document.SetValueAsInt(LaunchKey, "ActionID", -1);
			}
		}

		/// <summary>
		/// Prefers a folder named by the Uid over the job file's base name, so the Uid must be read
		/// before this call.
		/// </summary>
		protected void LoadCaptionString(string fileName)
		{
			string directoryName = Path.GetDirectoryName(fileName);
			string baseName = Path.GetFileNameWithoutExtension(fileName);
			if (Directory.Exists(directoryName + Path.DirectorySeparatorChar + Uid.ToString()))
			{
				baseName = Uid.ToString();
			}
			Name = ProjectUtility.LoadString(directoryName, baseName, "Caption");
			Description = ProjectUtility.LoadString(directoryName, baseName, "Description");
		}
	}
}
