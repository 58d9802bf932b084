/*
 * Records the database schema that EF Core migrations compare against the current TestLogContext
 * model to work out the next migration. The first pass declares each entity's columns, keys,
 * indexes and table name. The later passes, from the second TestLog block on, add the foreign keys
 * once every referenced entity type has been declared. Entities are named by string, so the
 * snapshot does not need the model classes to compile unchanged.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    /// <summary>
    /// Binds the snapshot to TestLogContext so the migrations tooling uses it for that context.
    /// </summary>
    [DbContext(typeof(TestLogContext))]
    internal class TestLogContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.0-rc2-20901");

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.Application", b =>
                {
                    b.Property<string>("ID")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Version")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("File")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<int>("FileSize");

                    // Composite key: the same ID may appear under several versions, but each (ID,
                    // Version) pair only once, and TestLog refers to it by both columns.
                    b.HasKey("ID", "Version");

                    b.ToTable("Applications");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.Device", b =>
                {
                    b.Property<string>("Provider")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("SerialNumber")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<int>("CpuType");

                    b.Property<string>("Manufacturer")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Model")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<int>("ScreenHeight");

                    b.Property<int>("ScreenWidth");

                    // Devices are identified by provider and serial number together, so two
                    // providers may reuse the same serial number.
                    b.HasKey("Provider", "SerialNumber");

                    b.ToTable("Devices");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.OperatingSystem", b =>
                {
                    b.Property<string>("Name")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Version")
                        .HasAnnotation("MaxLength", 128);

                    // Name and Version form the key together, so one name can have a row for each
                    // version.
                    b.HasKey("Name", "Version");

                    b.ToTable("OperatingSystems");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
                {
                    // The key value is generated when a row is added.
                    b.Property<int>("TestLogId")
                        .ValueGeneratedOnAdd();

                    // These six string columns carry the composite foreign keys declared in the
                    // relationships pass. None is marked IsRequired, so a test log row can exist
                    // without an application, device or operating system.
                    b.Property<string>("ApplicationID");

                    b.Property<string>("ApplicationVersion");

                    b.Property<string>("DeviceProvider");

                    b.Property<string>("DeviceSerialNumber");

                    b.Property<string>("Name")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("OperatingSystemName");

                    b.Property<string>("OperatingSystemVersion");

                    b.Property<int>("Outcome");

                    b.Property<DateTime>("Started");

                    b.HasKey("TestLogId");

                    // There is one index per composite foreign key, so logs can be looked up by
                    // application, device or operating system.
                    b.HasIndex("ApplicationID", "ApplicationVersion");

                    b.HasIndex("DeviceProvider", "DeviceSerialNumber");

                    b.HasIndex("OperatingSystemName", "OperatingSystemVersion");

                    b.ToTable("TestLogs");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntry", b =>
                {
                    b.Property<int>("TestLogEntryId")
                        .ValueGeneratedOnAdd();

                    b.Property<TimeSpan>("Duration");

                    b.Property<bool>("HasScreenshot");

                    b.Property<string>("Header")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    // Screenshot bytes have no MaxLength, so their size is not limited here.
                    b.Property<byte[]>("Screenshot");

                    b.Property<bool>("Success");

                    // Plain int foreign key to TestLogs.TestLogId; it is indexed below and bound
                    // to TestLog in the relationships pass.
                    b.Property<int>("TestLogId");

                    b.Property<DateTime>("Timestamp");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Widget")
                        .HasAnnotation("MaxLength", 256);

                    b.HasKey("TestLogEntryId");

                    b.HasIndex("TestLogId");

                    b.ToTable("TestLogEntries");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntryProperty", b =>
                {
                    b.Property<int>("TestLogEntry_ID");

                    b.Property<string>("Name")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Value")
                        .IsRequired();

                    // The key makes Name unique within one entry, so the database rejects a second
                    // property with the same name on the same entry.
                    b.HasKey("TestLogEntry_ID", "Name");

                    // Separate index on the first key column alone.
                    b.HasIndex("TestLogEntry_ID");

                    b.ToTable("TestLogEntryProperties");
                });

            // Relationships pass: each HasOne/WithMany names no navigation property, so the tables
            // are linked only through their foreign-key columns.
            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
                {
                    b.HasOne("Dalrilor.Vso.Backend.Models.Application")
                        .WithMany()
                        .HasForeignKey("ApplicationID", "ApplicationVersion");

                    b.HasOne("Dalrilor.Vso.Backend.Models.Device")
                        .WithMany()
                        .HasForeignKey("DeviceProvider", "DeviceSerialNumber");

                    b.HasOne("Dalrilor.Vso.Backend.Models.OperatingSystem")
                        .WithMany()
                        .HasForeignKey("OperatingSystemName", "OperatingSystemVersion");
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntry", b =>
                {
                    // Deleting a test log deletes its entries, and the cascade below then deletes
                    // each entry's properties.
                    b.HasOne("Dalrilor.Vso.Backend.Models.TestLog")
                        .WithMany()
                        .HasForeignKey("TestLogId")
                        .OnDelete(DeleteBehavior.Cascade);
                });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntryProperty", b =>
                {
                    b.HasOne("Dalrilor.Vso.Backend.Models.TestLogEntry")
                        .WithMany()
                        .HasForeignKey("TestLogEntry_ID")
                        .OnDelete(DeleteBehavior.Cascade);
                });
        }
    }
}
