using System.Collections.Generic;

namespace Dalrilor.Common
{
    /// <summary>
    /// Lists the processes running on this machine.
    /// </summary>
    public interface IRunningProcessEnumerator
    {
        /// <summary>
        /// Lists the running processes with the given name.
        /// </summary>
        /// <param name="name">
        /// The name of the processes, without a path or extension.
        /// </param>
        /// <returns>
        /// The processes, with their command lines where the system gives them.
        /// </returns>
        IEnumerable<RunningProcess> List(string name);
    }
}
