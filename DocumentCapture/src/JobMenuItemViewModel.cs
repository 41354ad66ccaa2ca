using System;
using DocumentCapture.Utility;
using DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// One entry of a job menu: a job button, or with a negative ItemType an entry that opens
    /// the job settings instead of a job.
    /// </summary>
    public class JobMenuItemViewModel
    {
        internal JobMenuItemViewModel(ProjectInfo project, int itemType, JobSummary jobSummary)
        {
            Project = project;
            ItemType = itemType;
            JobSummary = jobSummary;
        }

        public ProjectInfo Project { get; private set; }

        /// <summary>
        /// 0 for a job; -2 for the entry that opens the job settings.
        /// </summary>
        public int ItemType { get; private set; }

        internal JobSummary JobSummary { get; private set; }

        /// <summary>
        /// The job's id, which the job button hands to the click handler in its Tag.
        /// </summary>
        public Guid Id => Project?.Uid ?? Guid.Empty;

        public string Name => Project?.Name;

        public override string ToString()
        {
            return Name;
        }
    }
}
