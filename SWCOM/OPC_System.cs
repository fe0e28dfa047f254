/*
 * Builds a device tree from BK\OPC.XML under the OPC system path. One data collector is created
 * and added first. Each BK element under BUSKOPPLER becomes a coupler whose connection string
 * comes from a per-coupler .CON file. Each accepted GR element under GERAETE becomes a device
 * attached to the coupler it names. The document is scanned twice with separate node readers, so
 * all couplers exist before devices look them up. Errors are returned rather than thrown, and on
 * an early return the objects already added stay in the tree.
 */
using System;
using System.IO;
using System.Xml;

using DrameNo;
using FRAKONET_Tools;
using FRAKOCOM;

namespace SWCOM 
{
    public class OPC_System
    {
        
        public OPC_System()
        {}

        public Exception Read_DeviceTree_form_OPCSystem (DEVICETREE DT)
        {
            string s;
            UInt16 BK_TypNr;
            UInt16 GR_TypNr;
            UInt16 ID;
            UInt16 Version;
            UInt32 SerienNr;
            UInt16 BKID;

            // Datensammler mit Default-Werten anlegen
            Datensammler DS = new Datensammler(DT,
                                               1,
                                               string.Empty,
                                               "Verbindung", string.Empty);
            // Every coupler below gets its BKID from this collector's ID.
            DT.DSList.Add(DS);

            // Buskoppler anlegen 
            string OPCSystemPfad = FTools.GetOPCSystempfad();
            string XMLFileName = OPCSystemPfad + @"BK\OPC.XML";
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                // Whitespace and comments are skipped, so the node readers mostly see element
                // nodes.
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                settings.ProhibitDtd = false;
                settings.XmlResolver = null;
                settings.ValidationType = ValidationType.None;

                // Einlesen der XML-Datei
                using (XmlReader reader = XmlReader.Create(XMLFileName, settings))
                {
                    xmldoc.Load(reader);
                }

                // Knoten BUSKOPPLER aufsuchen
                XmlNodeReader nodereader = new XmlNodeReader(xmldoc);
                while (nodereader.Read())
                {
                    if (nodereader.NodeType == XmlNodeType.Element)
                    {
                        if (nodereader.Name == "BUSKOPPLER")
                        {
                            // Reads the children of BUSKOPPLER up to the first end element. With
                            // BK entries written as empty elements that is the closing BUSKOPPLER
                            // tag; a BK with content would end the loop at its own end tag.
                            while (nodereader.Read() && nodereader.NodeType != XmlNodeType.EndElement)
                            {
                                if (nodereader.Name == "BK")
                                {
                                    // For example, ID="BK7" gives 7. If the attribute is missing,
                                    // GetAttribute returns null, Replace throws, and the outer
                                    // catch returns that exception.
                                    s = nodereader.GetAttribute("ID").Replace("BK", string.Empty);
                                    if (!UInt16.TryParse(s, out ID)) return new BKReadException(OPC_System_Res.BKReadException); 

                                    s = nodereader.GetAttribute("Typ");
                                    if (!UInt16.TryParse(s, out BK_TypNr)) return new BKReadException(OPC_System_Res.BKReadException);

                                    string Name = nodereader.GetAttribute("Name");
                                    string Beschreibung = nodereader.GetAttribute("Beschreibung");

                                    // Verbindungsstring einlesen
                                    string fname = Path.Combine(OPCSystemPfad, string.Format("BK\\BK{0}.CON", ID));
                                    // The connection string is read from BK\BK{ID}.CON beside
                                    // OPC.XML, for example BK\BK7.CON; an empty result aborts the
                                    // whole read.
                                    string connectionStr = ConnectionFile.Read(fname);
                                    if (connectionStr == string.Empty)
                                        return new DSConnectionStrReadException(string.Format(OPC_System_Res.DSConnectionStrReadException, fname));

                                    // The type number is cast directly to BuskopplerTyp; Name and
                                    // Beschreibung are null when their attributes are absent.
                                    Buskoppler BK = new Buskoppler(DS,
                                                                   new BKID(DS.ID, ID),
                                                                   (BuskopplerTyp)BK_TypNr,
                                                                   connectionStr,
                                                                   Name,
                                                                   Beschreibung);
                                    DS.BKList.Add(BK);
                                }
                            }
                        }
                    }
                }


                // Knoten GERAETE aufsuchen
                nodereader = new XmlNodeReader(xmldoc);
                // A fresh reader starts again at the top of the document for the second pass,
                // under the same end-element rule.
                while (nodereader.Read())
                {
                    if (nodereader.NodeType == XmlNodeType.Element)
                    {
                        if (nodereader.Name == "GERAETE")
                        {
                            while (nodereader.Read() && nodereader.NodeType != XmlNodeType.EndElement)
                            {
                                if (nodereader.Name == "GR")
                                {
                                    Gerät GR;

                                    s = nodereader.GetAttribute("ID").Replace("GR", string.Empty);
                                    if (!UInt16.TryParse(s, out ID)) return new GRReadException(OPC_System_Res.GRReadException);

                                    s = nodereader.GetAttribute("Typ");
                                    if (!UInt16.TryParse(s, out GR_TypNr)) return new GRReadException(OPC_System_Res.GRReadException);

                                    // Buskoppler="BK7" names coupler 7 of this collector. It must
                                    // have been read in the first pass, or BKNotFoundException is
                                    // returned.
                                    s = nodereader.GetAttribute("Buskoppler").Replace("BK", string.Empty);
                                    if (!UInt16.TryParse(s, out BKID)) return new GRReadException(OPC_System_Res.GRReadException);

                                    Buskoppler BK = Buskoppler.Find(new BKID(DS.ID, BKID), DS.BKList);
                                    if (BK == null) return new BKNotFoundException(string.Format(OPC_System_Res.BKNotFoundException, BKID, ID));

                                    string Name = nodereader.GetAttribute("Name");
                                    string Beschreibung = nodereader.GetAttribute("Beschreibung");

                                    s = nodereader.GetAttribute("Version");
                                    // Version and SerienNr are optional: a missing or non-numeric
                                    // value becomes 0.
                                    if (!UInt16.TryParse(s, out Version)) Version = 0;

                                    s = nodereader.GetAttribute("SerienNr");
                                    if (!UInt32.TryParse(s, out SerienNr)) SerienNr = 0;

                                    // handelt es sich um einen Profibus-Buskoppler? -> Busadresse einlesen
                                    if (GR_TypNr < 1000)
                                    {
                                        // Only type numbers below 1000 produce a device; other GR
                                        // entries are parsed and checked but not added. When the
                                        // device's type equals its coupler's type number, no
                                        // BusAdr is read and address 0 is used; otherwise BusAdr
                                        // must parse as a byte.
                                        if (GR_TypNr != BK.TypNr)
                                        {
                                            s = nodereader.GetAttribute("BusAdr");
                                            byte BusAdr;
                                            if (!byte.TryParse(s, out BusAdr)) return new GRReadException(OPC_System_Res.GRReadException);

                                            GR = new Gerät_PNET(BK,
                                                        ID,
                                                        GR_TypNr,
                                                        Version,
                                                        SerienNr,
                                                        BusAdr,
                                                        Name,
                                                        Beschreibung);
                                        }
                                        else
                                            GR = new Gerät_PNET(BK,
                                                       ID,
                                                       GR_TypNr,
                                                       Version,
                                                       SerienNr,
                                                       0,
                                                       Name,
                                                       Beschreibung);
                                        // Data points are loaded before the device joins
                                        // BK.GRList, so a device whose points fail to load is not
                                        // added and the method returns at once.
                                        Exception Ex = GR.ReadDatenpunkte(true, DeviceTreeSource.FRAKONET_OPC_SYSTEM);
                                        if (Ex != null) return Ex;

                                        BK.GRList.Add(GR);

                                    }

                                }
                            }
                        }
                    }
                }

                // Null means both sections were read without error.
                return null;
            }
            catch (Exception Err)
            {
                return Err;
            }
        }

    }
}
