namespace FRAKONET_Tools
{
    public static partial class FTools
    {
        /// <summary>
        /// The program folder (value PROGRAMDIR of the same key), ending with a backslash; "" when
        /// it is missing.
        /// </summary>
        public static string GetProgrammpfad()
        {
            return GetRegistryPath("PROGRAMDIR");
        }
    }
}
