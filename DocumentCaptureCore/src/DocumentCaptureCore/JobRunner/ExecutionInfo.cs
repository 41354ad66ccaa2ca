/*
 * Collects the details of one job run and writes them as named properties onto the items of an
 * image database. These details are names, times, destination, user, machine, driver, address and
 * request source. AddDatabasePropertiesAll walks every index from 0 to ItemCount-1 and calls
 * AddDatabaseProperties for each one. That method writes the fields one by one and then hands this
 * whole object to Utility.UpdateDatabaseProperties for the same index.
 */
using System.Linq;
using DocumentCapture;

namespace DocumentCaptureCore.JobRunner
{
    public class ExecutionInfo
    {
        #region Property

        /// <summary>
        /// Backing field for JobStarted; once it is non-null, the setter can no longer change it.
        /// </summary>
        private string jobStarted;

        public int LastPageNumber { get; set; }

        public string JobName { get; set; }

        public string JobStarted
        {
            get { return jobStarted; }
            // Only the first non-null assignment sticks: setting "10:00" and then "10:05" leaves
            // "10:00". Assigning null first leaves it open.
            set { if (jobStarted == null) jobStarted = value; }
        }

        public string JobEnded { get; set; }

        public string DestinationType { get; set; }

        public string DestinationName { get; set; }

        public string UserName { get; set; }

        public string MachineName { get; set; }

        public string Driver { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// Determine job action request displayed from job list or quick action.
        /// </summary>
        public string JobRequestInterface { get; set; }

        #endregion

        #region Method 

        public ExecutionInfo()
        {
        }

        public void AddDatabaseProperties(IImageDatabase imageDb, int index)
        {
            Utility.WriteOnceImageProperty(imageDb, index, "Driver", Driver);

            Utility.WriteOnceImageProperty(imageDb, index, "JobName", JobName);
            Utility.WriteOnceImageProperty(imageDb, index, "JobStarted", JobStarted);
            Utility.WriteOnceImageProperty(imageDb, index, "JobEnded", JobEnded);

            Utility.WriteOnceImageProperty(imageDb, index, "DestinationType", DestinationType);
            Utility.WriteOnceImageProperty(imageDb, index, "DestinationName", DestinationName);

            Utility.WriteOnceImageProperty(imageDb, index, "UserName", UserName);

            Utility.WriteOnceImageProperty(imageDb, index, "MachineName", MachineName);
            Utility.WriteOnceImageProperty(imageDb, index, "Driver", Driver);
            // A null or empty IpAddress is stored as "N/A"; any other text is written unchanged.
            var ipAddresses = string.IsNullOrEmpty(IpAddress) ? "N/A" : IpAddress;
            Utility.WriteOnceImageProperty(imageDb, index, "IpAddress", ipAddresses);

            Utility.WriteOnceImageProperty(imageDb, index, "JobRequestInterface", JobRequestInterface);

            // Runs after the per-field writes for the same index and receives the whole object.
            Utility.UpdateDatabaseProperties(index, this, imageDb);
        }

        public void AddDatabasePropertiesAll(IImageDatabase imageDb)
        {
            // When ItemCount is 0, nothing is written.
            for (int i = 0; i < imageDb.ItemCount; i++)
            {
                AddDatabaseProperties(imageDb, i);
            }
        }

        #endregion
    }
}
