/*
 * An Entity Framework Core migration that adds a nullable boolean Passed column to the TestLogs
 * table in Up and drops it again in Down. BuildTargetModel describes, by string entity names, the
 * whole model as it stands once Up has run. This covers applications, devices, operating systems,
 * test logs, their entries and entry properties, along with the keys, indexes and relationships
 * that connect them. EF Core compares later model changes against this snapshot.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    /// <summary>
    /// The DbContext attribute binds this migration to TestLogContext. The Migration attribute
    /// supplies the identifier that EF Core uses to order migrations and records in its history
    /// table once this one is applied.
    /// </summary>
    [DbContext(typeof(TestLogContext))]
    [Migration("20160602105057_v0002")]
    public class Version0002 : Migration
    {
        /// <summary>
        /// Because the column is nullable, it can be added to a table that already holds rows
        /// without supplying a default value. Those existing rows read back as null.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The guard throws before any operation is queued on the builder, so a null argument
            // leaves the schema untouched.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException("migrationBuilder");
            }

            migrationBuilder.AddColumn<bool>(
                name: "Passed",
                table: "TestLogs",
                nullable: true);
        }

        /// <summary>
        /// Down undoes Up by dropping the column. Any stored Passed values are lost, so rolling
        /// back and then forward again leaves every existing row null.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException("migrationBuilder");
            }

            migrationBuilder.DropColumn(
                name: "Passed",
                table: "TestLogs");
        }

        /// <summary>
        /// Entities are named by strings rather than CLR types, so this snapshot does not depend on
        /// the model classes as they stand now.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
            modelBuilder
                .HasAnnotation("ProductVersion", "1.0.0-rc2-20901");

            // Application rows are keyed by the ID and Version pair together. The same ID may
            // therefore appear once per distinct Version.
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

                    b.HasKey("ID", "Version");

                    b.ToTable("Applications");
                });

            // Device uses the composite key of Provider and SerialNumber, which TestLog references
            // further down through its DeviceProvider and DeviceSerialNumber columns.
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

            // TestLogId is generated by the store on insert. The string foreign-key columns carry
            // no MaxLength annotation, unlike the 128-character key columns they point to.
            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLog", b =>
                {
                    b.Property<int>("TestLogId")
                        .ValueGeneratedOnAdd();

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

                    // The nullable type here must match the nullable column added in Up. If the
                    // two drift apart, the next migration's diff would try to alter the column.
                    b.Property<bool?>("Passed");

                    b.Property<DateTime>("Started");

                    b.HasKey("TestLogId");

                    // Each composite foreign-key pair gets its own index, listed in the same
                    // column order as the key it references.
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

                    // Screenshot has no length annotation. HasScreenshot is a separate
                    // non-nullable flag rather than a value derived from this column.
                    b.Property<byte[]>("Screenshot");

                    b.Property<bool>("Success");

                    b.Property<int>("TestLogId");

                    b.Property<DateTime>("Timestamp");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasAnnotation("MaxLength", 128);

                    // Widget allows 256 characters, twice the 128 used for every other bounded
                    // string in this model.
                    b.Property<string>("Widget")
                        .HasAnnotation("MaxLength", 256);

                    b.HasKey("TestLogEntryId");

                    b.HasIndex("TestLogId");

                    b.ToTable("TestLogEntries");
                });

            // The composite key of TestLogEntry_ID and Name means each property name appears at
            // most once per entry. A separate index on TestLogEntry_ID alone is still declared.
            modelBuilder.Entity("Dalrilor.Vso.Backend.Models.TestLogEntryProperty", b =>
                {
                    b.Property<int>("TestLogEntry_ID");

                    b.Property<string>("Name")
                        .HasAnnotation("MaxLength", 128);

                    b.Property<string>("Value")
                        .IsRequired();

                    b.HasKey("TestLogEntry_ID", "Name");

                    b.HasIndex("TestLogEntry_ID");

                    b.ToTable("TestLogEntryProperties");
                });

            // Relationships are declared in a second pass, after every entity has been defined. No
            // delete behaviour is given for these three references.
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
                    // With cascade delete, removing a TestLog removes its entries. Through the
                    // similar rule below, it also removes those entries' properties.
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
