/*
 * Builds the array of event IDs a device uses, chosen by its scanner event type. Job registration
 * devices get generated IDs counting up from 200, and button-type devices read theirs from a
 * comma-separated device info file. Folder monitoring gets an empty array, and any other type
 * leaves the table null. The array is filled once in the constructor, and CreateTable hands back
 * that same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DocumentCapture
{
    class EventIdTable
    {
        #region private

        public int DefaultJobEventId { get { return 200; } }

        private int[] eventIdTable;

        #endregion

        #region --- Public Constructors ---

        public EventIdTable(DeviceInfo deviceInfo)
        {
            Initialize(deviceInfo);
        }

        /// <summary>
        /// Returns the IDs from the first line whose first column, with quotes removed, equals
        /// driverName exactly. Returns null when no line matches.
        /// </summary>
        static private int[] LoadEventId(string driverName, int maxEvents)
        {
            using (var rs = new StreamReader(SpecialPath.DevInfFile))
            {
                string line = rs.ReadLine();
                while (line != null)
                {
                    string[] words = line.Split(',');
                    if (words[0].Trim('"') == driverName)
                    {
                        return ExtractsEventId(words, maxEvents);
                    }
                    line = rs.ReadLine();
                }
            }
            return null;
        }

        /// <summary>
        /// Column 3 holds the ID count and the IDs follow from column 4. Every listed ID is parsed,
        /// but only the first maxEvents are kept, so a count of 3 with IDs 11, 12, 13 and maxEvents
        /// 2 gives [11, 12].
        /// </summary>
        static private int[] ExtractsEventId(string[] words, int maxEvents)
        {
            int count = 0;
            List<int> list = new List<int>();

            count = int.Parse(words[3].Trim('"'), CultureInfo.InvariantCulture);
            for (int i = 0; i < count; i++)
            {
                int eventid = int.Parse(words[4 + i].Trim('"'), CultureInfo.InvariantCulture);
                if (list.Count < maxEvents)
                {
                    list.Add(eventid);
                }
            }
            return list.ToArray();
        }

        private void Initialize(DeviceInfo deviceInfo)
        {
            var di = deviceInfo;
            switch (di.EventType)
            {
                case ScannerEventType.Job_Registration:
                    InitilizeJobTypeEventId(di);
                    break;
                case ScannerEventType.HW_FixedButton:
                case ScannerEventType.MFP_FixedEvent:
                    this.InitializeButtonTypeEventId(di);
                    break;
                case ScannerEventType.FolderMonitor:
                    this.eventIdTable = new int[0];
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The alias takes priority over the driver name. If neither has a line, the wildcard "*"
        /// line is used, and the table stays null if that line is missing too.
        /// </summary>
        private void InitializeButtonTypeEventId(DeviceInfo di)
        {
            if (string.IsNullOrEmpty(di.DevInfAlias) == false)
            {
                this.eventIdTable = LoadEventId(di.DevInfAlias, di.EventCount);
            }
            else
            {
                this.eventIdTable = LoadEventId(di.DriverInfo.Name, di.EventCount);
            }
            if (this.eventIdTable == null)
            {
                this.eventIdTable = LoadEventId("*", di.EventCount);
            }
        }

        /// <summary>
        /// An EventCount of 3 gives [201, 202, 203]; a count of 0 gives an empty array.
        /// </summary>
        private void InitilizeJobTypeEventId(DeviceInfo di)
        {
            List<int> eventIds = null;

            eventIds = new List<int>();
            for (int i = 1; i <= di.EventCount; i++)
            {
                eventIds.Add(DefaultJobEventId + i);
            }
            this.eventIdTable = eventIds.ToArray();
        }

        internal int[] CreateTable()
        {
            return this.eventIdTable;
        }
        #endregion
    }
}
