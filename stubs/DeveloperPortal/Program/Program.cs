// Starts the developer portal stand-in with one account and prints its address and the
// NSCRAPE_HOST_MAP value that points the portal client at it, until the process is stopped.
using System;
using System.Linq;
using System.Threading;

namespace DeveloperPortal
{
    /// <summary>
    /// The entry point of the stand-in.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Serves the portal: <c>DeveloperPortal [account] [password]</c>.
        /// </summary>
        /// <param name="args">The account name and password (default user@example.com, secret).</param>
        public static void Main(string[] args)
        {
            string account = args.Length > 0 ? args[0] : "user@example.com";
            string password = args.Length > 1 ? args[1] : "secret";

            using (var portal = new PortalStandIn())
            {
                portal.AddAccount(account, password, "Stand", "In");
                Console.WriteLine($"developer portal stand-in on {portal.Address} for {account}");
                Console.WriteLine("NSCRAPE_HOST_MAP=" + string.Join(";", PortalStandIn.Hosts.Select(host => $"{host}={portal.Address}")));

                var stopped = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => stopped.Set();
                stopped.Wait();
            }
        }
    }
}
