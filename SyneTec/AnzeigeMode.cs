namespace SyneTec
{
    /// <summary>
    /// How the status bar shows a text: as an error, neutral, or as success.
    /// </summary>
    public enum AnzeigeMode
    {
        ERROR,
        NEUTRAL,
        OK
    }
}
