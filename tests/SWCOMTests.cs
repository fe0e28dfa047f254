using Microsoft.Win32;
using SWCOM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A system folder with a small plant: collector DS1 (EMIS 1500) with a P-NET and a Modbus
    /// coupler, virtual collector DS2, and an OPC system (OPC\BK\...) with one P-NET coupler.
    /// </summary>
    public class SwcomPlant : TestSystem
    {
        /// <summary>
        /// DP 7 refers to MP 9, which does not exist, so no loader keeps it. DP 5, 6 and 8 use the
        /// ONLINE, MITTEL and NEBEN points.
        /// </summary>
        public const string PnetTemplate = "MP;1;ONLINE;WORD;0.1;0;0;3;10;2\nMP;2;MITTEL;BOOL;-1;0;0;3;12;1\nMP;3;NEBEN;BARRAY;1;0;0;7;100;130\nDP;5;1;Leistung\nDP;6;2;Pumpe\nDP;7;9;ohne MP\nDP;8;3;Block\nINFO;EMP\n";
        /// <summary>
        /// The channel names DP5 and DP6 of GR1, which is why only those two get channel info.
        /// </summary>
        public const string DsXml = "<!DOCTYPE DS SYSTEM \"DS.DTD\">\n<DS Name=\"Halle\" Konfig_Version=\"3\">"
            + "<BUSKOPPLER><BK ID=\"BK1\" Typ=\"20\" Name=\"P-NET\"/><BK ID=\"BK2\" Typ=\"2500\" Name=\"Modbus\"/><BK ID=\"BK3\" Typ=\"5000\"/><BK ID=\"BK4\" Typ=\"2000\"/><BK ID=\"BK5\" Typ=\"4000\"/></BUSKOPPLER>"
            + "<GERAETE><GR ID=\"GR1\" Typ=\"300\" Buskoppler=\"BK1\" BusAdr=\"12\" Aktiv=\"1\"/><GR ID=\"GR2\" Typ=\"2600\" Buskoppler=\"BK2\" BusAdr=\"3\"/>"
            + "<GR ID=\"GR3\" Typ=\"2100\" Buskoppler=\"BK4\" BusAdr=\"5\"/><GR ID=\"GR4\" Typ=\"4000\" Buskoppler=\"BK5\"/></GERAETE>"
            + "<ZUSTANDSKANAELE><KA_ZU GERAET=\"GR1\" DP_ANZSCHALTG=\"DP5\" DP_PROZEIN=\"DP6\" DP_AKTUELL=\"DP5\" NAME=\"Pumpe\"/></ZUSTANDSKANAELE></DS>";

        public SwcomPlant()
        {
            // SYSTEM.XML and DS.XML name these DTDs in their DOCTYPE. The copies come from the
            // test's output folder.
            foreach (string dtd in new[] { "SYSTEM.DTD", "DS.DTD" })
                Write("KONFIGPRGDATA/DATENLOADER/" + dtd, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KONFIGPRGDATA", "DATENLOADER", dtd)));
            // DS3 of type 900 is dropped on load. DS2 of type 10000 becomes a virtual collector.
            Write("SYSTEM.XML", "<!DOCTYPE SYSTEM SYSTEM \"SYSTEM.DTD\">\n<SYSTEM><DATENSAMMLER><DS ID=\"DS1\" Typ=\"1500\"/><DS ID=\"DS2\" Typ=\"10000\"/><DS ID=\"DS3\" Typ=\"900\"/></DATENSAMMLER></SYSTEM>");
            Write("VERBINDUNGEN/DS1.CON", "TCP=127.0.0.1:5020\n");
            Write("DS/DS1/DS.XML", DsXml);
            Write("DS/DS1/LASTREADWRITE/DS.XML", DsXml);
            Write("TEMPLATES/300_de.TCF", PnetTemplate);
            Write("DS/DS1/LASTREADWRITE/GR2.DCF", "MP;1;ONLINE;INT16;0.5;0;0;3;100;1\nDP;1;1;Temperatur\n");
            Write("DS/DS1/LASTREADWRITE/GR3.DCF", "MP;1;ONLINE;DOUBLE;0.001;0;0;2;0;0\nDP;1;1;Energie\n");
            Write("DS/DS1/LASTREADWRITE/GR4.DCF", "MP;1;ONLINE;BIT2;1;0;0;7;A\nDP;1;1;Alarm\n");
            foreach (string d in new[] { "DS/DS2/", "DS/DS2/LASTREADWRITE/" })
                Write(d + "DS.XML", "<DS Name=\"Import\"><GERAETE><GR ID=\"GR1\" Typ=\"500\" ImportTyp=\"2\" Aktiv=\"1\"/></GERAETE></DS>");

            // GR3 of type 2000 is left out of the OPC system. GR1 is the coupler's own device.
            Write("OPC/BK/OPC.XML", "<OPC><BUSKOPPLER><BK ID=\"BK1\" Typ=\"20\" Name=\"Koppler\"/></BUSKOPPLER><GERAETE>"
                + "<GR ID=\"GR1\" Typ=\"20\" Buskoppler=\"BK1\" Name=\"Koppler\"/><GR ID=\"GR2\" Typ=\"300\" Buskoppler=\"BK1\" Name=\"Zaehler\" SerienNr=\"42\" BusAdr=\"12\"/>"
                + "<GR ID=\"GR3\" Typ=\"2000\" Buskoppler=\"BK1\"/></GERAETE></OPC>");
            Write("OPC/BK/BK1.CON", "TCP=127.0.0.1:5020");
            Write("OPC/BK/GR2.DCF", PnetTemplate);
            // Points OPCSYSTEMDIR at this plant's OPC folder, from which FRAKONET_OPC_SYSTEM
            // loads.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARNENO\SYSTEM"))
                key.SetValue("OPCSYSTEMDIR", Path.Combine(Dir, "OPC"));
        }

        /// <summary>
        /// Starts the coupler and device stand-in with this memory, points the connection files at
        /// it and loads the plant from LASTREADWRITE.
        /// </summary>
        public SWCOM_Local StartDevices(string Memory)
        {
            Write("DEVICES.TXT", Memory);
            // Port 0 lets the server take a free port. Both connection files get that port before
            // Load, since connection strings are read when the tree is loaded.
            int Port = new DeviceServer.Server(Path.Combine(Dir, "DEVICES.TXT"), 0).Port;
            Write("VERBINDUNGEN/DS1.CON", "TCP=127.0.0.1:" + Port);
            Write("OPC/BK/BK1.CON", "TCP=127.0.0.1:" + Port);
            return Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir);
        }

        public void Write(string RelPath, string Text)
        {
            string f = Path.Combine(Dir, RelPath);
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, Text);
        }

        public SWCOM_Local Load(DeviceTreeSource DTS, out Exception e)
        {
            SWCOM_Local SWC = new SWCOM_Local();
            e = SWC.ReadDeviceTree(DTS, new List<UInt16>(), true);
            return SWC;
        }

        public SWCOM_Local Load(DeviceTreeSource DTS)
        {
            Exception e;
            SWCOM_Local SWC = Load(DTS, out e);
            Assert.Null(e);
            return SWC;
        }

        public Gerät Device(DeviceTreeSource DTS, ushort DS, int BK, ushort GR)
        {
            // BK is an index into BKList, not a coupler ID. With BK3 left out, index 1 is BK2
            // (Modbus) and index 2 is BK4.
            return Load(DTS).DeviceTree.getDS(DS).BKList[BK].getGR(GR);
        }
    }

    public class SWCOMTests
    {
        [Fact]
        public void OpcSystem_LoadsCouplerDevicesAndDataPoints()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_OPC_SYSTEM).DeviceTree;
                Datensammler DS = DT.getDS(1);
                Assert.Equal("Verbindung", DS.Name);
                Buskoppler BK = DS.BKList.Single();
                Assert.Equal("TCP=127.0.0.1:5020", BK.VerbindungsStr);
                // The coupler's own device has bus address 0; M-Bus devices are not part of an OPC system.
                Assert.Equal(new ushort[] { 1, 2 }, BK.GRList.Select(g => g.ID));
                Assert.Equal(0, ((Gerät_PNET)BK.getGR(1)).BusAdr);
                Gerät_PNET GR = (Gerät_PNET)BK.getGR(2);
                Assert.Equal(12, GR.BusAdr);
                Assert.Equal(42u, GR.SerienNr);
                // The OPC system reads every data point that has a measuring point.
                Assert.Equal(new ushort[] { 5, 6, 8 }, GR.DP.DPList.Keys);
                DP_PNET DP = (DP_PNET)GR.DP[5];
                Assert.Equal(new object[] { (ushort)3, (ushort)10, (ushort)2, DataType.WORD, 0.1, "Leistung" }, new object[] { DP.SWNr, DP.Offset, DP.Länge, DP.Type, DP.Mul, DP.Name });
            }
        }

        [Fact]
        public void SystemFiles_LoadRealAndVirtualCollectors()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir).DeviceTree;
                // DS3 is no EMIS 1500 collector; coupler BK3 has a type that is not supported.
                Assert.Equal(new ushort[] { 1, 2 }, DT.DSList.Select(d => d.ID));
                Datensammler DS1 = DT.getDS(1);
                Assert.Equal(new object[] { "Halle", (ushort)3, (ushort)1500 }, new object[] { DS1.Name, DS1.Konfig_Version, DS1.TypNr });
                Assert.Equal(new ushort[] { 1, 2, 4, 5 }, DS1.BKList.Select(b => b.ID.BK));
                // The Modbus coupler's connection string carries its coupler ID.
                Assert.Equal("TCP=127.0.0.1:5020; BkId=2", DS1.BKList[1].VerbindungsStr);
                Gerät_PNET GR1 = (Gerät_PNET)DS1.BKList[0].getGR(1);
                Assert.True(GR1.Aktiv);
                // From the DS folder only ONLINE and NEBEN data points are read.
                Assert.Equal(new ushort[] { 5, 8 }, GR1.DP.DPList.Keys);
                DP_MODBUS MB = (DP_MODBUS)DS1.BKList[1].getGR(2).DP[1];
                Assert.Equal(new object[] { (byte)3, (ushort)100, DataType.INT16 }, new object[] { MB.FuncCode, MB.Adr, MB.Type });
                // Loading puts SYSTEM.DTD next to SYSTEM.XML; the plant only wrote it under
                // KONFIGPRGDATA/DATENLOADER.
                Assert.True(File.Exists(Path.Combine(P.Dir, "SYSTEM.DTD")));

                Buskoppler VBK = DT.getDS(2).BKList.Single();
                Assert.Equal(BuskopplerTyp.VIRTUAL, VBK.Typ);
                Gerät_Virtual VGR = (Gerät_Virtual)VBK.getGR(1);
                Assert.Equal(2, VGR.ImportTyp);
                Assert.Empty(VGR.DP.DPList);
            }
        }

        [Fact]
        public void LastReadWrite_ReadsAllDataPointsAndChannelInfo()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                // Channels without their device or a data point of theirs are skipped.
                P.Write("DS/DS1/LASTREADWRITE/DS.XML", SwcomPlant.DsXml.Replace("<KA_ZU ", "<KA_ZU NAME=\"A\"/><KA_ZU GERAET=\"GR1\" NAME=\"B\"/><KA_ZU "));
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir).DeviceTree;
                Gerät GR1 = DT.getDS(1).BKList[0].getGR(1);
                Assert.Equal(new ushort[] { 5, 6, 8 }, GR1.DP.DPList.Keys);
                // Only data points named by a channel get channel info.
                Assert.Equal(new ushort[] { 5, 6 }, GR1.GRspez_DPInfoList.Keys);
                GRspez_DPInfo Info = GR1.GRspez_DPInfoList[5];
                Assert.Equal(new object[] { 2, "Pumpe", "nicht definiert" }, new object[] { Info.Aktiv, Info.Kanalname, Info.Bereich });
            }
        }

        /// <summary>
        /// The DP;6 line is the template's fifth, hence Zeile 5. With Part null the file is
        /// deleted; the OPC case empties BK1.CON instead.
        /// </summary>
        [Theory]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "VERBINDUNGEN/DS1.CON", null, null, "Verbindungsdatei des Datensammlers")]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "DS/DS1/DS.XML", "Buskoppler=\"BK2\"", "Buskoppler=\"BK9\"", "Buskoppler BK9 des Gerätes GR2")]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "TEMPLATES/300_de.TCF", "DP;6", "DP;x", "Zeile 5: DP;x;2")]
        [InlineData(DeviceTreeSource.FRAKONET_OPC_SYSTEM, "OPC/BK/BK1.CON", "TCP=127.0.0.1:5020", "", "BK1.CON fehlt")]
        public void Loaders_ReportBrokenFiles(DeviceTreeSource DTS, string File_, string Part, string Replacement, string Message)
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                string f = Path.Combine(P.Dir, File_);
                if (Part == null) File.Delete(f);
                else File.WriteAllText(f, File.ReadAllText(f).Replace(Part, Replacement));
                Exception e;
                SWCOM_Local SWC = P.Load(DTS, out e);
                Assert.Contains(Message, e.Message);
                // A broken collector is left out; the others are loaded.
                if (DTS != DeviceTreeSource.FRAKONET_OPC_SYSTEM)
                    Assert.Equal(new ushort[] { 2 }, SWC.DeviceTree.DSList.Select(d => d.ID));
            }
        }

        [Fact]
        public void Buskoppler_FindCloneTypeNameAndOrder()
        {
            Datensammler DS = new Datensammler(new DEVICETREE(), 1, "");
            Buskoppler A = new Buskoppler(DS, new BKID(1, 1), BuskopplerTyp.EPX_TCP, "X", "Nord", "");
            Buskoppler B = new Buskoppler(DS, new BKID(1, 2), BuskopplerTyp.MODBUS, "Y", "Ost", "");
            A.GRList.Add(new Gerät_PNET(A, 4, 300, 0, 0, 17, "Z", ""));
            Assert.Same(B, Buskoppler.Find(new BKID(1, 2), new[] { A, B }));
            Assert.Null(Buskoppler.Find(new BKID(2, 2), new[] { A, B }));
            Assert.True(A.BusAddrInUse(17));
            Assert.False(A.BusAddrInUse(18));
            Assert.Null(A.getGR(5));
            Assert.True(Buskoppler.isPNETBusKoppler(A.Typ));
            Assert.False(Buskoppler.isPNETBusKoppler(B.Typ));
            Assert.Equal("Modbus RTU", Buskoppler.GetTypStr(BuskopplerTyp.MODBUS));
            Assert.Equal("Unbekannt", Buskoppler.GetTypStr((BuskopplerTyp)7));

            // A clone has its own ID but shares the device list.
            Buskoppler C = (Buskoppler)A.Clone();
            Assert.NotSame(A.ID, C.ID);
            // The IDs compare as equal but are different objects.
            Assert.Equal(0, A.ID.CompareTo(C.ID));
            Assert.Same(A.GRList, C.GRList);
            Assert.Equal(new object[] { "Nord", BuskopplerTyp.EPX_TCP, "X" }, new object[] { C.Name, C.Typ, C.VerbindungsStr });

            List<Buskoppler> L = new List<Buskoppler> { A, B };
            L.Sort();
            Assert.Equal(new[] { "Nord", "Ost" }, L.Select(b => b.Name));
        }
    }

    public class SWCOMJobTests
    {
        /// <summary>
        /// Collector 1, coupler 1, device 2, data point 1, used with the device from PnetDevice.
        /// </summary>
        static readonly SysID ID1 = new SysID(1, 1, 2, 1);

        /// <summary>
        /// A P-NET device of the OPC system whose data point 1 has this type, scale and length.
        /// </summary>
        static Gerät PnetDevice(SwcomPlant P, string Type, string Mul, int Länge)
        {
            // Data point 1 sits at offset 0 of SWNr 3 with the given type, Mul and length.
            P.Write("OPC/BK/GR2.DCF", string.Format("MP;1;ONLINE;{0};{1};0;0;3;0;{2}\nMP;3;ONLINE;BARRAY;1;0;0;7;100;130\nDP;1;1;x\nDP;8;3;Block\n", Type, Mul, Länge));
            return P.Device(DeviceTreeSource.FRAKONET_OPC_SYSTEM, 1, 0, 2);
        }

        /// <summary>
        /// Hex is the raw value in little-endian order, the number divided by Mul. 123.4 / 0.1 =
        /// 1234 = 0x04D2 gives D204, -0.95 / 0.001 = -950 = 0xFC4A gives 4AFC, and 70000 = 0x011170
        /// gives 70110100. BOOL with Mul -1 writes 0 as FF.
        /// </summary>
        [Theory]
        [InlineData("BYTE", "1", 1, 200.0, "C8")]
        [InlineData("WORD", "0.1", 2, 123.4, "D204")]
        [InlineData("LWORD", "1", 4, 70000.0, "70110100")]
        [InlineData("INT8", "1", 1, -2.0, "FE")]
        [InlineData("INT16", "1", 2, -2.0, "FEFF")]
        [InlineData("INT32", "1", 4, -2.0, "FEFFFFFF")]
        [InlineData("INT40", "1", 5, -2.0, "FEFFFFFFFF")]
        [InlineData("INT48", "1", 6, -2.0, "FEFFFFFFFFFF")]
        [InlineData("INT64", "1", 8, -2.0, "FEFFFFFFFFFFFFFF")]
        [InlineData("BY64", "1", 8, 258.0, "0201000000000000")]
        [InlineData("EML48", "1", 6, 258.0, "020100000000")]
        [InlineData("SINGLE", "1", 4, 1.5, "0000C03F")]
        [InlineData("DOUBLE", "1", 8, 1.5, "000000000000F83F")]
        [InlineData("COSINT", "0.001", 2, -0.95, "4AFC")]
        [InlineData("BOOL", "-1", 1, 0.0, "FF")]
        public void Pnet_DoubleValue_CodedAndDecodedPerDataType(string Type, string Mul, int Länge, double Value, string Hex)
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Gerät GR = PnetDevice(P, Type, Mul, Länge);
                SysAuftrag_Double W = new SysAuftrag_Double(AuftragsTyp.WriteOnce, ID1) { Value = Value };
                FRAKOCOM.Auftrag A = Controller_GR.CreateAuftrag(W, GR);
                Assert.Equal(FRAKOCOM.eRW.WriteOnce, A.RW);
                Assert.Equal(Hex, BitConverter.ToString(A.Daten).Replace("-", ""));

                SysAuftrag_Double R = new SysAuftrag_Double(AuftragsTyp.ReadOnce, ID1);
                Controller_GR.CreateAuftrag(R, GR).Daten = A.Daten;
                Controller_GR.GetValueFromAuftrag(R);
                // Six digits leave room for scaling, such as 1234 * 0.1.
                Assert.Equal(Value, R.Value, 6);
            }
        }

        [Fact]
        public void Pnet_BoolStringAndBits_FollowTheirDataTypes()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Gerät GR = PnetDevice(P, "BIT3", "-1", 1);
                SysAuftrag_Bool B = new SysAuftrag_Bool(AuftragsTyp.ReadOnce, ID1);
                // 0x08 sets bit 3.
                Controller_GR.CreateAuftrag(B, GR).Daten = new byte[] { 0x08 };
                Controller_GR.GetValueFromAuftrag(B);
                Assert.True(B.Value);
                // A bit is read as a number too, inverted by a negative Mul; it cannot be written.
                SysAuftrag_Double D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, ID1);
                Controller_GR.CreateAuftrag(D, GR).Daten = new byte[] { 0x08 };
                Controller_GR.GetValueFromAuftrag(D);
                Assert.Equal(0.0, D.Value);
                SysAuftrag_Bool BW = new SysAuftrag_Bool(AuftragsTyp.WriteOnce, ID1) { Value = true };
                Controller_GR.CreateAuftrag(BW, GR);
                Assert.Equal(AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden, Controller_GR.SetValueFromAuftrag(BW));

                GR = PnetDevice(P, "STRING", "1", 8);
                SysAuftrag_String S = new SysAuftrag_String(AuftragsTyp.WriteOnce, ID1) { Value = "Pumpe" };
                FRAKOCOM.Auftrag A = Controller_GR.CreateAuftrag(S, GR);
                // The 8-byte STRING is padded with zero bytes; reading it back drops them.
                Assert.Equal("Pumpe\0\0\0", System.Text.Encoding.ASCII.GetString(A.Daten));
                SysAuftrag_String SR = new SysAuftrag_String(AuftragsTyp.ReadOnce, ID1);
                Controller_GR.CreateAuftrag(SR, GR).Daten = A.Daten;
                Controller_GR.GetValueFromAuftrag(SR);
                Assert.Equal("Pumpe", SR.Value);
                // A string data point gives no number, and a short reply is a wrong data length.
                SysAuftrag_Double D2 = new SysAuftrag_Double(AuftragsTyp.ReadOnce, ID1);
                Controller_GR.CreateAuftrag(D2, GR);
                Assert.Equal(AuftragsStatus.ErrDatentypPasstNichtZumAuftrag, Controller_GR.GetValueFromAuftrag(D2));
                Controller_GR.CreateAuftrag(SR, GR).Daten = null;
                Assert.Equal(AuftragsStatus.ErrFalscheDatenlaenge, Controller_GR.GetValueFromAuftrag(SR));
                Assert.Equal(AuftragsStatus.ErrFalscheDatenlaenge, SR.Status);
            }
        }

        [Fact]
        public void OtherBuses_RefuseWhatTheyCannotDo_AndMBusTakesItsRecord()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                DeviceTreeSource L = DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir;
                SysAuftrag_Data SD = new SysAuftrag_Data(AuftragsTyp.ReadOnce, ID1);
                // Block data on a Modbus device gives no request and marks the status.
                Assert.Null(Controller_GR.CreateAuftrag(SD, P.Device(L, 1, 1, 2)));
                Assert.Equal(AuftragsStatus.ErrAuftragNotSupported, SD.Status);

                // M-Bus reply: 16 bytes head, then 32-byte records; the data point takes record Pos 2.
                Gerät MBus = P.Device(L, 1, 2, 3);
                // Byte 12 holds the number of records, here two. A record has its Pos at +0, its
                // kind at +2 and its value at +4. Record 1 (Pos 1, kind 1, value 77) is not the
                // data point's.
                byte[] Reply = new byte[16 + 2 * 32];
                Reply[12] = 2;
                BitConverter.GetBytes((ushort)1).CopyTo(Reply, 16);
                Reply[18] = 1;
                BitConverter.GetBytes(77).CopyTo(Reply, 20);
                BitConverter.GetBytes((ushort)2).CopyTo(Reply, 48);
                BitConverter.GetBytes(12345.0).CopyTo(Reply, 52);
                SysAuftrag_Double D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, ID1);
                FRAKOCOM.Auftrag_MBUS M = (FRAKOCOM.Auftrag_MBUS)Controller_GR.CreateAuftrag(D, MBus);
                // Coupler 4 and bus address 5 are BK4 and GR3 of DsXml.
                Assert.Equal(new object[] { (byte)4, (byte)5, (byte)0x82 }, new object[] { M.BK, M.BusAdr, M.Befehl });
                Assert.Equal(TimeSpan.FromSeconds(20), M.Timeout);
                M.Daten = Reply;
                Assert.Equal(AuftragsStatus.OK, Controller_GR.GetValueFromAuftrag(D));
                // The value 12345 times Mul 0.001 of the GR3 data point.
                Assert.Equal(12.345, D.Value, 9);
                // Kind 2 records are not supported.
                Reply[50] = 2;
                Assert.Equal(AuftragsStatus.ErrTypNrWirdNichtUnterstützt, Controller_GR.GetValueFromAuftrag(D));
                SysAuftrag_Bool MB2 = new SysAuftrag_Bool(AuftragsTyp.ReadOnce, ID1);
                Controller_GR.CreateAuftrag(MB2, MBus);
                Assert.Equal(AuftragsStatus.ErrReadBoolWirdBeiDiesemBusNichtUnterstützt, Controller_GR.GetValueFromAuftrag(MB2));
            }
        }
    }

    public class SWCOMHistoryTests
    {
        static Gerät Device(SwcomPlant P)
        {
            return P.Device(DeviceTreeSource.FRAKONET_OPC_SYSTEM, 1, 0, 2);
        }

        /// <summary>
        /// ID, time and value are each reversed from BitConverter's order, then the status byte
        /// follows. That is 2 + 4 + 8 + 1 = 15 bytes, big-endian on a little-endian host.
        /// </summary>
        static byte[] Record15(ushort ID, uint T1980, double Value, byte Status)
        {
            return BitConverter.GetBytes(ID).Reverse().Concat(BitConverter.GetBytes(T1980).Reverse()).Concat(BitConverter.GetBytes(Value).Reverse()).Concat(new[] { Status }).ToArray();
        }

        [Fact]
        public void Store_SavedAndReadBack_WithRanges()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Gerät GR = Device(P);
                DateTime T = new DateTime(2020, 5, 1, 12, 0, 0);
                Messwertspeicher M = new Messwertspeicher(GR, 1);
                M.Add(new MWSEntry(10, T.AddHours(1), 2.5, 0));
                M.Add(new MWSEntry(20, T, 7.0, 1));
                M.Add(new MWSEntry(10, T, 1.5, 0));
                // A second entry with the same ID and time is refused.
                Assert.NotNull(M.Add(new MWSEntry(10, T, 9.9, 0)));
                Assert.Null(M.SaveAll(false));
                // Three entries of 19 bytes each; the refused duplicate adds nothing.
                Assert.Equal(3 * 19, new FileInfo(Path.Combine(P.Dir, "KONFIGPRGDATA", "MWS", "DS1_GR2", "MWS_1.DAT")).Length);

                Messwertspeicher R = new Messwertspeicher(GR, 1);
                Assert.Equal(3, R.Count);
                // The first entry is (10, T), though it was added last.
                Assert.Equal(new object[] { (ushort)10, T, 1.5 }, new object[] { R.First.Key.ID, R.First.Key.TimeStamp, R.First.Value });
                Assert.Equal(2.5, R.GetLast(10).Value);
                Assert.Equal(1, R.GetValue(20, T).Status);
                Assert.Equal(new[] { 1.5, 2.5 }, R.GetRange(10, DateTime.MinValue, DateTime.MaxValue).Values.Select(e => e.Value));
                // The group's own ID selects all IDs.
                Assert.Equal(2, R.GetRange(1, T, T).Count);
                Assert.Equal(new[] { 1.5, 7.0 }, R.GetRange(new List<ushort> { 10, 20 }, T, T).Values.Select(e => e.Value));
            }
        }

        [Fact]
        public void Sweep_KeepsMaxEntriesAndMaxAge()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Messwertspeicher M = new Messwertspeicher(Device(P), 1);
                M.Add(new MWSEntry(10, DateTime.Now.AddDays(-10), 1, 0));
                M.Add(new MWSEntry(10, DateTime.Now.AddDays(-3), 2, 0));
                M.Add(new MWSEntry(10, DateTime.Now.AddDays(-2), 3, 0));
                M.Add(new MWSEntry(10, DateTime.Now.AddDays(-1), 4, 0));
                M.MaxAge = TimeSpan.FromDays(5);
                M.MaxEntries = 2;
                // The 10-day-old entry is past the MaxAge of 5 days. Of the three left, MaxEntries
                // 2 keeps the newest two, values 3 and 4.
                M.SaveAll(true);
                Assert.Equal(new[] { 3.0, 4.0 }, new Messwertspeicher(M.GR, 1).GetRange(10, DateTime.MinValue, DateTime.MaxValue).Values.Select(e => e.Value));
            }
        }

        [Fact]
        public void DeviceByteArray_AddsBigEndianRecords_UntilABadOne()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Messwertspeicher M = new Messwertspeicher(Device(P), 1);
                uint T = SWTOOLS.swtools.TimeToTime1980(new DateTime(2020, 1, 1));
                Assert.Null(M.AddDataFromByteArrayToMWS(Record15(10, T, 1.25, 3).Concat(Record15(11, T, 2, 0)).ToArray()));
                Assert.Equal(1.25, M.GetValue(10, new DateTime(2020, 1, 1)).Value);
                Assert.Equal(2, M.Count);

                // Records before the bad one are kept. ID 12 is added, so the count goes from 2 to
                // 3, while ID 0 is refused.
                Assert.IsType<FN_InvalidIDException>(M.AddDataFromByteArrayToMWS(Record15(12, T, 1, 0).Concat(Record15(0, T, 1, 0)).ToArray()));
                Assert.Equal(3, M.Count);
                // Times in 2008 and two days ahead are refused, and nothing is added.
                Assert.IsType<FN_InvalidTimeStampException>(M.AddDataFromByteArrayToMWS(Record15(13, SWTOOLS.swtools.TimeToTime1980(new DateTime(2008, 12, 31)), 1, 0)));
                Assert.IsType<FN_InvalidTimeStampException>(M.AddDataFromByteArrayToMWS(Record15(13, SWTOOLS.swtools.TimeToTime1980(DateTime.Now.AddDays(2)), 1, 0)));
                Assert.Equal(3, M.Count);
            }
        }

        [Fact]
        public void Recordings_ImportNewEntriesIntoTheStoresOfTheirRecording()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Gerät GR = Device(P);
                DateTime T = new DateTime(2021, 3, 1);
                Messwertspeicher Old = new Messwertspeicher(GR, 1);
                Old.Add(new MWSEntry(10, T.AddMinutes(1), 100, 0));
                Old.SaveAll(false);
                GR.MWSList.Clear();

                string Dir = Path.Combine(P.Dir, "RECORD");
                Directory.CreateDirectory(Dir);
                Directory.CreateDirectory(Path.Combine(P.Dir, "EXPORT"));
                // A stale file in the export folder, which ReadRecordings deletes.
                File.WriteAllBytes(Path.Combine(P.Dir, "EXPORT", "OLD.DAT"), new byte[1]);
                int n = 0;
                // Each file holds three 20-byte records: ushort 1, the recording ID, the time, the
                // value, then four bytes. Minutes run from 0 to 5 across both files, and each
                // value is its minute plus 1.
                foreach (int File_ in new[] { 1, 2 })
                {
                    MemoryStream MS = new MemoryStream();
                    BinaryWriter BW = new BinaryWriter(MS);
                    foreach (ushort DRID in new ushort[] { 10, 20, 30 })
                    {
                        BW.Write((ushort)1); BW.Write(DRID); BW.Write(SWTOOLS.swtools.TimeToTime1980(T.AddMinutes(n++)));
                        BW.Write((double)n); BW.Write((byte)0); BW.Write((byte)MinMaxAvg.Avg); BW.Write((byte)0); BW.Write((byte)0);
                    }
                    // The two file names differ by 60 in their number.
                    File.WriteAllBytes(Path.Combine(Dir, "record" + (1614556800 + File_ * 60) + "-1.dat"), MS.ToArray());
                }
                // A file of another kind in the folder is no recording.
                File.WriteAllText(Path.Combine(Dir, "trace.txt"), "x");
                GR_MWS_Info.MWS_Info Info = new GR_MWS_Info.MWS_Info();
                Info.GR_MWSSettings.Add(new GR_MWS_Info.GR_MWS { ID = 1, DataRecordings = { 10 } });
                Info.GR_MWSSettings.Add(new GR_MWS_Info.GR_MWS { ID = 2, DataRecordings = { 20 } });
                foreach (ushort DRID in new ushort[] { 10, 20, 30 })
                    Info.GR_DataRecordingSettings.Add(new GR_MWS_Info.GR_DATARECORDING { ID = DRID });

                EMPQ2300_Recording R = new EMPQ2300_Recording(Dir, Path.Combine(P.Dir, "EXPORT"), Info, GR);
                Assert.Null(R.ReadRecordings());
                Assert.False(File.Exists(Path.Combine(P.Dir, "EXPORT", "OLD.DAT")));
                // Store 1 had recording 10 up to minute 1: only the entry of minute 3 is new.
                Assert.Equal(new[] { 100.0, 4.0 }, new Messwertspeicher(GR, 1).GetRange(10, DateTime.MinValue, DateTime.MaxValue).Values.Select(e => e.Value));
                // Recording 20 is in minutes 1 and 4, with values 2 and 5. Recording 30 belongs to
                // no store.
                Assert.Equal(new[] { 2.0, 5.0 }, new Messwertspeicher(GR, 2).GetRange(20, DateTime.MinValue, DateTime.MaxValue).Values.Select(e => e.Value));

                // With 1, only the recording file with the larger number remains.
                Assert.Null(R.Sweep_Recordingfiles(1));
                Assert.Equal(new[] { "record1614556920-1.dat", "trace.txt" }, Directory.GetFiles(Dir).Select(Path.GetFileName).OrderBy(f => f));
            }
        }
    }

    public class SWCOMConnectionTests
    {
        static string MBusReply()
        {
            byte[] Reply = new byte[16 + 32];
            Reply[12] = 1;
            BitConverter.GetBytes((ushort)2).CopyTo(Reply, 16);
            BitConverter.GetBytes(12345.0).CopyTo(Reply, 20);
            return BitConverter.ToString(Reply).Replace("-", "");
        }

        /// <summary>
        /// Data point 5 is a WORD at offset 10 of SWNr 3 with Mul 0.1. The bytes D2 04 give 1234,
        /// which reads as 123.4. Byte 12, read by data point 6, is 00.
        /// </summary>
        static readonly string Memory = "PNET 1 12 3 = 00000000000000000000D20400\n"
            + "PNET 1 12 7 = " + string.Concat(Enumerable.Range(0, 240).Select(i => i.ToString("X2"))) + "\n"
            + "MODBUS 2 3 3 = " + new string('0', 400) + "F6FF\nMBUS 4 5 = " + MBusReply() + "\nEIB 5 7 = 04\n";

        static AuftragsStatus Run(SWCOM_Local SWC, SysAuftrag SA)
        {
            float Progress;
            bool Done;
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                SWC.DoAuftrag(SA, out Progress, out Done);
                System.Threading.Thread.Sleep(20);
            } while (!Done && sw.ElapsedMilliseconds < 15000);
            Assert.True(Done);
            Assert.Equal(100, Progress);
            return SA.Status;
        }

        [Fact]
        public void DataPoints_ReadAndWrittenOnEachBus()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Memory);
                // Two requests while the connection is still opening.
                SysAuftrag_Double D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 5));
                SysAuftrag_Bool B = new SysAuftrag_Bool(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 6));
                float Progress;
                bool Done;
                SWC.DoAuftrag(D, out Progress, out Done);
                SWC.DoAuftrag(B, out Progress, out Done);
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, D));
                Assert.Equal(123.4, D.Value, 9);
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, B));
                Assert.False(B.Value);

                SysAuftrag_Double W = new SysAuftrag_Double(AuftragsTyp.WriteOnce, new SysID(1, 1, 1, 5)) { Value = 50 };
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, W));
                // 50 over Mul 0.1 is 500, that is 0x01F4, stored as F4 01 at offset 10.
                Assert.Contains("PNET 1 12 3 = 00000000000000000000F40100", File.ReadAllLines(Path.Combine(P.Dir, "DEVICES.TXT")));
                D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 5));
                Run(SWC, D);
                Assert.Equal(50, D.Value, 9);

                D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 2, 2, 1));
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, D));
                Assert.Equal(-5, D.Value);
                D = new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 4, 3, 1));
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, D));
                Assert.Equal(12.345, D.Value, 9);
                B = new SysAuftrag_Bool(AuftragsTyp.ReadOnce, new SysID(1, 5, 4, 1));
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, B));
                Assert.True(B.Value);
            }
        }

        [Fact]
        public void PnetData_ReadAndWrittenInBlocks()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Memory);
                SysAuftrag_Data D = new SysAuftrag_Data(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 8));
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, D));
                Assert.Equal(Enumerable.Range(100, 130).Select(i => (byte)i), D.Data);

                SysAuftrag_Data W = new SysAuftrag_Data(AuftragsTyp.WriteOnce, new SysID(1, 1, 1, 8)) { Data = Enumerable.Repeat((byte)0xAA, 130).ToArray() };
                Assert.Equal(AuftragsStatus.Fertig, Run(SWC, W));
                string Line = File.ReadAllLines(Path.Combine(P.Dir, "DEVICES.TXT")).Single(l => l.StartsWith("PNET 1 12 7"));
                // "PNET 1 12 7 = " is 14 characters, so the slice starts at byte 99. It holds the
                // untouched 0x63, then the 130 written 0xAA bytes at 100 to 229, then the
                // untouched 0xE6 at 230.
                Assert.Equal("63" + new string('A', 260) + "E6", Line.Substring(14 + 99 * 2, 264));
            }
        }

        [Fact]
        public void Errors_UnknownPointMissingDeviceAndUnreachableCoupler()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Memory);
                Assert.Equal(AuftragsStatus.ErrSysIDKannNichtAufgelöstWerden, Run(SWC, new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 9, 5))));
                Assert.Equal(AuftragsStatus.ErrDatenpunktNichtGefunden, Run(SWC, new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 99))));
                Assert.Equal(AuftragsStatus.ErrWriteWirdBeiDiesemBusNichtUnterstützt, Run(SWC, new SysAuftrag_Double(AuftragsTyp.WriteOnce, new SysID(1, 2, 2, 1))));
                // A device that does not answer.
                P.Write("DEVICES.TXT", "");
                Assert.Equal(AuftragsStatus.ErrReadWriteTimeout, Run(SWC, new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 5))));

                // The port was free a moment ago and has no listener now, so the connect fails.
                System.Net.Sockets.TcpListener L = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                L.Start();
                int Closed = ((System.Net.IPEndPoint)L.LocalEndpoint).Port;
                L.Stop();
                P.Write("VERBINDUNGEN/DS1.CON", "TCP=127.0.0.1:" + Closed);
                // The tree is loaded again so the changed connection file is used.
                SWC = P.Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir);
                Assert.Equal(AuftragsStatus.ErrConnectTimeout, Run(SWC, new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 5))));
            }
        }

        [Fact]
        public void IdleConnection_IsClosed()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Memory);
                Run(SWC, new SysAuftrag_Double(AuftragsTyp.ReadOnce, new SysID(1, 1, 1, 5)));
                FRAKOCOM.Verbindung V = (FRAKOCOM.Verbindung)SWC.DeviceTree.getDS(1).BKList[0].Verbindung;
                Assert.True(V.IsConnected);
                // The connection closes by itself within 25 seconds of the last job.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !V.IsConnected, 25000));
            }
        }
    }

    public class SWCOMDeviceJobTests
    {
        static string Ident(int BusAdr, string Name)
        {
            // Two hex digits of bus address, then 0013, then the name as ASCII hex.
            return BusAdr.ToString("X2") + "0013" + BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(Name)).Replace("-", "");
        }

        /// <summary>
        /// A scan for type 300 should find the EMP devices at 12 and 40, not the QMG at 30. EMIS
        /// 336 holds 05 00, the alarm counter 5 that the alarm test expects.
        /// </summary>
        static readonly string Devices = "PNET 1 12 4 = " + Ident(12, "EMP V 100 SN 000042") + "\nPNET 1 30 4 = " + Ident(30, "QMG V 100 SN 000001")
            + "\nPNET 1 40 4 = " + Ident(40, "EMP V 100 SN 000043") + "\nEMIS 336 = 0500\n";

        [Fact]
        public void BusScan_FindsTheDevicesOfTheTypes()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Devices);
                Assert.Equal("EMP", SWC.GetEntryFromTypNr(300).IdentName);
                SWC.StartBusScan(SWC.DeviceTree.getDS(1).BKList[0], 300, 300, 100);
                List<GeräteInfo> Found = new List<GeräteInfo>();
                float Progress = 0;
                AuftragsStatus S;
                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                do
                {
                    System.Threading.Thread.Sleep(50);
                    List<GeräteInfo> New;
                    S = SWC.GetBusScanProgress(out New, false, out Progress);
                    Found.AddRange(New);
                } while (Progress < 100 && S >= 0 && sw.ElapsedMilliseconds < 20000);
                Assert.Equal(AuftragsStatus.OK, S);
                Assert.Equal(new uint[] { 42, 43 }, Found.Select(g => g.SerNr));
                Assert.Equal(new object[] { "EMP", (ushort)300, (ushort)100 }, new object[] { Found[0].Gerätename, Found[0].Gerätetyp, Found[0].Version });
            }
        }

        static AuftragsStatus Program(SWCOM_Local SWC, uint SerNr, byte BusAdr)
        {
            SWC.StartBusAdrProg(SWC.DeviceTree.getDS(1).BKList[0], 300, SerNr, BusAdr);
            float Progress;
            AuftragsStatus S = AuftragsStatus.Unbekannt;
            System.Threading.Thread.Sleep(100);
            // A negative status ends the wait as well as Fertig.
            System.Threading.SpinWait.SpinUntil(() => (S = SWC.GetBusAdrProgProgress(out Progress)) == AuftragsStatus.Fertig || S < 0, 20000);
            return S;
        }

        [Fact]
        public void BusAdrProg_MovesTheDeviceAndChecksIt()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                SWCOM_Local SWC = P.StartDevices(Devices);
                // Moves serial number 43 from address 40 to 20.
                Assert.Equal(AuftragsStatus.Fertig, Program(SWC, 43, 20));
                string[] Memory = File.ReadAllLines(Path.Combine(P.Dir, "DEVICES.TXT"));
                Assert.Contains("PNET 1 20 4 = " + Ident(20, "EMP V 100 SN 000043"), Memory);
                // No device has this serial number: the address is not taken.
                Assert.Equal(AuftragsStatus.ErrBusAdrWurdeNichtKorrektProgrammiert, Program(SWC, 99, 21));
            }
        }

        [Fact]
        public void AlarmLog_FetchedOverFtpAndParsed()
        {
            using (SwcomPlant P = new SwcomPlant())
            using (VsFtpd Ftp = new VsFtpd(P))
            {
                SWCOM_Local SWC = P.StartDevices(Devices);
                uint T = SWTOOLS.swtools.TimeToTime1980(DateTime.UtcNow.AddHours(-1));
                // The text has an Ü, so the file is written in code page 1252 with CRLF line ends.
                // The second line has a seventh column, alarm ID 99.
                File.WriteAllText(Path.Combine(P.Dir, "ALARMS.TXT"), T + ";7;1A2B3C4D;Überspannung L1;ON;2\r\n" + (T + 60) + ";8;1A2B3C4D;Überspannung L1;OFF;2;99\r\n", System.Text.Encoding.GetEncoding(1252));
                EMIS_AlarmProtokoll AP = new EMIS_AlarmProtokoll(new EMIS_Alarms(SWC), 1, DateTime.UtcNow.AddDays(-1), 0);
                Assert.Equal(AuftragsStatus.Erledigt, Read(AP));
                Assert.Equal(2, AP.AlarmStrings.Count);
                Assert.Contains("Überspannung", AP.AlarmStrings[0]);
                // Refid and TBeginUTC follow the last line read.
                Assert.Equal(8, AP.Refid);
                Assert.Equal(SWTOOLS.swtools.Time1980ToTime(T + 60), AP.TBeginUTC);
                Assert.Equal(5, SWC.DeviceTree.getDS(1).Alarmcounter);
                Assert.Equal(5, AP.Alarmcounter);
                Assert.Empty(Directory.GetFiles(Path.Combine(P.Dir, "FTP", "home", "garneno", "up")));

                // The same counter again: nothing new to read.
                Assert.Equal(AuftragsStatus.Erledigt, Read(AP));
                Assert.Empty(AP.AlarmStrings);

                // Counter 6 is new, so the log is read again. AUS is no valid state, and parsing
                // fails.
                P.Write("DEVICES.TXT", "EMIS 336 = 0600\n");
                File.WriteAllText(Path.Combine(P.Dir, "ALARMS.TXT"), T + ";9;1A2B3C4D;Text;AUS;2\r\n");
                Assert.Equal(AuftragsStatus.ErrFTPFehlerBeimParsenDerAlarme, Read(AP));
                // The counter is kept only with a log read, so the log is fetched again.
                File.WriteAllText(Path.Combine(P.Dir, "ALARMS.TXT"), T + ";9;1A2B3C4D;Text;OFF;2\r\n");
                Assert.Equal(AuftragsStatus.Erledigt, Read(AP));
                Assert.Single(AP.AlarmStrings);
                Assert.Equal(6, SWC.DeviceTree.getDS(1).Alarmcounter);
            }
        }

        static AuftragsStatus Read(EMIS_AlarmProtokoll AP)
        {
            // Reset first, or the wait would end at once on the Erledigt of the previous read.
            AP.Status = AuftragsStatus.Unbekannt;
            AP.StartExecuteRead();
            System.Threading.Thread.Sleep(100);
            System.Threading.SpinWait.SpinUntil(() => AP.Status == AuftragsStatus.Erledigt || AP.Status < 0, 60000);
            return AP.Status;
        }

        /// <summary>
        /// {0} is filled with the current time. A time of 1 lies outside the accepted range.
        /// </summary>
        [Theory]
        [InlineData("{0};7;1A2B3C4D;Text;ON;2", null)]
        [InlineData("{0};7;1A2B3C4D;Text;ON", "zu wenig Spalten")]
        [InlineData("x;7;1A2B3C4D;Text;ON;2", "Uhrzeit ist ungültig")]
        [InlineData("1;7;1A2B3C4D;Text;ON;2", "Zeitbereich")]
        [InlineData("{0};7;1A2B3C4D; ;ON;2", "Alarmtext ist leer")]
        [InlineData("{0};7;1A2B3C4D;Text;AN;2", "Zustand ist ungültig")]
        [InlineData("{0};7;1A2B3C4D;Text;ON;2;x", "Alarm-ID ist ungültig")]
        public void ParseLine_ChecksEachColumn(string Line, string Error)
        {
            // ParseLine needs no alarm source, so null is enough.
            EMIS_AlarmProtokoll AP = new EMIS_AlarmProtokoll(null, 1, DateTime.UtcNow, 0);
            DateTime T;
            ushort RefId, Status, Prio;
            uint AlarmId, SysId;
            string Text;
            Exception e = AP.ParseLine(string.Format(Line, SWTOOLS.swtools.TimeToTime1980(DateTime.UtcNow)), out T, out RefId, out AlarmId, out SysId, out Text, out Status, out Prio);
            if (Error == null)
            {
                Assert.Null(e);
                // Without its own column the alarm ID is the low 24 bits of the system ID.
                Assert.Equal(new object[] { (ushort)7, 0x1A2B3C4Du, 0x2B3C4Du, "Text", (ushort)1, (ushort)2 }, new object[] { RefId, SysId, AlarmId, Text, Status, Prio });
            }
            else
                Assert.Contains(Error, Assert.IsType<AlarmLogParseException>(e).Message);
        }
    }

    /// <summary>
    /// Debian's vsftpd on 127.0.0.1:21 for the user ftpuser (.ci/ftp), serving the folder FTP of
    /// the plant's system folder, where the collector stand-in puts its files.
    /// </summary>
    public class VsFtpd : IDisposable
    {
        readonly System.Diagnostics.Process Server;

        public VsFtpd(SwcomPlant P)
        {
            string Up = Path.Combine(P.Dir, "FTP", "home", "garneno", "up");
            Directory.CreateDirectory(Up);
            Directory.CreateDirectory(Path.Combine(P.Dir, "empty"));
            // Open rights let the FTP login user write into the upload folder.
            System.Diagnostics.Process.Start("chmod", "777 \"" + Up + "\"").WaitForExit();
            // background=NO keeps vsftpd in the process started here, so Kill in Dispose stops it.
            P.Write("vsftpd.conf", "listen=YES\nlisten_ipv6=NO\nlisten_address=127.0.0.1\nlisten_port=21\nbackground=NO\nanonymous_enable=NO\n"
                + "local_enable=YES\nwrite_enable=YES\nchroot_local_user=YES\nallow_writeable_chroot=YES\npam_service_name=vsftpd\nseccomp_sandbox=NO\n"
                + "local_root=" + Path.Combine(P.Dir, "FTP") + "\nsecure_chroot_dir=" + Path.Combine(P.Dir, "empty") + "\n");
            Server = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/usr/sbin/vsftpd", Path.Combine(P.Dir, "vsftpd.conf")) { UseShellExecute = false });
            // Waits up to 5 seconds until port 21 accepts connections.
            Assert.True(System.Threading.SpinWait.SpinUntil(() =>
            {
                try { using (new System.Net.Sockets.TcpClient("127.0.0.1", 21)) return true; }
                catch (System.Net.Sockets.SocketException) { return false; }
            }, 5000));
        }

        public void Dispose()
        {
            // Waiting for exit frees port 21 for the next plant's server.
            Server.Kill();
            Server.WaitForExit();
        }
    }
}
