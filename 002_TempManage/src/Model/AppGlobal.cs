namespace TempManage.Model
{
    /// <summary>
    /// Values shared by the whole program.
    /// </summary>
    public static class AppGlobal
    {
        /// <summary>
        /// A reading or limit that is not there (TerminalData's default, -1000).
        /// </summary>
        public const double InvalidateNumber = -1000;
    }
}
