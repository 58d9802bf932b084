using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Dalrilor.Common.Licensing
{
    /// <summary>
    /// Calculates the identifier of this machine, which a licence request names.
    /// </summary>
    public static class ComputerId
    {
        /// <summary>
        /// The files in which Linux keeps the identifier of the machine.
        /// </summary>
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        /// <summary>
        /// Calculates the identifier of this machine: a hash of the machine name and, where the
        /// system keeps one, its machine identifier.
        /// </summary>
        /// <returns>The identifier, as 32 hexadecimal digits.</returns>
        public static string CalculateComputerId()
        {
            string identity = Environment.MachineName;

            foreach (string file in MachineIdFiles)
            {
                if (File.Exists(file))
                {
                    identity += "/" + File.ReadAllText(file).Trim();
                    break;
                }
            }

            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(identity));
            return Convert.ToHexString(hash, 0, 16);
        }
    }
}
