/*
 * Schema migration for TestLogContext that adds three columns to TestLogs (ErrorMessage, SessionId
 * and StackTrace) and removes them again when reverted. Entity Framework calls Up when applying
 * the migration and Down when rolling it back, so both must name the same columns. The ID in the
 * Migration attribute sorts this migration among the others. BuildTargetModel changes nothing in
 * the database: it records the whole model as it stands once Up has run, including the cascade
 * rules for log entries and their properties.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    /// <summary>
    /// An Entity Framework migration which adds support for AutomationNext session
    /// IDs.
    /// </summary>
    [DbContext(typeof(TestLogContext))]
    [Migration("20160713100131_Version0003")]
    public class Version0003 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The null check throws before any column is added, so a failed call leaves the schema
            // untouched.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Nullable text, so existing TestLogs rows stay valid with no value in this column.
            migrationBuilder.AddColumn<string>(
                name: "ErrorMessage",
                table: "TestLogs",
                nullable: true);

            // SessionId is non-nullable, so a default value must be supplied to fill the rows
            // already in the table when the column is created.
            migrationBuilder.AddColumn<Guid>(
                name: "SessionId",
                table: "TestLogs",
                nullable: false,
                defaultValue: new Guid("00000000-0000-0000-0000-000000000000"));

            // Down drops exactly these three columns, so a column added here needs a matching
            // DropColumn there.
            migrationBuilder.AddColumn<string>(
                name: "StackTrace",
                table: "TestLogs",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Same guard as Up, checked before any column is dropped.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Dropping a column discards its stored data, so reverting loses any error messages,
            // session IDs and stack traces already recorded.
            migrationBuilder.DropColumn(
                name: "ErrorMessage",
                table: "TestLogs");

            migrationBuilder.DropColumn(
                name: "SessionId",
                table: "TestLogs");

            migrationBuilder.DropColumn(
                name: "StackTrace",
                table: "TestLogs");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            // Nothing from here on is executed against the database; it describes the model as it
            // stands after this migration.
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.0-rtm-21431");

            // Application rows are keyed by the pair (ID, Version), which TestLog refers to
            // through ApplicationID and ApplicationVersion further down.
            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.Application", b =>
            {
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

            // Devices use the composite key Provider plus SerialNumber, the same pair TestLog
            // stores as DeviceProvider and DeviceSerialNumber.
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

                b.HasKey("Provider", "SerialNumber");

                b.ToTable("Devices");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.OperatingSystem", b =>
            {
                b.Property<string>("Name")
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("Version")
                    .HasAnnotation("MaxLength", 128);

                b.HasKey("Name", "Version");

                b.ToTable("OperatingSystems");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
            {
                // The database assigns this key on insert, so callers leave it unset when adding a
                // log.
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

                // Nullable, so a log can be stored with no pass/fail value at all.
                b.Property<bool?>("Passed");

                // Mirrors the non-nullable column that Up adds.
                b.Property<Guid>("SessionId");

                b.Property<string>("StackTrace");

                b.Property<DateTime>("Started");

                b.HasKey("TestLogId");

                // Each of these indexes covers one of the composite foreign keys declared at the
                // end of this method.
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
                // The key (TestLogEntry_ID, Name) allows each property name only once per entry; a
                // second value under the same name for the same entry breaks the key.
                b.Property<int>("TestLogEntry_ID");

                b.Property<string>("Name")
                    .HasAnnotation("MaxLength", 128);

                b.Property<string>("Value")
                    .IsRequired();

                b.HasKey("TestLogEntry_ID", "Name");

                b.HasIndex("TestLogEntry_ID");

                b.ToTable("TestLogEntryProperties");
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
            {
                // The foreign-key columns on TestLog are nullable strings, so a log may have no
                // Application, Device or OperatingSystem; no delete behaviour is set for these
                // three links.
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
                // Deleting a TestLog removes its entries, and the rule below then removes each
                // entry's properties.
                b.HasOne("Dalrilor.Vso.Backend.Models.TestLog", "TestLog")
                    .WithMany("TestLogEntries")
                    .HasForeignKey("TestLogId")
                    .OnDelete(DeleteBehavior.Cascade);
            });

            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntryProperty", b =>
            {
                b.HasOne("Dalrilor.Vso.Backend.Models.TestLogEntry", "TestLogEntry")
                    .WithMany("TestLogEntryProperties")
                    .HasForeignKey("TestLogEntry_ID")
                    .OnDelete(DeleteBehavior.Cascade);
            });
        }
    }
}
