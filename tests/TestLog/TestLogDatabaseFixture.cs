/*
 * Gives each test its own SQLite test-log database. The constructor writes a settings file whose
 * only value is LocalAppData, pointing at a new temp folder, and registers and migrates the
 * database there. Dispose releases the services and removes the folder. Tests open repositories
 * through NewRepo and load logs through Import, using XML from the Xml and Entry helpers. Those
 * helpers fill every attribute the importer reads with fixed values, so only the test name,
 * serial, model and entries vary.
 */
using System;
using System.IO;
using System.Text;
using Dalrilor.WebDriver.Backend.Dal;
using Microsoft.Extensions.DependencyInjection;

namespace Dalrilor.WebDriver.Tests.TestLog
{
    /// <summary>
    /// A test-log database in a new SQLite file, registered and migrated as the server does it, and
    /// the test-log XML that the importer reads.
    /// </summary>
    internal sealed class TestLogDatabaseFixture : IDisposable
    {
        /// <summary>
        /// Base64 payload used as every screenshot; tests compare the stored bytes with its decoded
        /// form.
        /// </summary>
        public const string Png = "iVBORw0KGgo=";

        public TestLogDatabaseFixture()
        {
            this.Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(this.Folder);
            string file = Path.Combine(this.Folder, "appsettings.json");
            File.WriteAllText(file, "{ \"LocalAppData\": \"" + this.Folder.Replace("\\", "\\\\") + "\" }");
            this.Settings = new ConfigSettings(file);
            this.Services = new ServiceCollection().AddTestLogDatabase(this.Settings).BuildServiceProvider();
            // Migration runs before any repository is handed out, so the first Import finds the
            // tables.
            this.Services.MigrateTestLogDatabase();
        }

        public string Folder { get; }

        public ConfigSettings Settings { get; }

        public ServiceProvider Services { get; }

        /// <summary>
        /// Each call opens a new scope, so every repository gets its own context rather than one
        /// shared across calls.
        /// </summary>
        public ITestLogRepo NewRepo() => this.Services.CreateScope().ServiceProvider.GetRequiredService<ITestLogRepo>();

        public int Import(string xml)
        {
            using (var repo = this.NewRepo())
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                repo.Import(stream);
                // The highest TestLogId is taken as the ID of the log just imported.
                return System.Linq.Enumerable.Max(repo.Context.TestLogs, t => t.TestLogId);
            }
        }

        public static string Xml(string test = "Login", string serial = "SN1", string model = "Pixel 4", string entries = null)
        {
            // Doubled braces yield the literal {Width=1080, Height=1920}, which the importer turns
            // into screen width and height.
            return $@"<TestLog TestName=""{test}"" Outcome=""Passed"" Started=""2024-05-01T10:00:00.0000000Z""
    ApplicationId=""com.example.app"" ApplicationVersion=""1.2"" ApplicationFile=""app.apk"" ApplicationSize=""4096""
    DeviceProvider=""android"" DeviceSerialNumber=""{serial}"" DeviceName=""Phone {serial}"" DeviceModel=""{model}"" DeviceManufacturer=""Google""
    DeviceCpuType=""Arm64"" DeviceScreenResolution=""{{Width=1080, Height=1920}}"" OperatingSystemName=""Android"" OperatingSystemVersion=""10"">
  {entries ?? Entry("Tap Login", "2024-05-01T10:01:00.0000000Z", true) + Entry("Read title", "2024-05-01T10:02:30.0000000Z", false)}
</TestLog>";
        }

        public static string Entry(string header, string timestamp, bool screenshot, bool properties = true)
        {
            return $@"<TestLogEntry><Type>info</Type><Header>{header}</Header><Timestamp>{timestamp}</Timestamp><Duration>0:00:01.5</Duration>
    <Widget>id=login</Widget>{(screenshot ? "<Screenshot>data:image/png;base64," + Png + "</Screenshot>" : string.Empty)}
    {(properties ? @"<Properties><Property name=""x"" value=""10"" /><Property name=""y"" value=""20"" /></Properties>" : string.Empty)}</TestLogEntry>";
        }

        public void Dispose()
        {
            this.Services.Dispose();
            // Pooled SQLite connections can keep the database file open, so the pools are cleared
            // before the folder is deleted.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(this.Folder, true);
        }
    }
}
