namespace Dalrilor.Common.Processes
{
    /// <summary>
    /// Defines which member pointed by the PEB_PROCESS_PARAMETERTS entry
    /// should be accessed.
    /// </summary>
    internal enum PebProcessParametersMember
    {
        /// <summary>
        /// Each value picks which string of the process parameters is read.
        /// </summary>
        CurrentDirectory,

        CommandLine
    } 
}
