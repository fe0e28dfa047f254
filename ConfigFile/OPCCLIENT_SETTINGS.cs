using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using DrameNo;

namespace ConfigFile
{
    /// <summary>
    /// The configuration of the OPC client, stored as OPCCLIENT_CONFIG.XML. Version and date come
    /// from DRAMENO_BASE.
    /// </summary>
    [Serializable()]
    public class OPCCLIENT_SETTINGS : DRAMENO_BASE
    {
        public BASIC_SETTINGS BasicSettings { get; set; }

        /// <summary>
        /// A server or data point added with ID 0 gets the next free ID of its list.
        /// </summary>
        public ObservableCollection<OPCSERVER> OpcServers { get; private set; }
        public ObservableCollection<DATAPOINT> DataPoints { get; private set; }
        public List<TIMEEVENT> TimeEvents { get; private set; }

        public OPCCLIENT_SETTINGS()
        {
            BasicSettings = new BASIC_SETTINGS();
            OpcServers = new ObservableCollection<OPCSERVER>();
            DataPoints = new ObservableCollection<DATAPOINT>();
            TimeEvents = new List<TIMEEVENT>();
            OpcServers.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (OPCSERVER os in e.NewItems) if (os.ID == 0) os.ID = (ushort)(OpcServers.Max(o => o.ID) + 1);
            };
            DataPoints.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (DATAPOINT dp in e.NewItems) if (dp.ID == 0) dp.ID = (ushort)(DataPoints.Max(d => d.ID) + 1);
            };
        }

        /// <summary>
        /// A new configuration with the standard time events 1 to 8 (1 to 60 minutes on the grid
        /// of 06.02.2013 00:00; 8 = 60 minutes, the CSV import default) and no servers. It is not
        /// made the shared OPCCLIENTSETTINGS_MEMBER.OpcClientSettings.
        /// </summary>
        public static OPCCLIENT_SETTINGS Create_OpcClientSettings()
        {
            OPCCLIENT_SETTINGS settings = new OPCCLIENT_SETTINGS();
            uint[] minutes = { 1, 2, 5, 10, 15, 20, 30, 60 };
            for (int i = 0; i < minutes.Length; i++)
                settings.TimeEvents.Add(new TIMEEVENT_INTERVAL() { ID = (ushort)(i + 1), Interval = minutes[i] * 60, Start = 1044576000 });
            return settings;
        }

        /// <summary>
        /// Nothing to complete: the OPC client's configuration has no measuring-point sources.
        /// </summary>
        public override void CheckAndCompleteConfig(object MPSOURCEs)
        {
        }

        /// <summary>
        /// The longest interval (s) of the time events that data points use; 0 without data points.
        /// </summary>
        public int GetMaxUsedInterval()
        {
            uint max = 0;
            foreach (DATAPOINT dp in DataPoints)
            {
                TIMEEVENT_INTERVAL te = TimeEvents.Find(t => t.ID == dp.TimeEvent_Id) as TIMEEVENT_INTERVAL;
                if (te != null && te.Interval > max) max = te.Interval;
            }
            return (int)max;
        }

        /// <summary>
        /// The interval (s) of the CSV import's time event; 0 when there is no such event.
        /// </summary>
        public int GetIntervallCsvImport()
        {
            TIMEEVENT_INTERVAL te = TimeEvents.Find(t => t.ID == BasicSettings.CSV_Import_TimeEvent_ID) as TIMEEVENT_INTERVAL;
            return te == null ? 0 : (int)te.Interval;
        }
    }
}
