/*
 * Builds bus-specific transfer requests from system requests and moves values between a request's
 * typed value and the request's raw byte buffer. CreateAuftrag picks the request class from the
 * device type, links the request and system request to each other and to the data point, and for
 * writes fills the buffer at once through SetValueFromAuftrag. After a transfer,
 * GetValueFromAuftrag decodes the buffer back into the system request by its kind (double, bool,
 * string, data block, EMIS). Block data on PNET devices moves in chunks of at most 56 bytes,
 * tracked through PosNext, Anzahl and the request Offset by GetAnzahl and
 * GetNextDataOffestAndSetAnzahl.
 */
using FRAKONET_Tools;
using System;
using System.Collections.Generic;
using System.Text;

namespace SWCOM
{
    public static class Controller_GR
    {
        /// <summary>
        /// Largest number of bytes one PNET data request carries; longer SysAuftrag_Data buffers
        /// are split into chunks of this size.
        /// </summary>
        private const int PNET_BlockLänge = 56;

        /// <summary>
        /// Returns the new request, or null when the device type is not handled, the data point ID
        /// is not in the device's list (status left unchanged), or the request kind is not
        /// supported on that bus (status set to ErrAuftragNotSupported). SA.Auftrag, SA.DP and the
        /// request's Obj are set before any write fill, because the Set methods read both
        /// SA.Auftrag and SA.DP.
        /// </summary>
        public static FRAKOCOM.Auftrag CreateAuftrag(SysAuftrag SA, Gerät GR)
        {
            FRAKOCOM.Auftrag _a;
            FRAKOCOM.eRW _irw = FRAKOCOM.eRW.Read;
            // Only WriteOnce becomes a write; ReadOnce, ReadCyclic and every other type become a
            // read.
            switch (SA.Typ)
            {
                case AuftragsTyp.WriteOnce: _irw = FRAKOCOM.eRW.WriteOnce; break;
                case AuftragsTyp.ReadOnce: _irw = FRAKOCOM.eRW.Read; break;
                case AuftragsTyp.ReadCyclic: _irw = FRAKOCOM.eRW.Read; break;
                default: _irw = FRAKOCOM.eRW.Read; break;
            }

            // EMIS requests are built from their command alone, with no device or data point
            // lookup, and their payload is copied into the request whatever the request type.
            if (SA is SysAuftrag_EMIS)
            {
                _a = new FRAKOCOM.Auftrag_EMIS((SA as SysAuftrag_EMIS).Befehl);
                _a.Timeout = SA.Timeout;
                SA.Auftrag = _a;
                _a.Obj = SA;
                SetValueFromAuftrag(SA);

                return _a;
            }


            if (GR is Gerät_PNET)
            {
                Gerät_PNET _gr = GR as Gerät_PNET;
                if (GR.DP.DPList.ContainsKey(SA.ID.DP) == false) return null;
                DP_PNET _dp = GR.DP[SA.ID.DP] as DP_PNET;

                // Block requests take the first chunk here; later chunks are advanced by
                // GetNextDataOffestAndSetAnzahl.
                if (SA is SysAuftrag_Data)
                {
                    SysAuftrag_Data _sad = (SysAuftrag_Data)SA;
                    // Without a caller buffer the read length comes from the data point length.
                    if (_sad.Data == null) { _sad.LengthToRead = _dp.Länge; }
                    _sad.PosNext = 0;
                    // GetAnzahl reads SAD.Data.Length and PosNext, so PosNext is reset first.
                    // Example: a 130-byte buffer gives a first chunk of 56 bytes.
                    _sad.Anzahl = Controller_GR.GetAnzahl(_sad, GR);

                    ushort _offset;
                    // An explicit offset from 0 to 65534 overrides the data point offset; e.g.
                    // Offset -1 or 70000 falls back to _dp.Offset.
                    if (_sad.Offset >= 0 && _sad.Offset < UInt16.MaxValue) _offset = (ushort)_sad.Offset;
                    else _offset = _dp.Offset;

                    // The chunk size is cast to byte; with chunks capped at 56 bytes it stays in
                    // range.
                    _a = new FRAKOCOM.Auftrag_PNET(_gr.BusAdr, _dp.SWNr, _offset, (byte)_sad.Anzahl, _irw);
                }
                else
                {
                    // Single values use the full data point length at its configured offset.
                    _a = new FRAKOCOM.Auftrag_PNET(_gr.BusAdr, _dp.SWNr, _dp.Offset, (byte)_dp.Länge, _irw);
                }

                _a.Timeout = SA.Timeout;
                SA.Auftrag = _a;
                _a.Obj = SA;
                SA.DP = _dp;
                // Writes fill the buffer right after it is created, so the request goes out
                // already carrying the value.
                if (SA.Typ == AuftragsTyp.WriteOnce)
                {
                    SetValueFromAuftrag(SA);
                }

                return _a;
            }

            if (GR is Gerät_MODBUS)
            {
                // MODBUS rejects only block requests here; string and EMIS requests pass this
                // check.
                if(SA is SysAuftrag_Data == true)
                {
                    SA.Status = AuftragsStatus.ErrAuftragNotSupported;
                    return null;
                }


                Gerät_MODBUS _gr = GR as Gerät_MODBUS;
                if (GR.DP.DPList.ContainsKey(SA.ID.DP) == false) return null;
                DP_MODBUS _dp = GR.DP[SA.ID.DP] as DP_MODBUS;
                

                _a = new FRAKOCOM.Auftrag_MODBUS((byte)_gr.BK.ID.BK, _gr.BusAdr, _dp.FuncCode, _dp.Adr, _dp.Länge);

                _a.RW = _irw;
                _a.Timeout = SA.Timeout;
                SA.Auftrag = _a;
                _a.Obj = SA;
                SA.DP = _dp;
                if (SA.Typ == AuftragsTyp.WriteOnce)
                {
                    // SetValueFromAuftrag accepts only PNET and EMIS requests, so a MODBUS write
                    // ends with ErrWriteWirdBeiDiesemBusNichtUnterstützt stored in SA.Status while
                    // the request is still returned.
                    SetValueFromAuftrag(SA);
                }

                return _a;
            }

            if (GR is Gerät_MBUS)
            {
                if (((SA is SysAuftrag_Data == true) || (SA is SysAuftrag_String == true)))
                {
                    SA.Status = AuftragsStatus.ErrAuftragNotSupported;
                    return null;
                }

                Gerät_MBUS _gr = GR as Gerät_MBUS;
                if (GR.DP.DPList.ContainsKey(SA.ID.DP) == false) return null;
                DP_MBUS _dp = GR.DP[SA.ID.DP] as DP_MBUS;
                

                // The last argument is a fixed byte passed to the MBUS request; the data point is
                // not used to build it.
                _a = new FRAKOCOM.Auftrag_MBUS((byte)_gr.BK.ID.BK, _gr.BusAdr, 0x82);
                _a.Timeout = SA.Timeout;
                // A zero timeout is replaced with 20 seconds, unlike the other buses, which copy
                // the timeout as it is.
                if (_a.Timeout.TotalMilliseconds == 0) _a.Timeout = new TimeSpan(0, 0, 20);
                _a.RW = _irw;

                SA.Auftrag = _a;
                SA.MinReadWriteIntervall = new TimeSpan(0, 0, 30); //für MBUS gilt minimal 30 sek zwischen lese vorgängen
                _a.Obj = SA;
                SA.DP = _dp;
                if (SA.Typ == AuftragsTyp.WriteOnce)
                {
                    SetValueFromAuftrag(SA);
                }

                return _a;
            }

            if (GR is Gerät_EIBNK1)
            {
                if (((SA is SysAuftrag_Data == true) || (SA is SysAuftrag_String == true)))
                {
                    SA.Status = AuftragsStatus.ErrAuftragNotSupported;
                    return null;
                }

                Gerät_EIBNK1 _gr = GR as Gerät_EIBNK1;
                if (GR.DP.DPList.ContainsKey(SA.ID.DP) == false) return null;
                DP_EIBNK1 _dp = GR.DP[SA.ID.DP] as DP_EIBNK1;


                // The EIB request is addressed by bus coupler, channel and EIB type from the data
                // point rather than by the device's bus address.
                _a = new FRAKOCOM.Auftrag_EIBNK1((byte)_gr.BK.ID.BK, _dp.NK1Kanal, _dp.EIB_Type);
                _a.Timeout = SA.Timeout; 
                _a.RW = _irw;

                SA.Auftrag = _a;
                _a.Obj = SA;
                SA.DP = _dp;
                if (SA.Typ == AuftragsTyp.WriteOnce)
                {
                    SetValueFromAuftrag(SA);
                }

                return _a;
            }

            return null;
        }

        /// <summary>
        /// Decodes a finished request into the system request and returns the status. Any exception
        /// during decoding, such as reading past a short buffer, is caught and reported as
        /// ErrFalscheDatenlaenge in iStat.
        /// </summary>
        public static AuftragsStatus GetValueFromAuftrag(SysAuftrag SA)
        {
            try
            {
                if (SA is SysAuftrag_Double)
                {
                    //Daten im Speicher schon gelesen...
                    return Controller_GR.GetDoubleFromAuftrag(SA);
                }

                if (SA is SysAuftrag_Bool)
                {
                    // Bool reads are refused for MBUS requests.
                    if(SA.Auftrag is FRAKOCOM.Auftrag_MBUS)
                    {
                        SA.Status = AuftragsStatus.ErrReadBoolWirdBeiDiesemBusNichtUnterstützt;
                        return SA.Status;
                    }

                    return Controller_GR.GetBoolFromAuftrag(SA);
                }

                if (SA is SysAuftrag_String)
                {
                    // String reads are refused for MBUS and EIBNK1 requests.
                    if ((SA.Auftrag is FRAKOCOM.Auftrag_MBUS == true) || (SA.Auftrag is FRAKOCOM.Auftrag_EIBNK1 == true))
                    {
                        SA.Status = AuftragsStatus.ErrReadStringWirdBeiDiesemBusNichtUnterstützt;
                        return SA.Status;
                    }

                    return Controller_GR.GetStringFromAuftrag(SA);
                }

                if (SA is SysAuftrag_Data)
                {
                    // Block data reads are handled only for PNET requests.
                    if (SA.Auftrag is FRAKOCOM.Auftrag_PNET == false)
                    {
                        SA.Status = AuftragsStatus.ErrReadDataWirdBeiDiesemBusNichtUnterstützt;
                        return SA.Status;
                    }

                    return Controller_GR.GetDataFromAuftrag(SA as SysAuftrag_Data);
                }

                if (SA is SysAuftrag_EMIS)
                {
                    return Controller_GR.GetEMISDataFromAuftrag(SA as SysAuftrag_EMIS);
                }

                // Kinds not matched above are reported in iStat rather than Status.
                SA.iStat = AuftragsStatus.ErrUnbekannterAuftragstyp;
                return SA.iStat;
            }
            catch (Exception)
            {
                SA.iStat = AuftragsStatus.ErrFalscheDatenlaenge;
                return SA.iStat;
            }
        }

        /// <summary>
        /// Fills the outgoing buffer from the system request's value. Only PNET and EMIS requests
        /// can be written; every other bus gets an error status before the kind is looked at.
        /// Unlike GetValueFromAuftrag, it does not catch exceptions, so conversion overflows from
        /// the Set helpers reach the caller.
        /// </summary>
        public static AuftragsStatus SetValueFromAuftrag(SysAuftrag SA)
        {
            if ((SA.Auftrag is FRAKOCOM.Auftrag_PNET == false) && (SA.Auftrag is FRAKOCOM.Auftrag_EMIS == false))
            {
                SA.Status = AuftragsStatus.ErrWriteWirdBeiDiesemBusNichtUnterstützt;
                return SA.Status;
            }

            if (SA is SysAuftrag_Double)
            {
                return Controller_GR.SetDoubleFromAuftrag(SA);
            }

            if (SA is SysAuftrag_Bool)
            {
                return Controller_GR.SetBoolFromAuftrag(SA);
            }

            if (SA is SysAuftrag_String)
            {
                return Controller_GR.SetStringFromAuftrag(SA);
            }

            if (SA is SysAuftrag_Data)
            {
                return Controller_GR.SetDataFromAuftrag(SA as SysAuftrag_Data);
            }

            if (SA is SysAuftrag_EMIS)
            {
                return Controller_GR.SetEMISDataFromAuftrag(SA as SysAuftrag_EMIS);
            }

            return AuftragsStatus.ErrUnbekannterAuftragstyp;

        }

        /// <summary>
        /// Copies the received chunk into SA.Data at PosNext, so successive chunks build up the
        /// whole buffer. Returns ErrKeinAuftrag when the request is not a PNET request.
        /// </summary>
        public static AuftragsStatus GetDataFromAuftrag(SysAuftrag_Data SA)
        {
            FRAKOCOM.Auftrag_PNET _a = SA.Auftrag as FRAKOCOM.Auftrag_PNET;
            if (_a != null)
            {
                _a.Daten.CopyTo(SA.Data, SA.PosNext);
                return AuftragsStatus.OK;
            }

            return AuftragsStatus.ErrKeinAuftrag;
        }

        /// <summary>
        /// Copies Anzahl bytes from SA.Data at PosNext to the start of the request buffer. Example:
        /// PosNext 56 and Anzahl 56 send bytes 56 to 111.
        /// </summary>
        public static AuftragsStatus SetDataFromAuftrag(SysAuftrag_Data SA)
        {
            FRAKOCOM.Auftrag_PNET _a = SA.Auftrag as FRAKOCOM.Auftrag_PNET;
            Array.Copy(SA.Data, SA.PosNext, _a.Daten, 0, SA.Anzahl);
            return AuftragsStatus.OK;
        }

        /// <summary>
        /// Replaces SA.Data with a fresh copy of the received EMIS bytes; a missing request or
        /// empty response gives ErrKeinAuftrag and leaves SA.Data as it was.
        /// </summary>
        public static AuftragsStatus GetEMISDataFromAuftrag(SysAuftrag_EMIS SA)
        {
            FRAKOCOM.Auftrag_EMIS _a = SA.Auftrag as FRAKOCOM.Auftrag_EMIS;
            if ((_a != null) && (_a.Daten != null))
            {
                SA.Data = new byte[_a.Daten.Length];
                _a.Daten.CopyTo(SA.Data, 0);
                return AuftragsStatus.OK;
            }

            return AuftragsStatus.ErrKeinAuftrag;
        }

        /// <summary>
        /// Gives the request its own copy of the payload; with SA.Data null the request buffer is
        /// left as created and OK is still returned.
        /// </summary>
        private static AuftragsStatus SetEMISDataFromAuftrag(SysAuftrag_EMIS SA)
        {
            FRAKOCOM.Auftrag_EMIS _a = SA.Auftrag as FRAKOCOM.Auftrag_EMIS;
            if (SA.Data != null)
            {
                _a.Daten = new byte[SA.Data.Length];
                Array.Copy(SA.Data, 0, _a.Daten, 0, SA.Data.Length);
            }
            return AuftragsStatus.OK;
        }
        
        /// <summary>
        /// Only data points of type STRING are decoded; the isASCII flag chooses the character
        /// encoding passed to rString.
        /// </summary>
        public static AuftragsStatus GetStringFromAuftrag(SysAuftrag SA)
        {
            if(SA is SysAuftrag_String == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_String SAS = SA as SysAuftrag_String;
            FRAKOCOM.Auftrag _a = SA.Auftrag;

            switch (SA.DP.Type)
            {
                case DataType.STRING:
                    SAS.Value = _a.rString(SAS.isASCII);
                    break;
                // A mismatched data point type clears the value so no earlier string stays behind.
                default:
                    SAS.Value = string.Empty;
                    SAS.Status = AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
                    return SAS.Status;
            }

            return AuftragsStatus.OK;
        }

        /// <summary>
        /// Writes the string at buffer offset 0 for STRING data points; any other type clears the
        /// system request's value and sets an error status.
        /// </summary>
        public static AuftragsStatus SetStringFromAuftrag(SysAuftrag SA)
        {
            if (SA is SysAuftrag_String == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_String SAS = SA as SysAuftrag_String;
            FRAKOCOM.Auftrag _a = SA.Auftrag;

            switch (SA.DP.Type)
            {
                case DataType.STRING:
                    _a.wString(SAS.Value, 0, SAS.isASCII);
                    break;
                default:
                    SAS.Value = string.Empty;
                    SAS.Status = AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
                    return SAS.Status;
            }

            return AuftragsStatus.OK;
        }

        /// <summary>
        /// MBUS responses go to a record parser; every other bus uses the common type decoder. The
        /// method returns SAdouble.Status, so a successful decode returns whatever status was
        /// already stored, not a fresh OK.
        /// </summary>
        public static AuftragsStatus GetDoubleFromAuftrag(SysAuftrag SA)
        {
            if (SA is SysAuftrag_Double == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_Double SAdouble = SA as SysAuftrag_Double;

            if (SAdouble.Auftrag is FRAKOCOM.Auftrag_MBUS)
            {
                return GetDataFromMBusAuftrag_0x81(SAdouble);
            } 
            else
            {
                double _v = Get_Double_From_AllDataTypes(SAdouble.DP, SAdouble.Auftrag);
                // NaN from the decoder marks an unsupported data point type; Value is then left
                // unchanged.
                if (double.IsNaN(_v) == true) SAdouble.Status = AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
                else SAdouble.Value = _v;
            }
            return SAdouble.Status;
        }

        /// <summary>
        /// Parses the MBUS response as a 16-byte header followed by Anzahl records of 32 bytes
        /// each, read in the host byte order by BitConverter. Header: ID at 0, four ASCII maker
        /// bytes at 4, then version, medium, status, address and record count at bytes 8 to 12.
        /// </summary>
        private static AuftragsStatus GetDataFromMBusAuftrag_0x81(SysAuftrag_Double SAd)
        {
            MBUS_Rec _mb = new MBUS_Rec();
            byte[] _d = SAd.Auftrag.Daten;
            AuftragsStatus _s = AuftragsStatus.OK;
            _mb.ID = BitConverter.ToInt32(_d, 0);
            _mb.Hersteller = Encoding.ASCII.GetString(_d, 4, 4);
            _mb.Version = _d[8];
            _mb.Medium = _d[9];
            _mb.Status = _d[10];
            _mb.Adresse = _d[11];
            _mb.Anzahl = _d[12];

            _mb.MWs.Clear();

            // Example: Anzahl 2 gives records at offsets 16 and 48, and the loop stops at 80. The
            // buffer length is not checked, so a short buffer throws into GetValueFromAuftrag's
            // catch.
            for (int _i = 16; _i < 16 + (_mb.Anzahl * 32); _i += 32)
            {
                MBUS_MW_Rec _mw = new MBUS_MW_Rec();
                _mw.Pos = BitConverter.ToUInt16(_d, _i);
                _mw.Datenart = _d[_i + 2];
                // Type 0 is a double and type 1 an Int32, both at record offset 4; every other
                // type gives NaN and sets the returned status to ErrTypNrWirdNichtUnterstützt.
                switch (_mw.Datenart)
                {
                    case 0:
                        _mw.Wert = BitConverter.ToDouble(_d, _i + 4);
                        break;
                    case 1:
                        _mw.Wert = BitConverter.ToInt32(_d, _i + 4);
                        break;
                    case 2:
                        _mw.Wert = Double.NaN;
                        _s = AuftragsStatus.ErrTypNrWirdNichtUnterstützt;
                        break;
                    case 3:
                        _mw.Wert = Double.NaN;
                        _s = AuftragsStatus.ErrTypNrWirdNichtUnterstützt;
                        break;
                    case 4:
                        _mw.Wert = Double.NaN;
                        _s = AuftragsStatus.ErrTypNrWirdNichtUnterstützt;
                        break;
                    default:
                        _mw.Wert = Double.NaN;
                        _s = AuftragsStatus.ErrTypNrWirdNichtUnterstützt;
                        break;
                }
                // Memory number, tariff and description follow the value at record offsets 12, 20
                // and 24.
                _mw.Speichernummer = BitConverter.ToDouble(_d, _i + 12);
                _mw.Tarif = BitConverter.ToInt32(_d, _i + 20);
                _mw.Beschreibung = GarnenoData.getBytes(_d, _i + 24, 4, false);
                // The last four bytes of the record, at offsets 28 to 31, hold function, unit and
                // two code bytes.
                _mw.Funktion = _d[_i + 28];
                _mw.Einheit = _d[_i + 29];
                _mw.Code_F = _d[_i + 30];
                _mw.Code_E = _d[_i + 31];
                _mb.MWs.Add(_mw);

                //prüfen ob es ein DP mit dieser position gibt.
                DP_MBUS _dp_mbus = SAd.DP as DP_MBUS;

                // Only the record whose Pos equals the data point's Pos changes the system
                // request. Example: Wert 12.5 and Mul 1000 give Value 12500. The returned _s still
                // reports an unsupported type in any record, even when the matching record decoded
                // correctly.
                if(_mw.Pos == _dp_mbus.Pos)
                {
                    if (!Double.IsNaN(_mw.Wert))
                    {
                        SAd.Value = _mw.Wert * _dp_mbus.Mul;
                    }
                    else
                    {
                        SAd.Status = _s;
                    }

                }
            }

            return _s;
        }

        /// <summary>
        /// Encodes Value through the common type encoder; a failing status is stored in SA.Status
        /// as well as being returned, while OK leaves the stored status untouched.
        /// </summary>
        public static AuftragsStatus SetDoubleFromAuftrag(SysAuftrag SA)
        {
            if (SA is SysAuftrag_Double == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_Double SAdouble = SA as SysAuftrag_Double;
            AuftragsStatus _status = Set_Double_To_AllDataTypes(SAdouble.DP, SAdouble.Auftrag, SAdouble.Value);
            if (_status != AuftragsStatus.OK) SAdouble.Status = _status;

            return _status;
        }

        /// <summary>
        /// BIT0 to BIT7 test one bit of byte 0 (e.g. BIT3 with byte 0x0C gives true); BOOL and BYTE
        /// are true for any non-zero byte 0. Mul is not applied, unlike the double decoder.
        /// </summary>
        public static AuftragsStatus GetBoolFromAuftrag(SysAuftrag SA)
        {
            if (SA is SysAuftrag_Bool == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_Bool SAB = SA as SysAuftrag_Bool;
            FRAKOCOM.Auftrag _a = SA.Auftrag;

            switch (SA.DP.Type)
            {
                case DataType.BIT0: SAB.Value = (_a.rByte(0x00) & 0x01) > 0 ? true : false; break;
                case DataType.BIT1: SAB.Value = (_a.rByte(0x00) & 0x02) > 0 ? true : false; break;
                case DataType.BIT2: SAB.Value = (_a.rByte(0x00) & 0x04) > 0 ? true : false; break;
                case DataType.BIT3: SAB.Value = (_a.rByte(0x00) & 0x08) > 0 ? true : false; break;
                case DataType.BIT4: SAB.Value = (_a.rByte(0x00) & 0x10) > 0 ? true : false; break;
                case DataType.BIT5: SAB.Value = (_a.rByte(0x00) & 0x20) > 0 ? true : false; break;
                case DataType.BIT6: SAB.Value = (_a.rByte(0x00) & 0x40) > 0 ? true : false; break;
                case DataType.BIT7: SAB.Value = (_a.rByte(0x00) & 0x80) > 0 ? true : false; break;
                case DataType.BOOL: SAB.Value = _a.rByte(0x00) == 0 ? false : true; break;
                case DataType.BYTE: SAB.Value = _a.rByte(0x00) == 0 ? false : true; break;
                default:
                    SAB.Value = false;
                    SAB.Status = AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
                    return SAB.Status;
            }

            return AuftragsStatus.OK; 
        }

        /// <summary>
        /// Single bits cannot be written because only whole bytes are written; BOOL and BYTE write
        /// 0xFF for true and 0x00 for false to byte 0. The bit types return their error without
        /// storing it in Status.
        /// </summary>
        public static AuftragsStatus SetBoolFromAuftrag(SysAuftrag SA)
        {
            if (SA is SysAuftrag_Bool == false)
            {
                SA.Status = AuftragsStatus.ErrFalscherSysAuftragstyp;
                return SA.Status;
            }

            SysAuftrag_Bool SAB = SA as SysAuftrag_Bool;
            FRAKOCOM.Auftrag _a = SA.Auftrag;

            switch (SA.DP.Type)
            {
                case DataType.BIT0: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT1: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT2: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT3: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT4: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT5: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT6: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT7: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;

                case DataType.BOOL:
                    if (SAB.Value)
                        _a.wByte(0xFF, 0);
                    else
                        _a.wByte(0x00, 0);
                    break;

                case DataType.BYTE:
                    if (SAB.Value)
                        _a.wByte(0xFF, 0);
                    else
                        _a.wByte(0x00, 0);
                    break;

                default:
                    SAB.Status = AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
                    return SAB.Status;
            }

            return AuftragsStatus.OK;
        }

        /// <summary>
        /// Reads the raw value at offset 0 of the buffer and multiplies it by Mul. Example: WORD
        /// 2300 with Mul 0.1 gives 230. Returns NaN for types it does not handle, which callers
        /// treat as a type mismatch.
        /// </summary>
        private static double Get_Double_From_AllDataTypes(DP_Base DP, FRAKOCOM.Auftrag A)
        {
            double AusWert = 0;
            switch (DP.Type)
            {
                case DataType.BYTE: AusWert = A.rByte(0x00) * DP.Mul; break;
                case DataType.WORD: AusWert = A.rUInt16(0x00) * DP.Mul; break;
                case DataType.LWORD: AusWert = A.rUInt32(0x00) * DP.Mul; break;

                // The casts turn the unsigned reads into signed values; e.g. INT16 raw 0xFFFE
                // gives -2, times Mul.
                case DataType.INT8: AusWert = ((sbyte)A.rByte(0x00)) * DP.Mul; break;
                case DataType.INT16: AusWert = ((Int16)A.rUInt16(0x00)) * DP.Mul; break;
                // The 40-bit, 48-bit and 64-bit types are read as byte arrays and widened to Int64
                // by the FTools helpers before scaling; BY40, BY48 and BY64 decode the same way as
                // the INT types.
                case DataType.INT40: AusWert = Convert.ToDouble(FTools.Int40ToInt64(A.rBytes(0x00, 0x05, false))) * DP.Mul; break;
                case DataType.INT48: AusWert = Convert.ToDouble(FTools.Int48ToInt64(A.rBytes(0x00, 0x06, false))) * DP.Mul; break;
                case DataType.INT64: AusWert = Convert.ToDouble(BitConverter.ToInt64(A.rBytes(0x00, 0x08, false), 0x00)) * DP.Mul; break;
                case DataType.INT32: AusWert = ((Int32)A.rUInt32(0x00)) * DP.Mul; break;
                case DataType.BY40: AusWert = Convert.ToDouble(FTools.Int40ToInt64(A.rBytes(0x00, 0x05, false))) * DP.Mul; break;
                case DataType.BY48: AusWert = Convert.ToDouble(FTools.Int48ToInt64(A.rBytes(0x00, 0x06, false))) * DP.Mul; break;
                case DataType.BY64: AusWert = Convert.ToDouble(BitConverter.ToInt64(A.rBytes(0x00, 0x08, false), 0x00)) * DP.Mul; break;

                case DataType.SINGLE: AusWert = A.rSingle(0x00) * DP.Mul; break;
                case DataType.DOUBLE: AusWert = A.rDouble(0x00) * DP.Mul; break;

                case DataType.COSBYTE: AusWert = A.rByte(0x00) * DP.Mul; break;
                case DataType.COSINT: AusWert = ((Int16)A.rUInt16(0x00)) * DP.Mul; break;
                case DataType.COSSING: AusWert = A.rSingle(0x00) * DP.Mul; break;
                case DataType.EML48: AusWert = Convert.ToDouble(FTools.EML48ToInt64(A.rBytes(0, 6, false))) * DP.Mul; break;

                // Bit and BOOL types give 0 or 1 and ignore the size of Mul; a negative Mul only
                // inverts the result, e.g. a set bit with Mul -1 gives 0.
                case DataType.BIT0: AusWert = ((A.rByte(0x00) & 0x01) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT1: AusWert = ((A.rByte(0x00) & 0x02) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT2: AusWert = ((A.rByte(0x00) & 0x04) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT3: AusWert = ((A.rByte(0x00) & 0x08) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT4: AusWert = ((A.rByte(0x00) & 0x10) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT5: AusWert = ((A.rByte(0x00) & 0x20) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT6: AusWert = ((A.rByte(0x00) & 0x40) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BIT7: AusWert = ((A.rByte(0x00) & 0x80) > 0 ? 1 : 0); if (DP.Mul < 0) AusWert = 1 - AusWert; break;
                case DataType.BOOL: AusWert = ((A.rByte(0x00) == 0 ? 0 : 1)); if (DP.Mul < 0) AusWert = 1 - AusWert; break;


                default: AusWert = Double.NaN; break;
            }
            return AusWert;
        }

        /// <summary>
        /// Reverses Get_Double_From_AllDataTypes by dividing Value by Mul and writing at offset 0.
        /// Convert rounds to the nearest integer (ties to even) and throws OverflowException when
        /// the result does not fit. Example: BYTE with Value 230 and Mul 0.1 gives 2300, which
        /// throws, while WORD takes it.
        /// </summary>
        private static AuftragsStatus Set_Double_To_AllDataTypes(DP_Base DP, FRAKOCOM.Auftrag A, double Value)
        {
            switch (DP.Type)
            {
                case DataType.BYTE: A.wByte(Convert.ToByte(Value / DP.Mul), 0x00); break;
                case DataType.WORD: A.wUInt16(Convert.ToUInt16(Value / DP.Mul), 0x00); break;
                case DataType.LWORD: A.wUInt32(Convert.ToUInt32(Value / DP.Mul), 0x00); break;

                // Signed results go through the signed Convert range check and are then
                // reinterpreted as unsigned bits; e.g. INT16 -2 writes 0xFFFE.
                case DataType.INT8: A.wByte((byte)Convert.ToSByte(Value / DP.Mul), 0x00); break;
                case DataType.INT16: A.wUInt16((ushort)Convert.ToInt16(Value / DP.Mul), 0x00); break;
                case DataType.INT40: A.wBytes(FTools.Int64ToInt40(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;
                case DataType.INT48: A.wBytes(FTools.Int64ToInt48(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;
                case DataType.INT64: A.wBytes(BitConverter.GetBytes(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;
                case DataType.INT32: A.wUInt32((uint)Convert.ToInt32(Value / DP.Mul), 0x00); break;
                case DataType.BY40: A.wBytes(FTools.Int64ToInt40(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;
                case DataType.BY48: A.wBytes(FTools.Int64ToInt48(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;
                // BY64 converts through UInt64, so negative values throw here while INT64 accepts
                // them.
                case DataType.BY64: A.wBytes(BitConverter.GetBytes(Convert.ToUInt64(Value / DP.Mul)), 0x00, false); break;

                case DataType.SINGLE: A.wSingle(Convert.ToSingle(Value / DP.Mul), 0x00); break;
                case DataType.DOUBLE: A.wDouble(Value / DP.Mul, 0x00); break;

                case DataType.COSBYTE: A.wByte(Convert.ToByte(Value / DP.Mul), 0x00); break;
                // Like the read side, COSINT is signed.
                case DataType.COSINT: A.wUInt16((ushort)Convert.ToInt16(Value / DP.Mul), 0x00); break;
                case DataType.COSSING: A.wSingle(Convert.ToSingle(Value / DP.Mul), 0x00); break;
                case DataType.EML48: A.wBytes(FTools.Int64ToEML48(Convert.ToInt64(Value / DP.Mul)), 0x00, false); break;


                case DataType.BIT0:  return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT1: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT2: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT3: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT4:  return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT5:  return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT6:  return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;
                case DataType.BIT7: return AuftragsStatus.ErrDatentypKannNichtGeschriebenWerden;

                // Any value with magnitude 0.5 or more counts as true, so -0.7 writes 0xFF when
                // Mul is not negative. A negative Mul inverts this, matching the read side.
                case DataType.BOOL:
                    if (DP.Mul >= 0)
                    {
                        if (Math.Abs(Value) >= 0.5) A.wByte(0xFF, 0x00);
                        else A.wByte(0x00, 0x00);
                    }
                    else
                    {
                        if (Math.Abs(Value) >= 0.5) A.wByte(0x00, 0x00);
                        else A.wByte(0xFF, 0x00);
                    }
                    break;

                default:
                    return AuftragsStatus.ErrDatentypPasstNichtZumAuftrag;
            }

            return AuftragsStatus.OK;
        }

        /// <summary>
        /// Negative request statuses are passed on as the same integer value in AuftragsStatus; the
        /// four known non-negative states are mapped by name and any other value becomes Unbekannt.
        /// </summary>
        public static AuftragsStatus GetSysAuftragsStatusFrom_Status(FRAKOCOM.eStatus Stat)
        {
            try
            {
                if ((int)Stat < 0) return (AuftragsStatus)(int)Stat;

                switch (Stat)
                {
                    case FRAKOCOM.eStatus.OK: return AuftragsStatus.OK;
                    case FRAKOCOM.eStatus.NichtGesendet: return AuftragsStatus.Nochnichtgesendet;
                    case FRAKOCOM.eStatus.InArbeit: return AuftragsStatus.InArbeit;
                    case FRAKOCOM.eStatus.Fertig: return AuftragsStatus.Fertig;
                    default: return AuftragsStatus.Unbekannt;
                }


            }
            catch (Exception)
            {
                return AuftragsStatus.ErrAuftragLiefertFehlerstatus;
            }
        }

        /// <summary>
        /// Gives the size of the next chunk starting at PosNext: a full block while more than 56
        /// bytes remain, otherwise the remainder. Example for 130 bytes: PosNext 0 gives 56, 56
        /// gives 56, 112 gives 18, and 130 gives 0. Non-PNET devices give -1.
        /// </summary>
        public static int GetAnzahl(SysAuftrag_Data SAD, Gerät GR)
        {
            if (GR is Gerät_PNET)
            {
                int _gesamtlänge = SAD.Data.Length;
                //Anzahl bestimmen

                if ((SAD.PosNext) + PNET_BlockLänge < _gesamtlänge)
                {
                    return PNET_BlockLänge;
                }
                return _gesamtlänge - SAD.PosNext;
            }

            //Fehler wird eigentlich nie prozessiert:
            return -1; //Dann wars wohl nichts mit PNET
        }

        /// <summary>
        /// Advances to the next chunk after one has been handled. The order matters: PosNext moves
        /// by the chunk size computed at the old position, the request offset moves by the old
        /// Anzahl, and only then is the new Anzahl computed and given to the request. Example: 130
        /// bytes at PosNext 112 moves to 130, and Anzahl becomes 0 when the buffer is done.
        /// </summary>
        public static AuftragsStatus GetNextDataOffestAndSetAnzahl(SysAuftrag_Data SAD, Gerät GR)
        {
            if (GR is Gerät_PNET)
            {
                if (SAD.Auftrag != null)
                {
                    SAD.PosNext += Controller_GR.GetAnzahl(SAD,GR);
                    (SAD.Auftrag as FRAKOCOM.Auftrag_PNET).Offset += (ushort)SAD.Anzahl;

                    //Anzahl bestimmen
                    SAD.Anzahl = Controller_GR.GetAnzahl(SAD, GR);

                    (SAD.Auftrag as FRAKOCOM.Auftrag_PNET).AnzahlToReadWrite = (ushort)SAD.Anzahl;

                    return AuftragsStatus.OK;
                }
                return AuftragsStatus.ErrKeinAuftrag;
            }

            return AuftragsStatus.ErrUnbekanntesGerät;
            
        }

        /// <summary>
        /// Copies name, serial number, version and type number from the device info onto the PNET
        /// device.
        /// </summary>
        public static void GetGRPNETpropertiesFromGeräteInfo(GeräteInfo GI, ref Gerät_PNET GR)
        {
            GR.Name = GI.Gerätename;
            GR.SerienNr = GI.SerNr;
            GR.Version = GI.Version;
            GR.TypNr = GI.Gerätetyp;
        }
    }

    /// <summary>
    /// Holds one parsed MBUS response: header fields from bytes 0 to 12 and one entry per 32-byte
    /// record.
    /// </summary>
    public class MBUS_Rec
    {
        public int ID;
        public string Hersteller;
        public byte Version;
        public byte Medium;
        public byte Status;
        public byte Adresse;
        /// <summary>
        /// Record count taken from byte 12; it sets how many 32-byte records the parser reads.
        /// </summary>
        public byte Anzahl;
        /// <summary>
        /// Created empty in the constructor and cleared again before each parse.
        /// </summary>
        public List<MBUS_MW_Rec> MWs;

        public MBUS_Rec()
        {
            MWs = new List<MBUS_MW_Rec>();
        }
    }

    /// <summary>
    /// One 32-byte MBUS record; field offsets are relative to the record start.
    /// </summary>
    public class MBUS_MW_Rec
    {
        /// <summary>
        /// Compared with DP_MBUS.Pos to find the record that supplies the data point's value.
        /// </summary>
        public UInt16 Pos;
        /// <summary>
        /// Selects how Wert is decoded: 0 is a double, 1 an Int32, and anything else leaves Wert as
        /// NaN.
        /// </summary>
        public byte Datenart;
        public double Wert;
        public double Speichernummer;
        public Int32 Tarif;
        /// <summary>
        /// Starts as four zero bytes; the parser replaces the whole array with the result of
        /// GarnenoData.getBytes.
        /// </summary>
        public byte[] Beschreibung = new byte[4];
        public byte Funktion;
        public byte Einheit;
        public byte Code_F;
        public byte Code_E;
    }
}
