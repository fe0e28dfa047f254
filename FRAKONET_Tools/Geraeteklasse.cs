namespace FRAKONET_Tools
{
    /// <summary>
    /// The class of a device, one for each device class of the communication library (Gerät_PNET,
    /// Gerät_PLMASTER, ...). FTools.GetGeräteKlasseFromTypNr gives it for a type number.
    /// </summary>
    public enum Geräteklasse
    {
        PNET = 0,
        PLMASTER,
        MBUS,
        MODBUS,
        EIBNK1,
        NotPNET
    }
}
