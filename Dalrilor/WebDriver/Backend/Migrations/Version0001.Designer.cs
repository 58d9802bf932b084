using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Dalrilor.WebDriver.Backend.Dal;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    [DbContext(typeof(TestLogContext))]
    [Migration("20160531221810_v0001")]
    partial class Version0001
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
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

                    b.HasKey("TestLogEntry_ID", "Name");

                    b.HasIndex("TestLogEntry_ID");

                    b.ToTable("TestLogEntryProperties");
                });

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
