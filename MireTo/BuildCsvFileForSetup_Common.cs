namespace MireTo
{
    /// <summary>
    /// Values of OpcClientController.BuildCsvFileForSetup. A request N above 1 makes N-1 extra read
    /// rounds, counting down to IsBuilding, when the setup CSV file is written; then it is Done.
    /// </summary>
    public static class BuildCsvFileForSetup_Common
    {
        public const int Done = 0;
        public const int IsBuilding = 1;
    }
}
