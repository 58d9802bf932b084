/*
 * Reads the collected shell output as a boolean; any text other than true or false makes Success
 * throw.
 */
using SharpAdbClient;

namespace Dalrilor.Devices.Android
{
    internal class BoolReceiver : ConsoleOutputReceiver
    {
        public bool Success
        {
            get
            {
                return bool.Parse(this.ToString());
            }
        }
    }
}
