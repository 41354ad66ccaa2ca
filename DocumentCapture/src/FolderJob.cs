namespace DocumentCapture
{
    /// <summary>
    /// One monitored-folder job in FolderJobSettingWindow's job combo; the combo shows its name.
    /// </summary>
    public class FolderJob
    {
        internal FolderActionProjectInfo project;

        internal FolderJob(FolderActionProjectInfo project)
        {
            this.project = project;
        }

        public override string ToString()
        {
            return project?.Name ?? string.Empty;
        }
    }
}
