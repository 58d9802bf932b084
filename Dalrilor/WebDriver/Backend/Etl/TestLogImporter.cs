/*
 * Reads a TestLog XML document and stores it as a TestLog row with its entries, entry properties,
 * application, device and operating system through a TestLogContext. The stream and string
 * overloads only load the XML, and the overloads without a context open a new TestLogContext that
 * is disposed after the import; all of them end in Import(XDocument, TestLogContext). That method
 * reuses Application, Device and OperatingSystem rows that already match on their composite keys
 * and calls SaveChanges once at the end, so an exception while reading the XML leaves the changes
 * unsaved.
 */
using Microsoft.EntityFrameworkCore;
using Dalrilor.WebDriver.Backend.Dal;
using Dalrilor.WebDriver.Backend.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Dalrilor.WebDriver.Backend.Etl
{
    /// <summary>
    /// Imports test log XML files.
    /// </summary>
    public static class TestLogImporter
    {
        /// <summary>
        /// Import the specified TestLog stream.
        /// </summary>
        /// <param name="stream">
        /// A stream containing the contents of the TestLog.xml file.</param>
        public static void Import(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // Loads the whole stream into memory; Import(XDocument) then supplies a context of its
            // own.
            TestLogImporter.Import(XDocument.Load(stream));
        }

        /// <summary>
        /// Import the specified TestLog stream.
        /// </summary>
        /// <param name="stream">
        /// A stream containing the contents of the TestLog.xml file.</param>
        /// <param name="context">
        /// A <see cref="TestLogContext"/> in which to create the test log.
        /// </param>
        public static void Import(Stream stream, TestLogContext context)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }

            // The caller owns the context and it is not disposed here; TestLogRepo.Import uses
            // this overload.
            TestLogImporter.Import(XDocument.Load(stream), context);

        }

        /// <summary>
        /// Import the specified TestLog file.
        /// </summary>
        /// <param name="data">A string containing the test log XML data.</param>
        public static void Import(string data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // XDocument.Parse throws XmlException when the text is not well-formed XML.
            TestLogImporter.Import(XDocument.Parse(data));
        }

        /// <summary>
        /// Imports the specified TestLog document.
        /// </summary>
        /// <param name="document">The <see cref="XDocument"/> containing the TestLog to import.</param>
        public static void Import(XDocument document)
        {
            // A context built without options gets its database from OnConfiguring, so
            // TestLogContext.DatabasePath must already be set.
            using (TestLogContext context = new TestLogContext())
            {
                TestLogImporter.Import(document, context);
            }
        }

        /// <summary>
        /// Imports the specified TestLog document.
        /// </summary>
        /// <param name="document">The <see cref="XDocument"/> containing the TestLog to import.</param>
        /// <param name="context">The context in which to save the TestLog information.</param>
        public static void Import(XDocument document, TestLogContext context)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            TestLog testLog = new TestLog();

            // The root element must be named TestLog, otherwise documentElement is null when its
            // attributes are read.
            XElement documentElement = document.Element("TestLog");
            testLog.Name = (string)documentElement.Attribute("TestName");
            // A missing or unrecognised Outcome becomes TestOutcome.Unknown; both "Passed" and "6"
            // parse to Passed.
            testLog.Outcome = TryGetEnum<TestOutcome>(documentElement.Attribute("Outcome"), TestOutcome.Unknown);
            // Started must use the round-trip "O" format; if the attribute is missing, the cast
            // yields null and ParseExact throws.
            testLog.Started = DateTime.ParseExact((string)documentElement.Attribute("Started"), "O", CultureInfo.InvariantCulture);

            string applicationId = (string)documentElement.Attribute("ApplicationId");
            string applicationVersion = (string)documentElement.Attribute("ApplicationVersion");

            // ID and Version form the Application key, so at most one row can match; reusing it
            // avoids inserting the same key again.
            Application existingApplication = context.Applications.SingleOrDefault(a => a.ID == applicationId && a.Version == applicationVersion);
            if (existingApplication != null)
            {
                testLog.Application = existingApplication;
            }
            else
            {
                testLog.Application.ID = applicationId;
                testLog.Application.Version = applicationVersion;
                testLog.Application.File = (string)documentElement.Attribute("ApplicationFile");
                // The explicit int conversion throws when ApplicationSize is missing or is not an
                // integer.
                testLog.Application.FileSize = (int)documentElement.Attribute("ApplicationSize");
            }

            string deviceProvider = (string)documentElement.Attribute("DeviceProvider");
            string deviceSerialNumber = (string)documentElement.Attribute("DeviceSerialNumber");

            // Devices are keyed on Provider together with SerialNumber.
            Device existingDevice = context.Devices.SingleOrDefault(
                d => d.Provider == deviceProvider
                    && d.SerialNumber == deviceSerialNumber);

            if (existingDevice != null)
            {
                testLog.Device = existingDevice;
            }
            else
            {
                testLog.Device.Provider = deviceProvider;
                testLog.Device.SerialNumber = deviceSerialNumber;
                testLog.Device.Name = (string)documentElement.Attribute("DeviceName");
                // Missing model and manufacturer fall back to "Unknown", while a missing
                // DeviceName stays null.
                testLog.Device.Model = (string)documentElement.Attribute("DeviceModel") ?? "Unknown";
                testLog.Device.Manufacturer = (string)documentElement.Attribute("DeviceManufacturer") ?? "Unknown";
                // With no default given, a missing or unknown CPU type becomes default(CpuType).
                testLog.Device.CpuType = TryGetEnum<Dalrilor.Primitives.CpuType>(documentElement.Attribute("DeviceCpuType"));
                ScreenResolution resolution = ScreenResolution.Parse((string)documentElement.Attribute("DeviceScreenResolution"));
                testLog.Device.ScreenHeight = resolution.Height;
                testLog.Device.ScreenWidth = resolution.Width;
            }

            string osName = (string)documentElement.Attribute("OperatingSystemName");
            string osVersion = (string)documentElement.Attribute("OperatingSystemVersion");

            // Operating systems are keyed on Name together with Version.
            Models.OperatingSystem existingOperatingSystem = context.OperatingSystems.SingleOrDefault(
                os => os.Name == osName && os.Version == osVersion);

            if (existingOperatingSystem != null)
            {
                testLog.OperatingSystem = existingOperatingSystem;
            }
            else
            {
                // Re-reads the same attributes as osName and osVersion, so the values are
                // identical.
                testLog.OperatingSystem.Name = (string)documentElement.Attribute("OperatingSystemName");
                testLog.OperatingSystem.Version = (string)documentElement.Attribute("OperatingSystemVersion"); ;
            }

            // Write the test log to the database
            context.TestLogs.Add(testLog);

            // A log with no TestLogEntry elements is still saved, with no entries.
            foreach (XElement testLogEntryElement in documentElement.Elements("TestLogEntry"))
            {
                // Duration uses the "g" format, so "0:00:01.5" is 1.5 seconds. Success is set to
                // true for every entry whatever the XML holds, and missing child elements give
                // null strings.
                TestLogEntry testLogEntry = new TestLogEntry()
                {
                    Duration = TimeSpan.ParseExact((string)testLogEntryElement.Element("Duration"), "g", CultureInfo.InvariantCulture),
                    Header = (string)testLogEntryElement.Element("Header"),
                    Screenshot = TestLogImporter.GetScreenshot((string)testLogEntryElement.Element("Screenshot")),
                    Success = true,
                    Timestamp = DateTime.ParseExact((string)testLogEntryElement.Element("Timestamp"), "O", CultureInfo.InvariantCulture),
                    Type = (string)testLogEntryElement.Element("Type"),
                    Widget = (string)testLogEntryElement.Element("Widget"),
                    TestLog = testLog
                };

                // HasScreenshot is true only when a Screenshot element was present.
                testLogEntry.HasScreenshot = (testLogEntry.Screenshot != null);

                // Each entry needs a Properties element, even an empty one, because Element
                // returns null when it is absent.
                foreach (XElement property in testLogEntryElement.Element("Properties").Elements("Property"))
                {
                    // Properties are keyed by their entry together with Name, and the navigation
                    // lets the entry's key be filled in at save time.
                    context.TestLogEntryProperties.Add(new TestLogEntryProperty()
                    {
                        Name = (string)property.Attribute("name"),
                        Value = (string)property.Attribute("value"),
                        TestLogEntry = testLogEntry
                    });
                }

                // The TestLog navigation links each entry to the new log, so its foreign key is
                // set when the changes are saved.
                context.TestLogEntries.Add(testLogEntry);
            }

            // A single SaveChanges inserts the log, any new lookup rows, the entries and the
            // properties together.
            context.SaveChanges();
        }

        private static byte[] GetScreenshot(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Drops the first 22 characters, the length of the PNG data URL prefix, without
            // checking what they are. A shorter value throws ArgumentOutOfRangeException, and
            // invalid base64 throws FormatException.
            return System.Convert.FromBase64String(value.Substring("data:image/png;base64,".Length));
        }

        private static T TryGetEnum<T>(XAttribute attribute, T defaultValue = default(T))
            where T : struct
        {
            // A missing attribute casts to null, which TryParse rejects, so defaultValue is
            // returned.
            if (!Enum.TryParse((string)attribute, out T result))
            {
                return defaultValue;
            }

            return result;
        }
    }
}
