using Microsoft.EntityFrameworkCore;
using Dalrilor.WebDriver.Backend.Models;
using System;

namespace Dalrilor.WebDriver.Backend.Dal
{
    /// <summary>
    /// The context for test logs. Use this class to connect to a database containing test logs.
    /// </summary>
    public class TestLogContext : DbContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestLogContext"/> class.
        /// </summary>
        public TestLogContext()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestLogContext"/> class with
        /// the specified options.
        /// </summary>
        /// <param name="options">The options to use when connecting to the
        /// test log database.</param>
        public TestLogContext(DbContextOptions options) : base (options)
        {
        }

        /// <summary>
        /// Gets or sets the path of the SQLite database file which a context created without options
        /// uses. <see cref="TestLogDatabase.AddTestLogDatabase"/> sets it.
        /// </summary>
        public static string DatabasePath { get; set; }

        /// <summary>
        /// Gets or sets the test logs.
        /// </summary>
        public DbSet<TestLog> TestLogs { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TestLogEntry"/>.
        /// </summary>
        public DbSet<TestLogEntry> TestLogEntries { get; set; }

        /// <summary>
        /// Gets or sets the <see cref="TestLogEntryProperty"/>.
        /// </summary>
        public DbSet<TestLogEntryProperty> TestLogEntryProperties { get; set; }

        /// <summary>
        /// Gets or sets the application that was tested.
        /// </summary>
        public DbSet<Application> Applications { get; set; }

        /// <summary>
        /// Gets or sets the device on which the test log was performed.
        /// </summary>
        public DbSet<Device> Devices { get; set; }

        /// <summary>
        /// Gets or sets the operating system of the device on which the test log was performed.
        /// </summary>
        public DbSet<Models.OperatingSystem> OperatingSystems { get; set; }

        /// <inheritdoc/>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // A context created without options, as the importer and ResultsController do, opens
            // the same database file as the registered one.
            if (!optionsBuilder.IsConfigured && DatabasePath != null)
            {
                TestLogDatabase.UseTestLogDatabase(optionsBuilder, DatabasePath);
            }
        }

        /// <inheritdoc/>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Keys are declared with the fluent API because every entity below except TestLogEntry
            // uses a composite key.
            if (modelBuilder == null)
            {
                throw new ArgumentNullException(nameof(modelBuilder));
            }

            // Primary and foreign keys
            modelBuilder.Entity<TestLogEntryProperty>()
                .HasKey(t => new { t.TestLogEntry_ID, t.Name });

            // A device is identified by provider plus serial number, which is the pair the
            // importer uses to reuse devices.
            modelBuilder.Entity<Device>()
                .HasKey(t => new { t.Provider, t.SerialNumber });

            // Operating systems are unique per name and version. The importer reuses a row only on
            // an exact match of both.
            modelBuilder.Entity<Models.OperatingSystem>()
                .HasKey(t => new { t.Name, t.Version });

            // Application rows are unique per ID and version, so each version of an application is
            // stored separately.
            modelBuilder.Entity<Application>()
                .HasKey(t => new { t.ID, t.Version });
        }
    }
}
