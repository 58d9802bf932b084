using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Dalrilor.Runtime;

namespace Dalrilor.WebDriver.Tests.WebDriver
{
    /// <summary>
    /// The server started in-process as <see cref="Program"/> starts it (WebDriverRunner and
    /// Startup), on a free port, with its settings and data in a new folder and the two device
    /// providers disabled. Tests that start it share the xunit collection of the test-log tests,
    /// because Startup sets the static test-log database path and front-end switch.
    /// </summary>
    internal sealed class WebDriverHost : IDisposable
    {
        public const string Collection = "TestLogContext.DatabasePath";

        private readonly WebDriverRunner runner;

        public WebDriverHost(string settings = "\"FrontendEnabled\": true, \"CommandTemplatesPath\": \"Commands.json\"")
        {
            this.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(this.Folder);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            this.ConfigPath = Path.Combine(this.Folder, "appsettings.json");
            File.WriteAllText(this.ConfigPath, $"{{ \"WebDriverUrl\": \"http://127.0.0.1:{port}/\", \"LocalAppData\": \"{this.Folder}\", \"DeveloperDiskDir\": \"DeveloperDisks\", " +
                $"\"DisabledDeviceProviders\": [ \"{DeviceProviderIds.AndroidDeviceProviderId}\", \"{DeviceProviderIds.iOSDeviceProviderId}\" ], {settings} }}");
            this.Settings = new ConfigSettings(this.ConfigPath);
            this.runner = new WebDriverRunner(this.Settings);
            this.runner.Start();
            this.Client = new HttpClient { BaseAddress = new Uri(this.runner.Url) };
        }

        public string Folder { get; }

        public string ConfigPath { get; }

        public ConfigSettings Settings { get; }

        public HttpClient Client { get; }

        /// <summary>
        /// A multipart form: a part with a file name is a file, one without is a form field.
        /// </summary>
        public static MultipartFormDataContent Form(params (string Name, string FileName, byte[] Data)[] parts)
        {
            var form = new MultipartFormDataContent();
            foreach (var (name, fileName, data) in parts)
            {
                if (fileName == null)
                {
                    form.Add(new ByteArrayContent(data), name);
                }
                else
                {
                    form.Add(new ByteArrayContent(data), name, fileName);
                }
            }

            return form;
        }

        public void Dispose()
        {
            this.Client.Dispose();
            this.runner.Dispose();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(this.Folder, true);
        }
    }
}
