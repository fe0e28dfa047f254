/*
 * Defines the data point types for the individual bus systems, each tied to a measuring point in
 * the owning DPLIST. Every overriding ReadLine first runs DP_Base.ReadLine on the line and passes
 * any result other than DPReadOK straight back. Only after that does it look up its MPID in
 * DPList.MPList and copy the protocol address fields and the shared Type, Mul, MulId, AddId and
 * Art values from that measuring point. The measuring point list must therefore be filled before
 * data point lines are read; otherwise each override returns HasNoMP. DP_NotPNET adds nothing to
 * the base class.
 */
using System;
using FRAKONET_Tools;

namespace SWCOM
{
    public class DP_PNET : DP_Base
    {
        public ushort SWNr
        {
            get;
            set;
        }

        public ushort Offset
        {
            get;
            set;
        }

        public ushort Länge
        {
            get;
            set;
        }

        public DP_PNET(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Returns DPReadOK only when the base parse succeeds and a measuring point with this MPID
        /// exists. After a successful call, Type, Mul, MulId, AddId and Art equal those of that
        /// measuring point.
        /// </summary>
        public override DPReadResult ReadLine(string s,bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;
            
            // TryGetValue keeps a missing measuring point from throwing. That case becomes HasNoMP
            // and leaves SWNr, Offset and Länge unchanged.
            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                // Assumes the entry under MPID is an MP_PNET, the point type that matches this
                // data point.
                MP_PNET MPPNET = mp as MP_PNET;
                SWNr = MPPNET.SWNr;
                Offset = MPPNET.Offset;
                Länge = MPPNET.Länge;
                Type = MPPNET.Type;
                Mul = MPPNET.Mul;
                MulId = MPPNET.MulId;
                AddId = MPPNET.AddId;
                Art = MPPNET.Art;
            }
            else
            {
                // The base parse has already passed at this point, so HasNoMP here means only that
                // the id is absent from MPList.
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;
        }
    }



    public class DP_MODBUS : DP_Base
    {
        public byte FuncCode
        {
            get;
            set;
        }

        public ushort Adr  // Start Adresse
        {
            get;
            set;
        }

        public ushort Länge
        {
            get;
            set;
        }

        public DP_MODBUS(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Follows the same sequence as DP_PNET. The function code, the start address Adr and Länge
        /// come from the matching MP_MODBUS.
        /// </summary>
        public override DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;
            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                MP_MODBUS MPMODBUS = mp as MP_MODBUS;
                FuncCode = MPMODBUS.FuncCode;
                Adr = MPMODBUS.Adr;
                Länge = MPMODBUS.Länge;
                Type = MPMODBUS.Type;
                Mul = MPMODBUS.Mul;
                MulId = MPMODBUS.MulId;
                AddId = MPMODBUS.AddId;
                Art = MPMODBUS.Art;
            }
            else
            {
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;

        }
    }



    public class DP_MBUS : DP_Base
    {

        /// <summary>
        /// Position im M-Bus Telegramm, ab dem auf F bzw. E getestet wird
        /// </summary>
        public ushort Pos
        {
            get;
            set;
        }


        /// <summary>
        /// prüft nach Code mit Bit 0 = Code F
        /// </summary>
        public byte Code_F
        {
            get;
            set;
        }

        /// <summary>
        /// prüft nach Code  mit Bit 0 = Code E
        /// </summary>
        public byte Code_E
        {
            get;
            set;
        }

        public DP_MBUS(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Copies the telegram position Pos and both test codes from the matching MP_MBUS, together
        /// with the shared fields.
        /// </summary>
        public override DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;
            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                MP_MBUS MPMBUS = mp as MP_MBUS;
                Pos = MPMBUS.Pos;
                Code_F = MPMBUS.Code_F;
                Code_E = MPMBUS.Code_E;
                Type = MPMBUS.Type;
                Mul = MPMBUS.Mul;
                MulId = MPMBUS.MulId;
                AddId = MPMBUS.AddId;
                Art = MPMBUS.Art;
            }
            else
            {
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;

        }
    }


    public class DP_EIBNK1 : DP_Base
    {

        /// <summary>
        /// Nummer des Kanals
        /// </summary>
        public byte NK1Kanal
        {
            get;
            set;
        }

        /// <summary>
        /// Bedeutung des EIB-Typs 'A'-Alarmmeldung, 'G'-Gruppenmeldung, 'S'-Störmeldung, 'V'-Vorwarnmelung, 'W'-Warnmeldung
        /// </summary>
        public char EIB_Type
        {
            get;
            set;
        }


        public DP_EIBNK1(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Takes the channel number and the EIB_Type letter from the matching MP_EIBNK1. A missing
        /// measuring point returns HasNoMP before any field is set.
        /// </summary>
        public override DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;

            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                MP_EIBNK1 MPEIBNK1 = mp as MP_EIBNK1;
                NK1Kanal = MPEIBNK1.NK1Kanal;
                EIB_Type = MPEIBNK1.EIB_Type;
                Type = MPEIBNK1.Type;
                Mul = MPEIBNK1.Mul;
                MulId = MPEIBNK1.MulId;
                AddId = MPEIBNK1.AddId;
                Art = MPEIBNK1.Art;
            }
            else
            {
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;
        }
    }


    public class DP_PLMASTER : DP_Base
    {
        public byte Block
        {
            get;
            set;
        }

        public uint Offset
        {
            get;
            set;
        }

        public uint Länge
        {
            get;
            set;
        }

        public DP_PLMASTER(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Copies Block, Offset and Länge from the MP_PLMASTER. Offset and Länge are uint here,
        /// wider than the ushort fields of DP_PNET.
        /// </summary>
        public override DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;
            
            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                MP_PLMASTER MPPLMASTER = mp as MP_PLMASTER;
                Block = MPPLMASTER.Block;
                Offset = MPPLMASTER.Offset;
                Länge = MPPLMASTER.Länge;
                Type = MPPLMASTER.Type;
                Mul = MPPLMASTER.Mul;
                MulId = MPPLMASTER.MulId;
                AddId = MPPLMASTER.AddId;
                Art = MPPLMASTER.Art;
            }
            else
            {
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;

        }
    }



    /// <summary>
    /// Overrides nothing, so ReadLine is DP_Base's own and no measuring point values are copied
    /// into it.
    /// </summary>
    public class DP_NotPNET : DP_Base
    {
        public DP_NotPNET(DPLIST DPList):base(DPList)
        { }
    }

    public class DP_Virtual : DP_Base
    {
        public ushort ChannelNo
        {
            get;
            set;
        }

        public ushort TypNo
        {
            get;
            set;
        }

        public byte IsDiff
        {
            get;
            set;
        }


        public DP_Virtual(DPLIST DPList):base(DPList)
        { }

        /// <summary>
        /// Copies ChannelNo, TypNo and IsDiff from the matching MP_Virtual. IsDiff stays a byte as
        /// stored and is not turned into a bool.
        /// </summary>
        public override DPReadResult ReadLine(string s, bool ReadAllDPs)
        {
            DPReadResult bs;
            if ((bs=base.ReadLine(s, ReadAllDPs)) != DPReadResult.DPReadOK)
                return bs;
            if (DPList.MPList.TryGetValue(MPID, out MP_Base mp))
            {
                MP_Virtual MPVIRTUAL = mp as MP_Virtual;
                ChannelNo = MPVIRTUAL.ChannelNo;
                TypNo = MPVIRTUAL.TypNo;
                IsDiff = MPVIRTUAL.IsDiff;
                Type = MPVIRTUAL.Type;
                Mul = MPVIRTUAL.Mul;
                MulId = MPVIRTUAL.MulId;
                AddId = MPVIRTUAL.AddId;
                Art = MPVIRTUAL.Art;
            }
            else
            {
                return DPReadResult.HasNoMP;
            }
            return DPReadResult.DPReadOK;
        }
    }
}
