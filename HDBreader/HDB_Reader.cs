using DataPreparerToolsAndDef;
using FRAKONET_Tools;
using SWTOOLS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HDBreader
{
    /// <summary>
    /// Reads the readings of one device from the raw database (the archive), or else from its
    /// measured-value files.
    /// </summary>
    public delegate Exception ReadArchive(byte DsId, byte GrId, DateTime From, DateTime To, out List<HDB_Entry> Entries);

    /// <summary>
    /// The raw readings of the devices, per data point (SysId) in HDBData, sorted by time.
    /// LoadRawData takes a device's readings from the raw database where it holds any, else from
    /// the measured-value files of the communication (SWCOM):
    /// &lt;ConfigProgDataPath&gt;MWS\DS&lt;ds&gt;_GR&lt;gr&gt;\MWS_*.DAT, records of 19 bytes: point id (2),
    /// time (DateTime.ToBinary, 8), value (8), status (1).
    /// </summary>
    public class HDB_Reader
    {
        public SortedList<uint, List<HDB_Entry>> HDBData = new SortedList<uint, List<HDB_Entry>>();
        readonly ReadArchive Archive;

        public HDB_Reader(ReadArchive Archive)
        {
            this.Archive = Archive;
        }

        public Exception LoadRawData(byte DsId, byte GrId, DateTime From, DateTime To, out RawDataSource Source)
        {
            Source = RawDataSource.ROGPASarchive;
            HDBData.Clear();
            List<HDB_Entry> entries;
            Exception e = Archive(DsId, GrId, From, To, out entries);
            if (e != null) return e;
            if (entries.Count == 0)
            {
                Source = RawDataSource.Messwertspeicher;
                e = ReadMWS(DsId, GrId, From, To, entries);
                if (e != null) return e;
            }
            foreach (var g in entries.OrderBy(h => h.TimeStamp_sec1980).GroupBy(h => h.SysId))
                HDBData.Add(g.Key, g.ToList());
            return null;
        }

        static Exception ReadMWS(byte DsId, byte GrId, DateTime From, DateTime To, List<HDB_Entry> entries)
        {
            string dir = swtools.ibksl(FTools.GetConfigProgDataPath()) + string.Format("MWS\\DS{0}_GR{1}\\", DsId, GrId);
            if (!Directory.Exists(dir)) return null;
            try
            {
                foreach (string file in Directory.GetFiles(dir, "MWS_*.DAT"))
                    using (BinaryReader br = new BinaryReader(File.OpenRead(file)))
                        while (br.BaseStream.Length - br.BaseStream.Position >= 19)
                        {
                            ushort id = br.ReadUInt16();
                            DateTime t = DateTime.FromBinary(br.ReadInt64()).ToUniversalTime();
                            double value = br.ReadDouble();
                            byte status = br.ReadByte();
                            if (t >= From && t <= To)
                                entries.Add(new HDB_Entry(value, DataPreparerTools.GetSysID(DsId, GrId, id), t.TimeToTime1980(), status));
                        }
                return null;
            }
            catch (Exception ex)
            {
                return ex;
            }
        }
    }
}
