/*
 * Reads the project list from SYSTEM.XML in the system path given by FTools and finds the project
 * that owns a data collector. ReadProjects first makes sure SYSTEM.DTD lies beside the XML,
 * copying it from KONFIGPRGDATA\DATENLOADER when absent. It then loads the XML with DTD parsing
 * and walks its nodes, building a Projekt for each P element and attaching the collectors listed
 * in E_DATENSAMMLER blocks that follow it. Each method returns a failure as an Exception instead
 * of throwing; null means success.
 */
using System;
using TELTATEC_Tools;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace SyneTec
{
    public static class Teltatec
    {
        /// <summary>
        /// Rereads and parses SYSTEM.XML on each call; the first project holding a collector with
        /// that ID wins. When none matches, it also returns null with Projekt null, so callers must
        /// check Projekt too.
        /// </summary>
        public static Exception GetProjekt(ushort DSiD, out Projekt Projekt)
        {
            Projekt = null;
            List<Projekt> Europrojekte;
            Exception Ex = ReadProjects(out Europrojekte);
            if (Ex != null)
                return Ex;
            foreach (Projekt P in Europrojekte)
            {
                foreach (Datensammler DS in P.DSs)
                {
                    if (DS.ID == DSiD)
                    {
                        Projekt = P;
                        return null;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// SystemPfad is joined with no separator, so it must end with a backslash; SYSTEM.XML
        /// becomes SYSTEM.DTD via ChangeExtension. An existing DTD is never overwritten.
        /// </summary>
        static Exception CopySystemDtd(string SystemPfad)
        {
            try
            {
                string SystemXmlPfad = SystemPfad + "SYSTEM.XML";
                string DTDdata = Path.ChangeExtension(SystemXmlPfad, "DTD");
                string ORGDTD = SystemPfad + @"KONFIGPRGDATA\DATENLOADER\" + Path.GetFileName(DTDdata);

                if (!File.Exists(DTDdata))
                    File.Copy(ORGDTD, DTDdata, true);
                return null;
            }
            catch (Exception Ex)
            {
                return Ex;
            }
        }

        public static Exception ReadProjects(out List<Projekt> Projects)
        {
            Projects = new List<Projekt>();
            ushort ID;      //Projekt-ID oder DS-ID
            string sID;     //Projektname
            Projekt P = null;

            try
            {
                string SystemPfad = FTools.GetSystempfad();
                // The returned exception is ignored; a failed copy shows up in the DTD existence
                // check below.
                CopySystemDtd(SystemPfad);
                if (SystemPfad == string.Empty)
                    return new SystemXmlReadException("Der Systempfad konnte nicht aus der Registry gelesen werden!");
                string SystemXmlPfad = SystemPfad + "SYSTEM.XML";
                string DTDdata = Path.ChangeExtension(SystemXmlPfad, "DTD");

                if (!File.Exists(DTDdata))
                    return new SystemXmlReadException(string.Format("Beim Lesen der SYSTEM.XML ist ein Fehler aufgetreten!\nDie DTD-Datei {0} wurde nicht gefunden!", DTDdata));

                XmlDocument doc = new XmlDocument();
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;
                // The DTD is parsed, which is why it must exist, but with validation off it is not
                // enforced on the document.
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.ValidationType = ValidationType.None;
                try
                {
                    using (XmlReader rdr = XmlReader.Create(SystemXmlPfad, settings))
                    {
                        doc.Load(rdr);
                    }
                }
                catch (Exception Ex)
                {
                    return Ex;
                }

                XmlNodeReader nreader = new XmlNodeReader(doc);
                while (nreader.Read())
                {
                    if (nreader.NodeType == XmlNodeType.Element)
                    {
                        if (nreader.Name == "P")
                        {
                            // Example: ID P12 becomes 12. A missing ID attribute gives null, whose
                            // Replace call throws; the outer catch then returns that exception.
                            sID = nreader.GetAttribute("ID").Replace("P", string.Empty);
                            if (!ushort.TryParse(sID, out ID))
                                return new SystemXmlReadException("Die Projekt-ID konne nicht gelesen werden!");
                            sID = nreader.GetAttribute("Name");
                            if (string.IsNullOrEmpty(sID))
                                return new SystemXmlReadException("Der Projektname konnte nicht gelesen werden!");
                            P = new Projekt(ID, sID);
                            Projects.Add(P);
                        }
                        // Collectors attach to the most recent P element; an E_DATENSAMMLER block
                        // before any P is ignored.
                        if (P != null)
                            if (nreader.Name == "E_DATENSAMMLER")
                            {
                                // Consumes consecutive E_DS nodes and stops at the first node with
                                // another name. Example: Datensammler DS3 becomes ID 3, stored
                                // with its project's name.
                                while (nreader.Read() && nreader.Name == "E_DS")
                                {
                                    sID = nreader.GetAttribute("Datensammler").Replace("DS", string.Empty);
                                    if (!ushort.TryParse(sID, out ID))
                                        return new SystemXmlReadException("Die Datensammler-ID konne nicht gelesen werden!");
                                    Datensammler DS = new Datensammler(ID, P.Name);
                                    P.DSs.Add(DS);
                                }
                            }
                    }
                }
                return null;
            }
            catch (Exception Ex)
            {
                return Ex;
            }
        }
    }


    /// <summary>
    /// Datensammler ID und bezogenes Projekt
    /// </summary>
    public class Datensammler
    {
        /// <summary>
        /// DatensammlerID (1...n)
        /// </summary>
        public ushort ID { get; set; }

        /// <summary>
        /// Name des Projektes
        /// </summary>
        public string Projekt { get; set; }

        public Datensammler(ushort ID, string Projekt)
        {
            this.ID = ID;
            this.Projekt = Projekt;
        }
    }

    /// <summary>
    /// Projekt mit enthaltenen Datensammlern
    /// </summary>
    public class Projekt
    {
        /// <summary>
        /// ProjektID (1...n)
        /// </summary>
        public ushort ID { get; set; }

        /// <summary>
        /// Name des Projektes
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Filled by ReadProjects in document order.
        /// </summary>
        public List<Datensammler> DSs = null;

        public Projekt(ushort ID, string Name)
        {
            this.ID = ID;
            this.Name = Name;
            DSs = new List<Datensammler>();
        }
    }

    /// <summary>
    /// Marks content errors in SYSTEM.XML or a missing system path, as distinct from I/O and XML
    /// parser exceptions.
    /// </summary>
    public class SystemXmlReadException : System.ApplicationException
    {
        public SystemXmlReadException(string message)
            : base(message) { }
    }
}
