namespace DataPreparerEdit
{
    // The colours of each screen's status bar, under the names that screen uses.
    public partial class DatapointSelectionControl
    {
        enum AnzeigeMode { eFehler, eWarnung, eInformation }
    }

    public partial class ManualInputControl
    {
        enum AnzeigeMode { Fehler, Normal, Information }
    }

    public partial class CounterCorrectionControl
    {
        enum AnzeigeMode { Error, Info, OK }
    }
}
