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
        public const string PnetTemplate = "MP;1;ONLINE;WORD;0.1;0;0;3;10;2\nMP;2;MITTEL;BOOL;-1;0;0;3;12;1\nDP;5;1;Leistung\nDP;6;2;Pumpe\nDP;7;9;ohne MP\n";
        public const string DsXml = "<!DOCTYPE DS SYSTEM \"DS.DTD\">\n<DS Name=\"Halle\" Konfig_Version=\"3\">"
            + "<BUSKOPPLER><BK ID=\"BK1\" Typ=\"20\" Name=\"P-NET\"/><BK ID=\"BK2\" Typ=\"2500\" Name=\"Modbus\"/><BK ID=\"BK3\" Typ=\"5000\"/></BUSKOPPLER>"
            + "<GERAETE><GR ID=\"GR1\" Typ=\"300\" Buskoppler=\"BK1\" BusAdr=\"12\" Aktiv=\"1\"/><GR ID=\"GR2\" Typ=\"2600\" Buskoppler=\"BK2\" BusAdr=\"3\"/></GERAETE>"
            + "<ZUSTANDSKANAELE><KA_ZU GERAET=\"GR1\" DP_ANZSCHALTG=\"DP5\" DP_PROZEIN=\"DP6\" DP_AKTUELL=\"DP5\" NAME=\"Pumpe\"/></ZUSTANDSKANAELE></DS>";

        public SwcomPlant()
        {
            foreach (string dtd in new[] { "SYSTEM.DTD", "DS.DTD" })
                Write("KONFIGPRGDATA/DATENLOADER/" + dtd, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KONFIGPRGDATA", "DATENLOADER", dtd)));
            Write("SYSTEM.XML", "<!DOCTYPE SYSTEM SYSTEM \"SYSTEM.DTD\">\n<SYSTEM><DATENSAMMLER><DS ID=\"DS1\" Typ=\"1500\"/><DS ID=\"DS2\" Typ=\"10000\"/><DS ID=\"DS3\" Typ=\"900\"/></DATENSAMMLER></SYSTEM>");
            Write("VERBINDUNGEN/DS1.CON", "TCP=127.0.0.1:5020\n");
            Write("DS/DS1/DS.XML", DsXml);
            Write("DS/DS1/LASTREADWRITE/DS.XML", DsXml);
            Write("TEMPLATES/300_de.TCF", PnetTemplate);
            Write("DS/DS1/LASTREADWRITE/GR2.DCF", "MP;1;ONLINE;INT16;1;0;0;3;100;1\nDP;1;1;Temperatur\n");
            foreach (string d in new[] { "DS/DS2/", "DS/DS2/LASTREADWRITE/" })
                Write(d + "DS.XML", "<DS Name=\"Import\"><GERAETE><GR ID=\"GR1\" Typ=\"500\" ImportTyp=\"2\" Aktiv=\"1\"/></GERAETE></DS>");

            Write("OPC/BK/OPC.XML", "<OPC><BUSKOPPLER><BK ID=\"BK1\" Typ=\"20\" Name=\"Koppler\"/></BUSKOPPLER><GERAETE>"
                + "<GR ID=\"GR1\" Typ=\"20\" Buskoppler=\"BK1\" Name=\"Koppler\"/><GR ID=\"GR2\" Typ=\"300\" Buskoppler=\"BK1\" Name=\"Zaehler\" SerienNr=\"42\" BusAdr=\"12\"/>"
                + "<GR ID=\"GR3\" Typ=\"2000\" Buskoppler=\"BK1\"/></GERAETE></OPC>");
            Write("OPC/BK/BK1.CON", "TCP=127.0.0.1:5020");
            Write("OPC/BK/GR2.DCF", PnetTemplate);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\GARNENO\SYSTEM"))
                key.SetValue("OPCSYSTEMDIR", Path.Combine(Dir, "OPC"));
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
    }

    public class SWCOMTests
    {
        [Fact]
        public void OpcSystem_LoadsCouplerDevicesAndDataPoints()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Exception e;
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_OPC_SYSTEM, out e).DeviceTree;
                Assert.Null(e);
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
                Assert.Equal(new ushort[] { 5, 6 }, GR.DP.DPList.Keys);
                DP_PNET DP = (DP_PNET)GR.DP[5];
                Assert.Equal(new object[] { (ushort)3, (ushort)10, (ushort)2, DataType.WORD, 0.1, "Leistung" }, new object[] { DP.SWNr, DP.Offset, DP.Länge, DP.Type, DP.Mul, DP.Name });
            }
        }

        [Fact]
        public void SystemFiles_LoadRealAndVirtualCollectors()
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                Exception e;
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, out e).DeviceTree;
                Assert.Null(e);
                // DS3 is no EMIS 1500 collector; coupler BK3 has a type that is not supported.
                Assert.Equal(new ushort[] { 1, 2 }, DT.DSList.Select(d => d.ID));
                Datensammler DS1 = DT.getDS(1);
                Assert.Equal(new object[] { "Halle", (ushort)3, (ushort)1500 }, new object[] { DS1.Name, DS1.Konfig_Version, DS1.TypNr });
                Assert.Equal(new ushort[] { 1, 2 }, DS1.BKList.Select(b => b.ID.BK));
                Assert.Equal("TCP=127.0.0.1:5020; BkId=2", DS1.BKList[1].VerbindungsStr);
                Gerät_PNET GR1 = (Gerät_PNET)DS1.BKList[0].getGR(1);
                Assert.True(GR1.Aktiv);
                // From the DS folder only ONLINE and NEBEN data points are read.
                Assert.Equal(new ushort[] { 5 }, GR1.DP.DPList.Keys);
                DP_MODBUS MB = (DP_MODBUS)DS1.BKList[1].getGR(2).DP[1];
                Assert.Equal(new object[] { (byte)3, (ushort)100, DataType.INT16 }, new object[] { MB.FuncCode, MB.Adr, MB.Type });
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
                Exception e;
                DEVICETREE DT = P.Load(DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir, out e).DeviceTree;
                Assert.Null(e);
                Gerät GR1 = DT.getDS(1).BKList[0].getGR(1);
                Assert.Equal(new ushort[] { 5, 6 }, GR1.DP.DPList.Keys);
                Assert.Equal(new ushort[] { 5, 6 }, GR1.GRspez_DPInfoList.Keys);
                GRspez_DPInfo Info = GR1.GRspez_DPInfoList[5];
                Assert.Equal(new object[] { 2, "Pumpe", "nicht definiert" }, new object[] { Info.Aktiv, Info.Kanalname, Info.Bereich });
            }
        }

        [Theory]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "VERBINDUNGEN/DS1.CON", "", "Verbindungsdatei des Datensammlers")]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "DS/DS1/DS.XML", "Buskoppler=\"BK2\" BusAdr=\"3\"", "Buskoppler BK9 des Gerätes GR2")]
        [InlineData(DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir, "TEMPLATES/300_de.TCF", "DP;6;2;Pumpe", "Zeile 4: DP;x;2")]
        [InlineData(DeviceTreeSource.FRAKONET_OPC_SYSTEM, "OPC/BK/BK1.CON", "TCP=127.0.0.1:5020", "BK1.CON fehlt")]
        public void Loaders_ReportBrokenFiles(DeviceTreeSource DTS, string File_, string Part, string Message)
        {
            using (SwcomPlant P = new SwcomPlant())
            {
                string f = Path.Combine(P.Dir, File_);
                if (Part == "") File.Delete(f);
                else P.Write(File_, File.ReadAllText(f).Replace(Part, Part.Replace("BK2", "BK9").Replace("DP;6", "DP;x").Replace("TCP=127.0.0.1:5020", "")));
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
            Assert.True(A.IsTCPIP_Device);
            Assert.True(Buskoppler.isPNETBusKoppler(A.Typ));
            Assert.False(Buskoppler.isPNETBusKoppler(B.Typ));
            Assert.Equal("Modbus RTU", B.TypStr);
            Assert.Equal("Modbus RTU", Buskoppler.GetTypStr(BuskopplerTyp.MODBUS));
            Assert.Equal("Unbekannt", Buskoppler.GetTypStr((BuskopplerTyp)7));

            // A clone has its own ID but shares the device list.
            Buskoppler C = (Buskoppler)A.Clone();
            Assert.NotSame(A.ID, C.ID);
            Assert.Equal(0, A.ID.CompareTo(C.ID));
            Assert.Same(A.GRList, C.GRList);
            Assert.Equal(new object[] { "Nord", BuskopplerTyp.EPX_TCP, "X" }, new object[] { C.Name, C.Typ, C.VerbindungsStr });

            List<Buskoppler> L = new List<Buskoppler> { A, B };
            L.Sort();
            Assert.Equal(new[] { "Nord", "Ost" }, L.Select(b => b.Name));
        }
    }
}
