// Stand-in for the PInvoke.Shell32 package (namespace PInvoke): the shell32 function the project
// calls. Windows only.
namespace PInvoke
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// shell32.dll functions.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// Splits a command line into arguments by the Windows rules. The array and its strings are
        /// one allocation, freed with LocalFree; null on failure.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern unsafe char** CommandLineToArgvW(string lpCmdLine, out int pNumArgs);
    }
}
