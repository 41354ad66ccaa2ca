using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mivolix.DocumentCaptureCore;

namespace DocumentCapture
{
    /// <summary>
    /// Holds the scanner's button (job) events and the job each is mapped to. The mapping is
    /// stored under the "DCEX.&lt;driver name&gt;" section of the event mapping INI, keyed by event id.
    /// </summary>
    class DeviceEventManager : ICloneable
    {
        private readonly string driverName;
        private readonly ScannerEventType eventType;
        private readonly int modelId;
        private Dictionary<int, int> eventMappingTable = new Dictionary<int, int>();
        private List<EventInfo> eventInfoList = new List<EventInfo>();

        public DeviceEventManager(EventIdTable eventIdTable, string driverName, ScannerEventType eventType, int modelId)
        {
            this.driverName = driverName;
            this.eventType = eventType;
            this.modelId = modelId;
            LoadEvents(eventIdTable?.CreateTable() ?? new int[0]);
            LoadEventMapping();
        }

        private string Section => "DCEX." + driverName;

        public IEnumerable<EventInfo> Events => eventInfoList;

        public int EventCount => eventInfoList.Count;

        /// <summary>
        /// The events a job can be assigned to; every event of the table counts.
        /// </summary>
        public int UsbEventCount => eventInfoList.Count;

        /// <summary>
        /// The event descriptions in the event-info folder give name, icon and the jobs an
        /// event accepts; an id that none describes takes the first description as template.
        /// </summary>
        private void LoadEvents(int[] eventIds)
        {
            var described = new List<EventInfo>();
            if (Directory.Exists(SpecialPath.EventInfoDir))
            {
                foreach (var file in Directory.GetFiles(SpecialPath.EventInfoDir, "*.plg"))
                {
                    try
                    {
                        described.Add(new EventInfo(file, modelId));
                    }
                    catch (Exception e)
                    {
                        DCPLog.Error(e);
                    }
                }
            }
            var template = described.FirstOrDefault();
            foreach (var eventId in eventIds)
            {
                var info = described.FirstOrDefault(ei => ei.Id == eventId);
                if (info == null)
                {
                    info = template != null
                        ? new EventInfo(template, eventId)
                        : new EventInfo(eventId, eventId.ToString(CultureInfo.InvariantCulture), new[] { 700 },
                            (ProjectType[])Enum.GetValues(typeof(ProjectType)), 0, 0);
                }
                eventInfoList.Add(info);
            }
        }

        private void LoadEventMapping()
        {
            var iniDoc = new IniDocument();
            if (File.Exists(SpecialPath.EventMappingFile))
            {
                iniDoc.Load(SpecialPath.EventMappingFile);
            }
            foreach (var e in eventInfoList)
            {
                var key = e.Id.ToString(CultureInfo.InvariantCulture);
                eventMappingTable[e.Id] = iniDoc.GetValueAsInt(Section, key, e.DefaultProjectId);
            }
        }

        /// <summary>
        /// The job id mapped to the event, or the event's default job when it has no mapping.
        /// </summary>
        public int GetMappedProjectId(EventInfo ei)
        {
            if (eventMappingTable.ContainsKey(ei.Id))
            {
                return eventMappingTable[ei.Id];
            }
            return ei.DefaultProjectId;
        }

        /// <summary>
        /// Maps the job to the event; unknown events and jobs the event does not accept leave the
        /// mapping unchanged.
        /// </summary>
        public void SetProject(EventInfo ei, ProjectInfoBase projectInfo)
        {
            if (!eventMappingTable.ContainsKey(ei.Id) || !ei.IsSupported(projectInfo))
            {
                return;
            }
            eventMappingTable[ei.Id] = projectInfo.Id;
        }

        /// <summary>
        /// The events mapped to the job, in event order.
        /// </summary>
        public EventInfo[] FindEventsForProject(ProjectInfoBase projectInfo)
        {
            return eventInfoList.Where(ei => projectInfo != null && GetMappedProjectId(ei) == projectInfo.Id).ToArray();
        }

        public void Save()
        {
            var mappingFile = SpecialPath.EventMappingFile;
            var iniDocument = new IniDocument();
            // Loaded first so other sections and keys in the file are kept on save.
            if (File.Exists(mappingFile))
            {
                iniDocument.Load(mappingFile);
            }
            foreach (var key in eventMappingTable.Keys)
            {
                iniDocument.SetValueAsInt(Section, key.ToString(CultureInfo.InvariantCulture), eventMappingTable[key]);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(mappingFile));
            iniDocument.Save(mappingFile);
        }

        public object Clone()
        {
            var clone = (DeviceEventManager)MemberwiseClone();
            clone.eventMappingTable = new Dictionary<int, int>(eventMappingTable);
            clone.eventInfoList = new List<EventInfo>(eventInfoList);
            return clone;
        }
    }
}
