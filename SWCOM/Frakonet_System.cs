/*
 * Builds a DEVICETREE from a system directory: SYSTEM.XML lists the data collectors, and each
 * collector's DS.XML lists its bus couplers, devices and channels.
 * Read_DeviceTree_from_FrakonetSystem walks the DS entries, filters them, reads each one's
 * connection file, and hands the collector to Read_DSXML for real collectors or to Read_VDSXML for
 * virtual type 10000. Collectors that read without error go into DT.DSList, and each failure
 * becomes one line of a combined DSReadException. Errors are returned as Exception values, not
 * thrown. The entry method stores its directory flag in a field that later helpers read, so it
 * must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using FRAKONET_Tools;
using SWTOOLS;
using System.Windows.Forms;
using System.Diagnostics;

namespace SWCOM
{
  // --------------------------------------------------------------------
  public class DSReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned when a collector ID or type in SYSTEM.XML does not parse, and also used to carry
    /// the joined per-collector error lines.
    /// </summary>
    public DSReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class DSConnectionStrReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Replaces a non-virtual collector's own result when its connection file yields an empty
    /// string.
    /// </summary>
    public DSConnectionStrReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class DSTypNotSupportedException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Created when a collector passes the type checks but is neither EMIS1500-compatible nor type
    /// 10000.
    /// </summary>
    public DSTypNotSupportedException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class BKReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned by Read_DSXML when a coupler's ID or type does not parse; the message is formatted
    /// with the collector ID.
    /// </summary>
    public BKReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class BKNotFoundException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned when a device names a coupler that is not in the collector's BKList; the message is
    /// formatted with the coupler ID first, then the device ID.
    /// </summary>
    public BKNotFoundException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class GRReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned when a device's ID, type, coupler reference or required BusAdr does not parse; the
    /// BusAdr case formats the coupler message text.
    /// </summary>
    public GRReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class KAReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Created by UpdateDP for a bad or unknown channel reference; the channel passes drop it.
    /// </summary>
    public KAReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class GRConnectionStrReadException : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned by Read_VDSXML when a virtual device of import type 0 or 1 has an empty VGR
    /// connection file; the message holds that file's path.
    /// </summary>
    public GRConnectionStrReadException(String message)
      : base(message)
    {
    }
  }

  // --------------------------------------------------------------------
  public class NoSYSTEM_DTD_File_Found : ApplicationException
  // --------------------------------------------------------------------
  {
    /// <summary>
    /// Returned before SYSTEM.XML is opened when SYSTEM.DTD is still absent after the copy attempt.
    /// </summary>
    public NoSYSTEM_DTD_File_Found(String message)
      : base(message)
    {
    }
  }

  // ---------------------------------------------------------------------------------
  class Frakonet_System
  // ---------------------------------------------------------------------------------
  {
    protected TraceSwitch TS = new TraceSwitch("DS_DeviceTree", "Debugschalter DS_DeviceTree");

    /// <summary>
    /// Set by the entry method and read later by CheckAndCopyDSDTDinLastReadWrite and by the
    /// ReadDatenpunkte calls, so these helpers see the value from the most recent entry call.
    /// </summary>
    Boolean ReadDsXmlFromLastReadWriteDir;
    /// <summary>
    /// Keeps a copy of the filter; the collector loop reads the parameter of the same name.
    /// </summary>
    List<UInt16> DS_Filter;

    /// <summary>
    /// No state is set up here; the fields get their values only when
    /// Read_DeviceTree_from_FrakonetSystem runs.
    /// </summary>
    public Frakonet_System()
    {
    }

    //-------------------------------------------------------------------------
    public Exception Read_DeviceTree_from_FrakonetSystem(DEVICETREE DT, Boolean ReadDsXmlFromLastReadWriteDir, List<UInt16> DS_Filter, Boolean IncludeVirtualDS)
    //-------------------------------------------------------------------------
    {
      UInt16 id;
      UInt16 TypNr;
      String VerbindungsStr;

      // Holds one formatted line per failed collector, so a bad collector is reported while the
      // loop goes on with the next one.
      List<String> ExceptionStrList = new List<String>();
      // Set again for every collector before it is checked, so a result never carries over between
      // iterations.
      Exception r = null;

      // Stored before any helper runs, because the DTD copy and the data-point reads take this
      // flag from the field, not from a parameter.
      this.ReadDsXmlFromLastReadWriteDir = ReadDsXmlFromLastReadWriteDir;
      this.DS_Filter = DS_Filter;

      // Any exception not handled inside, such as a null from a missing ID attribute hitting
      // Replace, is returned as it is; collectors already added stay in DT.DSList.
      try
      {
        // Paths are built by plain string concatenation, for example SP + "SYSTEM.XML", so SP is
        // expected to end with a path separator.
        String SP = FTools.GetSystempfad();
        String SYSpath = SP + "SYSTEM.XML";
        // Swaps only the extension, so ...\SYSTEM.XML becomes ...\SYSTEM.DTD. That is the same
        // file CheckAndCopySystemDTDinLastReadWrite targets.
        String DTDPath = Path.ChangeExtension(SYSpath, "DTD");

        // The DTD must sit next to SYSTEM.XML because DTD processing is enabled; the copy is tried
        // first so the existence check below can pass on a fresh system dir.
        CheckAndCopySystemDTDinLastReadWrite();

        if (!File.Exists(DTDPath))
          return new NoSYSTEM_DTD_File_Found(string.Format(FRAKONET_System_Res.KANoSYSTEM_DTD_File_Found, DTDPath));

        XmlDocument xdoc = new XmlDocument();
        XmlReaderSettings xrs = new XmlReaderSettings();
        xrs.IgnoreWhitespace = true;
        xrs.IgnoreComments = true;
        // Lets the reader process the document's DTD. With ValidationType.None, that DTD is
        // processed but the document is not validated against it.
        xrs.ProhibitDtd = false;
        xrs.ValidationType = ValidationType.None;
        XmlNodeReader NR;

        try
        {
          // The using block closes the file once the document is in memory. A load failure is
          // returned alone, before any collector is read.
          using (XmlReader read = XmlReader.Create(SYSpath, xrs))
          {
            xdoc.Load(read);
          }
        }
        catch (Exception e)
        {
          return e;
        }



        // Walks the in-memory document in document order, so only elements are checked and other
        // node types are passed over.
        NR = new XmlNodeReader(xdoc);

        while (NR.Read())
        {
          if (NR.NodeType == XmlNodeType.Element)
          {
            if (NR.Name == "DATENSAMMLER")
            {
              // Only consecutive DS elements directly after DATENSAMMLER are read; the loop stops
              // at the first node with another name.
              while (NR.Read() && (NR.Name == "DS"))
              {
                // Strips the prefix, so "DS12" gives "12" and then id 12. If the ID attribute is
                // missing, GetAttribute returns null, Replace throws, and the outer catch returns
                // that exception.
                String IdStr = NR.GetAttribute("ID").Replace("DS", String.Empty);
                // A parse failure ends the whole read at once and returns a new DSReadException;
                // messages already gathered in ExceptionStrList are not returned.
                if (!UInt16.TryParse(IdStr, out id))
                  return new DSReadException(FRAKONET_System_Res.DSReadException);
                // An empty filter means every collector is taken.
                if ((DS_Filter.Count > 0) && !DS_Filter.Contains(id))
                  continue;

                // IdStr is reused here for the Typ attribute.
                IdStr = NR.GetAttribute("Typ");
                if (!UInt16.TryParse(IdStr, out TypNr))
                  return new DSReadException(FRAKONET_System_Res.DSReadException);

                // Non-EMIS1500 types are kept only when virtual collectors are requested and only
                // for type 10000; every other type is skipped silently, not reported.
                if (!FTools.isEMIS1500_Compatible(TypNr))
                {
                  if (!IncludeVirtualDS)
                    continue;

                  if (TypNr != 10000)
                    continue;
                }

                if (FTools.isEMIS1500_Compatible(TypNr))
                {
                  // For example, collector 5 reads SP + "VERBINDUNGEN\DS5.CON".
                  String path = SP + "VERBINDUNGEN\\DS" + id.ToString() + ".CON";
                  VerbindungsStr = FRAKOCOM.ConnectionFile.Read(path);
                }
                else
                  VerbindungsStr = String.Empty;

                // The collector is created before its XML is read, so Read_DSXML or Read_VDSXML
                // can fill in Name, which the error line below uses.
                Datensammler DS = new Datensammler(DT, id, VerbindungsStr);
                DS.TypNr = TypNr;
                if (FTools.isEMIS1500_Compatible(TypNr))
                  r = Read_DSXML(DS, ReadDsXmlFromLastReadWriteDir);
                else
                  if (TypNr == 10000)
                    r = Read_VDSXML(DS, ReadDsXmlFromLastReadWriteDir);
                  else
                    r = new DSTypNotSupportedException(string.Format(FRAKONET_System_Res.DSTypNotSupportedException));

                // Overrides any earlier result: a real collector without a connection string is
                // always reported, even if its XML read well. Type 10000 needs none.
                if ((TypNr != 10000) && (VerbindungsStr == String.Empty))
                  r = new DSConnectionStrReadException(FRAKONET_System_Res.DSConnectionStrReadException);

                // Only collectors with no error of any kind are added; a failed collector appears
                // only as a message line.
                if (r == null)
                  DT.DSList.Add(DS);
                else
                  ExceptionStrList.Add(string.Format(FRAKONET_System_Res.DS_Exception, DS.ID, DS.Name, r.Message));
              }
            }
          }
        }

        // null means every collector that was read succeeded; this includes the case where the
        // filter or the type checks leave none.
        if (ExceptionStrList.Count == 0)
          return null;

        // Two failures give "lineA\nlineB\n", which Trim below turns into "lineA\nlineB".
        string errorstr = String.Empty;
        foreach (String s in ExceptionStrList)
          errorstr += s + "\n";
        // Trim drops only the trailing newline of the last message.
        return new DSReadException(errorstr.Trim());

      }
      catch (Exception e)
      {
        return e;
      }
    }

    //-------------------------------------------------------------------------
    private Exception CheckAndCopyDSDTDinLastReadWrite(Datensammler DS)
    //-------------------------------------------------------------------------
    {
      // For example, collector 3 with the flag set targets SP + "DS\DS3\LASTREADWRITE\DS.DTD";
      // without the flag it targets SP + "DS\DS3\DS.DTD".
      String SP = FTools.GetSystempfad();
      String DSDTDPath;
      if (ReadDsXmlFromLastReadWriteDir)
        DSDTDPath = SP + "DS\\DS" + DS.ID + "\\LASTREADWRITE\\DS.DTD";
      else
        DSDTDPath = SP + "DS\\DS" + DS.ID + "\\DS.DTD";
      String INSTALLpath = SP + "KONFIGPRGDATA\\DATENLOADER\\DS.DTD";

      // Copies only when the file is missing, so an existing DTD is never replaced. A missing
      // source file or target folder makes File.Copy throw, and that exception is returned; both
      // callers ignore it.
      if (!File.Exists(DSDTDPath))
      {
        try
        {
          File.Copy(INSTALLpath, DSDTDPath);
        }
        catch (Exception e)
        {
          return e;
        }
      }

      return null;
    }

    //-------------------------------------------------------------------------
    private Exception CheckAndCopySystemDTDinLastReadWrite()
    //-------------------------------------------------------------------------
    {
      // Same scheme as the collector version, but for the single SYSTEM.DTD in the system
      // directory root.
      String SP = FTools.GetSystempfad();
      String DSDTDPath = SP + "SYSTEM.DTD";
      String INSTALLpath = SP + "KONFIGPRGDATA\\DATENLOADER\\SYSTEM.DTD";

      if (!File.Exists(DSDTDPath))
      {
        try
        {
          File.Copy(INSTALLpath, DSDTDPath);
        }
        catch (Exception e)
        {
          return e;
        }
      }

      return null;
    }

    //-------------------------------------------------------------------------
    private Boolean BKisSupported(UInt32 TypNr)
    //-------------------------------------------------------------------------
    {
      // Accepts 0..1000, 2000..3499 and 4000..4249.
      return
        (TypNr < 1000 || TypNr == 1000) ||
        (TypNr >= 2000 && TypNr < 2500) ||
        (TypNr >= 2500 && TypNr < 3500) ||
        (TypNr >= 4000 && TypNr < 4250);
    }

    //-------------------------------------------------------------------------
    private Boolean GRisSupported(UInt32 TypNr)
    //-------------------------------------------------------------------------
    {
      // Like BKisSupported plus 10100..10349 and 12000; those extra types fall to the
      // Gerät_NotPNET branch in Read_DSXML.
      return
        (TypNr < 1000 || TypNr == 1000) ||
        (TypNr >= 2000 && TypNr < 2500) ||
        (TypNr >= 2500 && TypNr < 3500) ||
        (TypNr >= 4000 && TypNr < 4250) ||
        (TypNr >= 10100 && TypNr < 10350) ||
        TypNr == 12000;
    }

    //-------------------------------------------------------------------------
    private Exception Read_EMIS_BK_ConnectionStr(String SystemPfad, UInt16 DSid, UInt16 BKid, out String EMIS_BK_ConnectionStr)
    //-------------------------------------------------------------------------
    {
      // For example, DSid 2 and BKid 7 give SP + "DS\DS2\BK7.XCN".
      String FullPath = SystemPfad + String.Format("DS\\DS{0}\\BK{1}.XCN", DSid, BKid);

      try
      {
        // The whole file text is used as it stands, without trimming, so a trailing newline stays
        // in the string.
        EMIS_BK_ConnectionStr = System.IO.File.ReadAllText(FullPath);
        return null;
      }
      catch (Exception e)
      {
        // The out parameter is set to null on failure because it must be assigned on every path;
        // the caller substitutes an empty string.
        EMIS_BK_ConnectionStr = null;
        return e;
      }

    }

    /// <summary>
    /// Public and static so other code can locate a collector's DS.XML. Read_VDSXML builds the same
    /// path inline.
    /// </summary>
    public static string Get_DSXML_Path(UInt16 DSid, bool ReadFromLastReadWriteDir)
    {
      String SP = FTools.GetSystempfad();

      if (ReadFromLastReadWriteDir)
        return SP + "DS\\DS" + DSid + "\\LASTREADWRITE\\DS.XML";
      else
        return SP + "DS\\DS" + DSid + "\\DS.XML";
    }

    //-------------------------------------------------------------------------
    private Exception Read_DSXML(Datensammler DS, Boolean ReadFromLastReadWriteDir)
    //-------------------------------------------------------------------------
    {
      String IdStr;
      UInt16 BTypNr, GTypNr;
      String BN, BB, BVS;
      UInt16 GID, GVersion, GKonfigVersion;
      UInt16 systembusid;
      UInt32 GSerienNr;
      String GN, GB, GBereich, GStandort;
      Boolean NurKanaele, GAktiv;
      Byte GAdr;

      String SP = FTools.GetSystempfad();
      String DSpath;

      // Indexes this collector's supported devices by device ID across all couplers; the channel
      // pass uses it through UpdateDP to resolve GERAET references.
      SortedList<UInt16, Gerät> GRList = new SortedList<ushort, Gerät>();

      DSpath = Get_DSXML_Path(DS.ID, ReadFromLastReadWriteDir);
      // The result is ignored; the DS.XML load below runs whether or not the DTD copy worked.
      CheckAndCopyDSDTDinLastReadWrite(DS);

      // Any exception is returned for the whole collector. DS may already hold couplers and
      // devices from before the failure, but the caller then leaves it out of DT.DSList.
      try
      {
        XmlDocument xdoc = new XmlDocument();
        XmlReaderSettings xrs = new XmlReaderSettings();
        xrs.IgnoreWhitespace = true;
        xrs.IgnoreComments = true;
        xrs.ProhibitDtd = false;
        xrs.ValidationType = ValidationType.None;
        using (XmlReader read = XmlReader.Create(DSpath, xrs))
        {
          xdoc.Load(read);
        }

        XmlNodeReader NR = new XmlNodeReader(xdoc);

        while (NR.Read())
        {
          if (NR.NodeType == XmlNodeType.Element)
          {
            // Konfig_Version on the DS element is required; if it does not parse, the whole
            // collector fails, while a missing Name or Beschreibung leaves null.
            if (NR.Name == "DS")
            {
              DS.Name = NR.GetAttribute("Name");
              DS.Description = NR.GetAttribute("Beschreibung");

              IdStr = NR.GetAttribute("Konfig_Version");
              if (UInt16.TryParse(IdStr, out GKonfigVersion))
                DS.Konfig_Version = GKonfigVersion;
              else
                return new DSReadException(FRAKONET_System_Res.DSReadException);

            }
            else if (NR.Name == "BUSKOPPLER")
            {
              // Reads child nodes until the first end element, so a nested element with its own
              // end tag would stop the scan early.
              while (NR.Read() && (NR.NodeType != XmlNodeType.EndElement))
              {
                if (NR.Name == "BK")
                {
                  // "BK3" gives 3. The coupler ID is combined with the collector ID in BKID, so
                  // the same coupler number can occur in different collectors.
                  IdStr = NR.GetAttribute("ID").Replace("BK", String.Empty);
                  if (!UInt16.TryParse(IdStr, out GID))
                    return new BKReadException(string.Format(FRAKONET_System_Res.BKReadException, DS.ID));

                  IdStr = NR.GetAttribute("Typ");
                  if (!UInt16.TryParse(IdStr, out BTypNr))
                    return new BKReadException(string.Format(FRAKONET_System_Res.BKReadException, DS.ID));

                  if (!BKisSupported(BTypNr))
                    continue; // Buskoppler existieren i.d.R. immer, d.h. mit Return würde u.U. auch nur unterstützte Geräte ordnungsgemäß eingelesen

                  BN = NR.GetAttribute("Name");
                  BB = NR.GetAttribute("Beschreibung");
                  // Coupler connection string is the collector's plus its ID, e.g. collector
                  // string "X" and BK3 give "X; BkId=3".
                  BVS = DS.VerbindungsStr + "; BkId=" + GID;



                  // The type number is cast straight into BuskopplerTyp; BKisSupported has already
                  // limited it to the accepted ranges.
                  Buskoppler BK = new Buskoppler(DS, new BKID(DS.ID, GID), (BuskopplerTyp)BTypNr, BVS, BN, BB);

                  String s;
                  Exception x;
                  // A missing BK.XCN file is not an error; the coupler gets an empty EMIS string.
                  if ((x = Read_EMIS_BK_ConnectionStr(SP, DS.ID, GID, out s)) == null)
                    BK.EMIS_BK_ConnectionStr = s;
                  else
                    BK.EMIS_BK_ConnectionStr = String.Empty;

                  DS.BKList.Add(BK);
                }
              }
            }
          }
        }

        // Der XmlNodeReader wird neu angelegt, damit wieder ab Position 0 gelesen wird
        NR = new XmlNodeReader(xdoc);
        while (NR.Read())
        {
          if (NR.NodeType == XmlNodeType.Element)
          {
            // This second pass needs the couplers from the first pass, because each device is
            // attached to a coupler found in DS.BKList.
            if (NR.Name == "GERAETE")
            {
              while (NR.Read() && (NR.NodeType != XmlNodeType.EndElement))
              {
                if (NR.Name == "GR")
                {
                  // "GR4" gives 4; a device ID that does not parse ends the collector, while an
                  // unsupported type below is only skipped.
                  IdStr = NR.GetAttribute("ID").Replace("GR", String.Empty);
                  if (!UInt16.TryParse(IdStr, out GID))
                    return new GRReadException(string.Format(FRAKONET_System_Res.GRReadException, DS.ID));

                  IdStr = NR.GetAttribute("Typ");
                  if (!UInt16.TryParse(IdStr, out GTypNr))
                    return new GRReadException(string.Format(FRAKONET_System_Res.GRReadException, DS.ID));

                  if (!GRisSupported(GTypNr))
                    continue;

                  // The Buskoppler attribute names the parent coupler, for example "BK2", which
                  // gives 2.
                  IdStr = NR.GetAttribute("Buskoppler").Replace("BK", String.Empty);
                  if (!UInt16.TryParse(IdStr, out systembusid))
                    return new GRReadException(string.Format(FRAKONET_System_Res.GRReadException, DS.ID));

                  // A device referring to an unknown or unsupported coupler aborts the collector,
                  // since unsupported couplers were skipped above.
                  Buskoppler BK = Buskoppler.Find(new BKID(DS.ID, systembusid), DS.BKList);
                  if (BK == null)
                    return new BKNotFoundException(string.Format(FRAKONET_System_Res.BKNotFoundException, systembusid, GID));

                  GN = NR.GetAttribute("Name");
                  GB = NR.GetAttribute("Beschreibung");
                  // Version, SerienNr and Konfig_Version are optional; a missing or unparsable
                  // value becomes 0 instead of an error.
                  IdStr = NR.GetAttribute("Version");
                  if (!UInt16.TryParse(IdStr, out GVersion))
                    GVersion = 0;
                  IdStr = NR.GetAttribute("SerienNr");
                  if (!UInt32.TryParse(IdStr, out GSerienNr))
                    GSerienNr = 0;
                  IdStr = NR.GetAttribute("NurKanaele");
                  UInt32 u_32;
                  // Only an integer counts: "1" or "2" give true, while "0", "true" or a missing
                  // attribute give false. Aktiv below follows the same rule.
                  if (UInt32.TryParse(IdStr, out u_32) && u_32 != 0)
                    NurKanaele = true;
                  else
                    NurKanaele = false;
                  IdStr = NR.GetAttribute("Aktiv");
                  if (UInt32.TryParse(IdStr, out u_32) && u_32 != 0)
                    GAktiv = true;
                  else
                    GAktiv = false;
                  IdStr = NR.GetAttribute("Konfig_Version");
                  if (!UInt16.TryParse(IdStr, out GKonfigVersion))
                    GKonfigVersion = 0;
                  // An empty or missing area falls back to the resource text NotDefined; STANDORT
                  // below works the same way.
                  IdStr = NR.GetAttribute("BEREICH");
                  if (!String.IsNullOrEmpty(IdStr))
                    GBereich = IdStr;
                  else
                    GBereich = FRAKONET_System_Res.NotDefined;
                  IdStr = NR.GetAttribute("STANDORT");
                  if (!String.IsNullOrEmpty(IdStr))
                    GStandort = IdStr;
                  else
                    GStandort = FRAKONET_System_Res.NotDefined;

                  Exception x;
                  Gerät G;
                  // Tells ReadDatenpunkte which directory the device tree came from, matching the
                  // directory used for DS.XML.
                  DeviceTreeSource RDt = ReadFromLastReadWriteDir ? DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir : DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir;
                  // Types below 1000 are P-NET, 1000 the P-LMASTER, 2000..2499 M-Bus, 2500..3499
                  // Modbus, 4000..4249 EIB; anything else GRisSupported let through becomes
                  // Gerät_NotPNET.
                  if (GTypNr < 1000)
                  {
                    // A device of the same type as its coupler is the coupler itself and gets bus
                    // address 0; others need a valid BusAdr byte.
                    if (BK.TypNr != GTypNr)
                    {
                      // BusAdr must parse as a Byte (0..255), so "300" or a missing attribute ends
                      // the whole collector.
                      IdStr = NR.GetAttribute("BusAdr");
                      if (!Byte.TryParse(IdStr, out GAdr))
                        return new GRReadException(string.Format(FRAKONET_System_Res.BKReadException, DS.ID));
                    }
                    else
                      GAdr = 0;

                    G = new Gerät_PNET(BK, GID, GTypNr, GVersion, GSerienNr, GAdr, GN, GB);
                    // OnlyChannels is set only in the P-NET branch; the other device kinds do not
                    // receive NurKanaele.
                    G.OnlyChannels = NurKanaele;
                    G.Konfig_Version = GKonfigVersion;
                    G.Bereich = GBereich;
                    G.Standort = GStandort;
                    // Data points are read before the device goes into any list, so a failed read
                    // leaves both lists untouched and ends the collector.
                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    // The device goes into the coupler's list first, so if GRList.Add then throws
                    // on a duplicate ID, the device is already under its coupler.
                    BK.GRList.Add(G);
                    // GRList.Add throws on a duplicate device ID; the outer catch then returns
                    // that exception for the whole collector.
                    GRList.Add(G.ID, G);
                  }
                  else if (GTypNr == 1000)
                  {
                    // PLMASTER devices take no bus address and no area or site.
                    G = new Gerät_PLMASTER(BK, GID, GTypNr, GVersion, GSerienNr, GN, GB);
                    G.Konfig_Version = GKonfigVersion;
                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    BK.GRList.Add(G);
                    GRList.Add(G.ID, G);
                  }
                  else if (GTypNr >= 2000 && GTypNr < 2500)
                  {
                    // M-Bus uses the same rule as P-NET: a device that matches its coupler's type
                    // gets address 0, and the others need BusAdr.
                    if (BK.TypNr != GTypNr)
                    {
                      IdStr = NR.GetAttribute("BusAdr");
                      if (!Byte.TryParse(IdStr, out GAdr))
                        return new GRReadException(string.Format(FRAKONET_System_Res.BKReadException, DS.ID));
                    }
                    else
                      GAdr = 0;

                    G = new Gerät_MBUS(BK, GID, GTypNr, GVersion, GSerienNr, GAdr, GN, GB);
                    G.Konfig_Version = GKonfigVersion;
                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    BK.GRList.Add(G);
                    GRList.Add(G.ID, G);
                  }
                  else if (GTypNr >= 2500 && GTypNr < 3500)
                  {
                    if (BK.TypNr != GTypNr)
                    {
                      IdStr = NR.GetAttribute("BusAdr");
                      if (!Byte.TryParse(IdStr, out GAdr))
                        return new GRReadException(string.Format(FRAKONET_System_Res.BKReadException, DS.ID));
                    }
                    else
                      GAdr = 0;

                    G = new Gerät_MODBUS(BK, GID, GTypNr, GVersion, GSerienNr, GAdr, GN, GB);
                    G.Konfig_Version = GKonfigVersion;
                    // Area and site are set on Modbus devices only for types 3000..3075.
                    if (GTypNr >= 3000 && GTypNr <= 3075)
                    {
                      G.Bereich = GBereich;
                      G.Standort = GStandort;
                    }

                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    BK.GRList.Add(G);
                    GRList.Add(G.ID, G);
                  }
                  else if (GTypNr >= 4000 && GTypNr < 4250)
                  {
                    // EIB devices are built without a bus address.
                    G = new Gerät_EIBNK1(BK, GID, GTypNr, GVersion, GSerienNr, GN, GB);
                    G.Konfig_Version = GKonfigVersion;
                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    BK.GRList.Add(G);
                    GRList.Add(G.ID, G);
                  }
                  else
                  {
                    // Reached for types 10100..10349 and 12000, the only ranges GRisSupported
                    // accepts that the branches above do not cover.
                    G = new Gerät_NotPNET(BK, GID, GTypNr, GVersion, GSerienNr, GN, GB);
                    G.Konfig_Version = GKonfigVersion;
                    if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                      return x;
                    BK.GRList.Add(G);
                    GRList.Add(G.ID, G);
                  }

                  // Aktiv is applied only after the device has read its data points and sits in
                  // both lists.
                  if (G != null)
                    G.Aktiv = GAktiv;
                }
              }
            }
          }
        }

        // Virtuelle Geräte: Liste der aktiven Kanäle und damit von GRspez_Infos vom Client bzw. EMIS-Telegramm
        if (ReadFromLastReadWriteDir)
        {
          // This third pass runs only for the LASTREADWRITE copy; a DS.XML read from the collector
          // directory never fills GRspez_DPInfoList.
          NR = new XmlNodeReader(xdoc);
          while (NR.Read())
          {
            if (NR.NodeType == XmlNodeType.Element)
            {
              if ((NR.Name == "ZUSTANDSKANAELE") || (NR.Name == "ALARMKANAELE") || (NR.Name == "ZAEHLKANAELE") || (NR.Name == "ANALOGKANAELE"))
              {
                // Each child of a channel-group element is one channel, and the device it names is
                // resolved through GRList.
                while (NR.Read() && (NR.NodeType != XmlNodeType.EndElement))
                {
                  Exception x;
                  // State and alarm channels carry three data-point attributes; counter and analog
                  // channels carry two, a historical one and a current one.
                  if (NR.Name == "KA_ZU")
                  {
                    // Each channel attribute is applied in turn; the first failure skips the rest
                    // of that channel and the error is dropped, so one bad channel never aborts
                    // the read.
                    if ((x = UpdateDP(DS, NR, GRList, "DP_ANZSCHALTG")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_PROZEIN")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_AKTUELL")) != null) continue;
                  }
                  else if (NR.Name == "KA_AL")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_ANZSCHALTG")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_PROZEIN")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_AKTUELL")) != null) continue;
                  }
                  else if (NR.Name == "KA_ZA")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_HISTORISCH")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_AKTUELL")) != null) continue;
                  }
                  else if (NR.Name == "KA_AN")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_HISTORISCH")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_AKTUELL")) != null) continue;
                  }
                }
              }
            }
          }
        }

        return null;

      }
      catch (Exception e)
      {
        return e;
      }

    }

    //-------------------------------------------------------------------------
    private Exception UpdateDP(Datensammler DS, XmlNodeReader R, SortedList<UInt16, Gerät> GRs, String Attribute)
    //-------------------------------------------------------------------------
    {
      UInt16 GID, DPID;

      // The null-conditional keeps a missing GERAET attribute from throwing: TryParse gets null,
      // returns false, and a KAReadException is returned.
      String IdStr = R.GetAttribute("GERAET")?.Replace("GR", String.Empty);
      if (!UInt16.TryParse(IdStr, out GID))
        return new KAReadException(string.Format(FRAKONET_System_Res.KAReadException, DS.ID));

      // The device must have been supported and read in this collector's device pass; skipped or
      // unsupported devices are not in GRs.
      if (!GRs.Keys.Contains(GID))
        return new KAReadException(string.Format(FRAKONET_System_Res.KAReadExceptionDeviceNotFound, DS.ID, GID));

      Gerät G = GRs[GID];

      // The attribute name comes from the caller; for example, DP_PROZEIN="DP17" gives data point
      // 17.
      IdStr = R.GetAttribute(Attribute)?.Replace("DP", String.Empty);
      if (!UInt16.TryParse(IdStr, out DPID))
        return new KAReadException(string.Format(FRAKONET_System_Res.KAReadException, DS.ID));

      // The data point must exist in the list that ReadDatenpunkte filled for this device.
      if (!G.DP.DPList.Keys.Contains(DPID))
        return new KAReadException(string.Format(FRAKONET_System_Res.KAReadExceptionDPNotFound, DS.ID, DPID, GID));

      DP_Base DP = G.DP.DPList[DPID];
      // A GRspez_DPInfo is created only the first time a data point is referenced; later channels
      // reuse it.
      if (!G.GRspez_DPInfoList.ContainsKey(DPID))
      {
        // IM VDS werden die Objekte einmal angelegt (durch die DPs), mehrere Felder werden je nach Anzahl der Kanäle gesetzt
        G.GRspez_DPInfoList.Add(DPID, new GRspez_DPInfo());
      }
      // Counts how many channels use this data point; the info object is shared, so later channels
      // overwrite the text fields.
      G.GRspez_DPInfoList[DPID].Aktiv++;
      

      // Kanalname is taken as given and is null when NAME is missing, unlike the fields below that
      // fall back to a default.
      G.GRspez_DPInfoList[DPID].Kanalname = R.GetAttribute("NAME");

      IdStr = R.GetAttribute("BEREICH");
      if (!String.IsNullOrEmpty(IdStr))
        G.GRspez_DPInfoList[DPID].Bereich = IdStr;
      else
        G.GRspez_DPInfoList[DPID].Bereich = FRAKONET_System_Res.NotDefined;
      IdStr = R.GetAttribute("MEDIUM");
      if (!String.IsNullOrEmpty(IdStr))
        G.GRspez_DPInfoList[DPID].Medium = IdStr;
      else
        G.GRspez_DPInfoList[DPID].Medium = FRAKONET_System_Res.NotDefined;
      IdStr = R.GetAttribute("STANDORT");
      if (!String.IsNullOrEmpty(IdStr))
        G.GRspez_DPInfoList[DPID].Standort = IdStr;
      else
        G.GRspez_DPInfoList[DPID].Standort = FRAKONET_System_Res.NotDefined;
      // A missing remark becomes an empty string, not the NotDefined text used for area, medium
      // and site.
      IdStr = R.GetAttribute("BEMERKUNG");
      if (!String.IsNullOrEmpty(IdStr))
        G.GRspez_DPInfoList[DPID].Bemerkung = IdStr;
      else
        G.GRspez_DPInfoList[DPID].Bemerkung = string.Empty;

      return null;
    }

    //-------------------------------------------------------------------------
    private Exception Read_VDSXML(Datensammler DS, Boolean ReadFromLastReadWriteDir)
    //-------------------------------------------------------------------------
    {
      String IdStr;
      UInt16 GID, GVersion, GTypNr;
      UInt32 GSerienNr;
      String GN, GB;
      Boolean GAktiv;
      Byte GAdr;

      String SP = FTools.GetSystempfad();

      String DSpath;
      // The same path Get_DSXML_Path would return for this collector and flag.
      if (ReadFromLastReadWriteDir)
        DSpath = SP + "DS\\DS" + DS.ID + "\\LASTREADWRITE\\DS.XML";
      else
        DSpath = SP + "DS\\DS" + DS.ID + "\\DS.XML";

      SortedList<UInt16, Gerät> GRList = new SortedList<ushort, Gerät>();

      // As in Read_DSXML, the DTD copy result is not checked.
      CheckAndCopyDSDTDinLastReadWrite(DS);

      try
      {
        XmlDocument xdoc = new XmlDocument();
        XmlReaderSettings xrs = new XmlReaderSettings();
        xrs.IgnoreWhitespace = true;
        xrs.IgnoreComments = true;
        xrs.ProhibitDtd = false;
        xrs.ValidationType = ValidationType.None;
        using (XmlReader read = XmlReader.Create(DSpath, xrs))
        {
          xdoc.Load(read);
        }

        XmlNodeReader NR = new XmlNodeReader(xdoc);

        while (NR.Read())
        {
          if (NR.NodeType == XmlNodeType.Element)
          {
            // A virtual collector has no coupler elements; one virtual coupler with ID 1 is
            // created here, and Konfig_Version is not read.
            if (NR.Name == "DS")
            {
              DS.Name = NR.GetAttribute("Name");
              DS.Description = NR.GetAttribute("Beschreibung");

              Buskoppler BK = new Buskoppler(DS, new BKID(DS.ID, 1), BuskopplerTyp.VIRTUAL, String.Empty, FRAKONET_System_Res.BK_Virtuell, String.Empty);
              DS.BKList.Add(BK);
            }
          }
        }

        // Der XmlNodeReader wird neu angelegt, damit wieder ab Position 0 gelesen wird
        NR = new XmlNodeReader(xdoc);
        while (NR.Read())
        {
          if (NR.NodeType == XmlNodeType.Element)
          {
            if (NR.Name == "GERAETE")
            {
              while (NR.Read() && (NR.NodeType != XmlNodeType.EndElement))
              {
                if (NR.Name == "GR")
                {
                  IdStr = NR.GetAttribute("ID").Replace("GR", String.Empty);
                  if (!UInt16.TryParse(IdStr, out GID))
                    return new GRReadException(string.Format(FRAKONET_System_Res.GRReadException, DS.ID));

                  IdStr = NR.GetAttribute("Typ");
                  if (!UInt16.TryParse(IdStr, out GTypNr))
                    return new GRReadException(string.Format(FRAKONET_System_Res.GRReadException, DS.ID));

                  // Every virtual device hangs on coupler 1, so if the DS element is missing, the
                  // first device ends the collector with BKNotFoundException.
                  UInt16 systembusid = 1;
                  Buskoppler BK = Buskoppler.Find(new BKID(DS.ID, systembusid), DS.BKList);
                  if (BK == null)
                    return new BKNotFoundException(string.Format(FRAKONET_System_Res.BKNotFoundException, systembusid, GID));

                  GN = NR.GetAttribute("Name");
                  GB = NR.GetAttribute("Beschreibung");
                  IdStr = NR.GetAttribute("Version");
                  if (!UInt16.TryParse(IdStr, out GVersion))
                    GVersion = 0;
                  IdStr = NR.GetAttribute("SerienNr");
                  if (!UInt32.TryParse(IdStr, out GSerienNr))
                    GSerienNr = 0;
                  // A missing or unparsable ImportTyp gives 0, which then requires a VGR
                  // connection file below.
                  IdStr = NR.GetAttribute("ImportTyp");
                  Byte GImportTyp;
                  if (!Byte.TryParse(IdStr, out GImportTyp))
                    GImportTyp = 0;
                  // Unlike real devices, BusAdr is optional here and defaults to 0.
                  IdStr = NR.GetAttribute("BusAdr");
                  if (!Byte.TryParse(IdStr, out GAdr))
                    GAdr = 0;

                  IdStr = NR.GetAttribute("FirstImport");
                  UInt32 GFirstImport;
                  // Without a FirstImport attribute, a fixed start time converted to the 1980 time
                  // format is used.
                  if (!UInt32.TryParse(IdStr, out GFirstImport))
                    GFirstImport = swtools.TimeToTime1980(new DateTime(2012, 01, 01, 6, 0, 0));

                  IdStr = NR.GetAttribute("Intervall");
                  UInt32 GImportIntervall;
                  // Without an Intervall attribute, the interval defaults to 24.
                  if (!UInt32.TryParse(IdStr, out GImportIntervall))
                    GImportIntervall = 24;

                  IdStr = NR.GetAttribute("Aktiv");
                  UInt32 u_32;
                  if (UInt32.TryParse(IdStr, out u_32) && u_32 != 0)
                    GAktiv = true;
                  else
                    GAktiv = false;

                  String GVS;
                  DeviceTreeSource RDt;
                  // Import types 0 and 1 need a VGR connection file with content; higher types use
                  // none.
                  if (GImportTyp < 2)
                  {
                    // For example, collector 3 and device 8 read SP + "DS\DS3\VGR8.CON".
                    String path = SP + "DS\\DS" + DS.ID.ToString() + "\\VGR" + GID.ToString() + ".CON";
                    GVS = FRAKOCOM.ConnectionFile.Read(path);
                    if (GVS == String.Empty)
                      return new GRConnectionStrReadException(string.Format(FRAKONET_System_Res.GRConnectionStrReadException, path));
                  }
                  else
                    GVS = String.Empty;

                  RDt = ReadFromLastReadWriteDir?DeviceTreeSource.FRAKONET_System_DsXmlFromDsLastReadWriteDir: DeviceTreeSource.FRAKONET_System_DsXmlFromDsDir;
                  Gerät G = new Gerät_Virtual(BK, GID, GTypNr, GVersion, GSerienNr, GAdr, GImportTyp, GFirstImport, GImportIntervall, GVS, GN, GB);
                  // Here Aktiv is set before the data points are read, whereas Read_DSXML sets it
                  // afterwards.
                  G.Aktiv = GAktiv;

                  Exception x;
                  // A failed data-point read ends the collector before the device is added to
                  // either list.
                  if ((x = G.ReadDatenpunkte(ReadDsXmlFromLastReadWriteDir, RDt)) != null)
                    return x;
                  BK.GRList.Add(G);
                  GRList.Add(G.ID, G);
                }
              }
            }
          }
        }

        // Virtuelle Geräte: Liste der aktiven Kanäle und damit von GRspez_Infos vom Client bzw. EMIS-Telegramm
        if (ReadFromLastReadWriteDir)
        {
          // Channels are resolved through this method's own GRList, which holds only the virtual
          // devices read just above.
          NR = new XmlNodeReader(xdoc);
          while (NR.Read())
          {
            if (NR.NodeType == XmlNodeType.Element)
            {
              if ((NR.Name == "ZUSTANDSKANAELE") || (NR.Name == "ALARMKANAELE") || (NR.Name == "ZAEHLKANAELE") || (NR.Name == "ANALOGKANAELE"))
              {
                while (NR.Read() && (NR.NodeType != XmlNodeType.EndElement))
                {
                  Exception x;
                  // Virtual collectors take no DP_AKTUELL point, unlike Read_DSXML.
                  if (NR.Name == "KA_ZU")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_ANZSCHALTG")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_PROZEIN")) != null) continue;
                  }
                  else if (NR.Name == "KA_AL")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_ANZSCHALTG")) != null) continue;
                    if ((x = UpdateDP(DS, NR, GRList, "DP_PROZEIN")) != null) continue;
                  }
                  else if (NR.Name == "KA_ZA")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_HISTORISCH")) != null) continue;
                  }
                  else if (NR.Name == "KA_AN")
                  {
                    if ((x = UpdateDP(DS, NR, GRList, "DP_HISTORISCH")) != null) continue;
                  }
                }
              }
            }
          }
        }

        return null;

      }
      catch (Exception e)
      {
        return e;
      }
    }
  }
}
