/*
 * Describes one configured data point as XML attributes, and looks points up in, or removes them
 * from, the shared client configuration OpcClientSettings. Each setter first stores its value and
 * then calls Changed with the property's name. While OpcClientSettings is null, lookups give null
 * or an empty list, and Remove changes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ConfigFile
{
    /// <summary>
    /// An OPC item of a server, read on a time event and imported as a channel of device GR_Id at
    /// data collector DS_Id.
    /// </summary>
    [Serializable()]
    public class DATAPOINT : OPCCLIENTSETTINGS_MEMBER
    {
        /// <summary>
        /// Only the public properties are written by XmlSerializer. These private fields let each
        /// setter call Changed after the value is stored.
        /// </summary>
        private ushort iD;
        private ushort opcServer_Id;
        private string opcItem;
        private string unit;
        private ushort timeEvent_Id;
        private byte dS_Id;
        private byte gR_Id;

        [XmlAttribute]
        public ushort ID
        {
            get { return iD; }
            set { iD = value; Changed("ID"); }
        }

        [XmlAttribute]
        public ushort OpcServer_Id
        {
            get { return opcServer_Id; }
            set { opcServer_Id = value; Changed("OpcServer_Id"); }
        }

        [XmlAttribute]
        public string OpcItem
        {
            get { return opcItem; }
            set { opcItem = value; Changed("OpcItem"); }
        }

        [XmlAttribute]
        public string Unit
        {
            get { return unit; }
            set { unit = value; Changed("Unit"); }
        }

        [XmlAttribute]
        public ushort TimeEvent_Id
        {
            get { return timeEvent_Id; }
            set { timeEvent_Id = value; Changed("TimeEvent_Id"); }
        }

        [XmlAttribute]
        public byte DS_Id
        {
            get { return dS_Id; }
            set { dS_Id = value; Changed("DS_Id"); }
        }

        [XmlAttribute]
        public byte GR_Id
        {
            get { return gR_Id; }
            set { gR_Id = value; Changed("GR_Id"); }
        }

        /// <summary>
        /// Time (UTC) of the last value written; not stored.
        /// </summary>
        [XmlIgnore]
        public DateTime LastTimeRead { get; set; }

        /// <summary>
        /// Copies the seven stored attributes through the setters, so Changed fires once for each
        /// of them, and leaves LastTimeRead as it was. The ID is copied too, so a copy added to
        /// DataPoints keeps that ID rather than getting the next free one, which is only assigned
        /// to ID 0.
        /// </summary>
        public void CopyFrom(DATAPOINT DP)
        {
            ID = DP.ID;
            OpcServer_Id = DP.OpcServer_Id;
            OpcItem = DP.OpcItem;
            Unit = DP.Unit;
            TimeEvent_Id = DP.TimeEvent_Id;
            DS_Id = DP.DS_Id;
            GR_Id = DP.GR_Id;
        }

        /// <summary>
        /// Returns the first point with this ID in DataPoints order, or null when there is none.
        /// </summary>
        public static DATAPOINT Find(ushort ID)
        {
            if (OpcClientSettings == null) return null;
            return OpcClientSettings.DataPoints.FirstOrDefault(dp => dp.ID == ID);
        }

        /// <summary>
        /// When several servers read the same item on the same event, this returns the first of
        /// them in DataPoints order.
        /// </summary>
        public static DATAPOINT Find(string OpcItem, ushort TimeEvent_Id)
        {
            return FindAll(OpcItem, TimeEvent_Id).FirstOrDefault();
        }

        /// <summary>
        /// All data points of the item on the time event, on any server.
        /// </summary>
        public static List<DATAPOINT> FindAll(string OpcItem, ushort TimeEvent_Id)
        {
            if (OpcClientSettings == null) return new List<DATAPOINT>();
            return OpcClientSettings.DataPoints.Where(dp => dp.OpcItem == OpcItem && dp.TimeEvent_Id == TimeEvent_Id).ToList();
        }

        public override void Remove()
        {
            if (OpcClientSettings != null) OpcClientSettings.DataPoints.Remove(this);
        }
    }
}
