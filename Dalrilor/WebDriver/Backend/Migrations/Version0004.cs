/*
 * Schema migration for TestLogContext that adds a nullable DeviceLog column to TestLogEntries in
 * Up and drops it in Down. Its Migration ID sorts after Version0003's, so when migrations are
 * applied in order it runs once the TestLogs columns from that migration exist. BuildTargetModel
 * repeats the full model from Version0003 with DeviceLog added to TestLogEntry, and runs no SQL.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    /// <summary>
    /// An Entity Framework migration which adds support for device logs.
    /// </summary>
    [DbContext(typeof(TestLogContext))]
    [Migration("20161129100131_Version0004")]
    public class Version0004 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Throws before any schema change, so a null builder leaves TestLogEntries as it was.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Nullable, so existing entries need no default and simply hold no DeviceLog value.
            migrationBuilder.AddColumn<Guid>(
                name: "DeviceLog",
                table: "TestLogEntries",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Same guard as Up.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Reverting drops the column and with it any device-log value stored on entries.
            migrationBuilder.DropColumn(
                name: "DeviceLog",
                table: "TestLogEntries");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Only model metadata from here on; it describes the model once DeviceLog exists.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.0-rtm-21431");

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.Application", b =>
            {
                // ID and Version together form the key below, which TestLog matches with
                // ApplicationID and ApplicationVersion.
                b.Property<string>("ID")
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("Version")
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("File")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 128);

                b.Property<long>("FileSize");

                b.HasKey("ID", "Version");

                b.ToTable("Applications");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.Device", b =>
            {
                // Provider plus SerialNumber identify a device; the screen size is kept as two
                // separate int columns, ScreenHeight and ScreenWidth.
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

                b.HasKey("Provider", "SerialNumber");

                b.ToTable("Devices");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.OperatingSystem", b =>
            {
                // Operating systems are keyed by Name and Version, so the same name with another
                // version is a separate row.
                b.Property<string>("Name")
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("Version")
                    .HasAnnotation("MaxLength", 128);

                b.HasKey("Name", "Version");

                b.ToTable("OperatingSystems");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
            {
                // Key assigned by the database on insert.
                b.Property<int>("TestLogId")
                    .ValueGeneratedOnAdd();

                b.Property<string>("ApplicationID");

                b.Property<string>("ApplicationVersion");

                b.Property<string>("DeviceProvider");

                b.Property<string>("DeviceSerialNumber");

                b.Property<string>("ErrorMessage");

                b.Property<string>("Name")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("OperatingSystemName");

                b.Property<string>("OperatingSystemVersion");

                b.Property<int>("Outcome");

                b.Property<bool?>("Passed");

                // The non-nullable SessionId from Version0003, unchanged here.
                b.Property<Guid>("SessionId");

                b.Property<string>("StackTrace");

                b.Property<DateTime>("Started");

                b.HasKey("TestLogId");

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

                b.Property<byte[]>("Screenshot");

                b.Property<bool>("Success");

                b.Property<int>("TestLogId");

                b.Property<DateTime>("Timestamp");

                // The only property new to this model compared with Version0003's.
                b.Property<string>("DeviceLog");

                b.Property<string>("Type")
                    .IsRequired()
                    .HasAnnotation("MaxLength", 128);

                // Widget allows 256 characters, twice the 128 used for the other limited strings.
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

                // Composite key: a property name may occur once per entry; the extra index on
                // TestLogEntry_ID alone backs the foreign key declared below.
                b.HasKey("TestLogEntry_ID", "Name");

                b.HasIndex("TestLogEntry_ID");

                b.ToTable("TestLogEntryProperties");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
            {
                // These three links set no OnDelete, unlike the two cascading links that follow.
                b.HasOne("Dalrilor.Vso.Backend.Models.Application", "Application")
                    .WithMany("TestLog")
                    .HasForeignKey("ApplicationID", "ApplicationVersion");

                b.HasOne("Dalrilor.Vso.Backend.Models.Device", "Device")
                    .WithMany("TestLogs")
                    .HasForeignKey("DeviceProvider", "DeviceSerialNumber");

                b.HasOne("Dalrilor.Vso.Backend.Models.OperatingSystem", "OperatingSystem")
                    .WithMany("TestLogs")
                    .HasForeignKey("OperatingSystemName", "OperatingSystemVersion");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntry", b =>
            {
                // Deleting a TestLog cascades to its entries.
                b.HasOne("Dalrilor.Vso.Backend.Models.TestLog", "TestLog")
                    .WithMany("TestLogEntries")
                    .HasForeignKey("TestLogId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntryProperty", b =>
            {
                // Deleting an entry cascades to its properties, so removing a log clears both
                // levels beneath it.
                b.HasOne("Dalrilor.Vso.Backend.Models.TestLogEntry", "TestLogEntry")
                    .WithMany("TestLogEntryProperties")
                    .HasForeignKey("TestLogEntry_ID")
                    .OnDelete(DeleteBehavior.Cascade);
            });
        }
    }
}
