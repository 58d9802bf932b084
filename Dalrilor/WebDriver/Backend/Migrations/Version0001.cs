/*
 * Creates and removes the database tables for test logging. Applications, devices and operating
 * systems each have a two-column string key, and test logs point at one of each. Entries belong to
 * a test log, and named properties belong to an entry. Up creates the three lookup tables first,
 * then TestLogs, TestLogEntries and TestLogEntryProperties, because each foreign key must
 * reference a table that already exists. The foreign-key indexes are added last. Down drops the
 * same tables in the reverse order, and both methods reject a null builder before touching the
 * schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Dalrilor.WebDriver.Backend.Migrations
{
    public partial class Version0001 : Migration
    {
        /// <summary>
        /// Builds the schema described by the target model of this migration, with every table, key
        /// and index named explicitly so Down and later migrations can refer to them.
        /// </summary>
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Fails before any table is created, so a null builder leaves nothing half-built.
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // The key pairs ID with Version, so one application can have many versions: rows
            // ("app", "1.0") and ("app", "2.0") coexist, but inserting ("app", "1.0") a second
            // time is rejected.
            migrationBuilder.CreateTable(
                name: "Applications",
                columns: table => new
                {
                    ID = table.Column<string>(nullable: false),
                    Version = table.Column<string>(nullable: false),
                    File = table.Column<string>(nullable: false),
                    FileSize = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Applications", x => new { x.ID, x.Version });
                });

            // Devices are identified by provider plus serial number, so two providers may report
            // the same serial number without a clash.
            migrationBuilder.CreateTable(
                name: "Devices",
                columns: table => new
                {
                    Provider = table.Column<string>(nullable: false),
                    SerialNumber = table.Column<string>(nullable: false),
                    CpuType = table.Column<int>(nullable: false),
                    Manufacturer = table.Column<string>(nullable: false),
                    Model = table.Column<string>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    ScreenHeight = table.Column<int>(nullable: false),
                    ScreenWidth = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Devices", x => new { x.Provider, x.SerialNumber });
                });

            migrationBuilder.CreateTable(
                name: "OperatingSystems",
                columns: table => new
                {
                    Name = table.Column<string>(nullable: false),
                    Version = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_OperatingSystems", x => new { x.Name, x.Version });
                });

            // The six reference columns are nullable, so a test log can be stored without naming
            // an application, device or operating system. Name, Outcome and Started are always
            // required.
            migrationBuilder.CreateTable(
                name: "TestLogs",
                columns: table => new
                {
                    TestLogId = table.Column<int>(nullable: false)
                        .Annotation("Autoincrement", true),
                    ApplicationID = table.Column<string>(nullable: true),
                    ApplicationVersion = table.Column<string>(nullable: true),
                    DeviceProvider = table.Column<string>(nullable: true),
                    DeviceSerialNumber = table.Column<string>(nullable: true),
                    Name = table.Column<string>(nullable: false),
                    OperatingSystemName = table.Column<string>(nullable: true),
                    OperatingSystemVersion = table.Column<string>(nullable: true),
                    Outcome = table.Column<int>(nullable: false),
                    Started = table.Column<DateTime>(nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TestLogs", x => x.TestLogId);
                    // Restrict means an Applications row cannot be deleted while any test log
                    // still references it. Those logs must be deleted or repointed first. The
                    // device and operating system keys below behave the same way.
                    table.ForeignKey(
                        name: "FK_TestLogs_Applications_ApplicationID_ApplicationVersion",
                        columns: x => new { x.ApplicationID, x.ApplicationVersion },
                        principalTable: "Applications",
                        principalColumns: new[] { "ID", "Version" },
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_TestLogs_Devices_DeviceProvider_DeviceSerialNumber",
                        columns: x => new { x.DeviceProvider, x.DeviceSerialNumber },
                        principalTable: "Devices",
                        principalColumns: new[] { "Provider", "SerialNumber" },
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_TestLogs_OperatingSystems_OperatingSystemName_OperatingSystemVersion",
                        columns: x => new { x.OperatingSystemName, x.OperatingSystemVersion },
                        principalTable: "OperatingSystems",
                        principalColumns: new[] { "Name", "Version" },
                        onDelete: ReferentialAction.Restrict);
                });

            // TestLogId is not nullable here, so every entry must belong to an existing test log.
            // Screenshot bytes are optional and are stored alongside the HasScreenshot flag.
            migrationBuilder.CreateTable(
                name: "TestLogEntries",
                columns: table => new
                {
                    TestLogEntryId = table.Column<int>(nullable: false)
                        .Annotation("Autoincrement", true),
                    Duration = table.Column<TimeSpan>(nullable: false),
                    HasScreenshot = table.Column<bool>(nullable: false),
                    Header = table.Column<string>(nullable: false),
                    Screenshot = table.Column<byte[]>(nullable: true),
                    Success = table.Column<bool>(nullable: false),
                    TestLogId = table.Column<int>(nullable: false),
                    Timestamp = table.Column<DateTime>(nullable: false),
                    Type = table.Column<string>(nullable: false),
                    Widget = table.Column<string>(nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TestLogEntries", x => x.TestLogEntryId);
                    // Cascade means deleting a test log also deletes its entries. Together with
                    // the cascade on TestLogEntryProperties, removing one log clears its entries
                    // and all of their properties in a single delete.
                    table.ForeignKey(
                        name: "FK_TestLogEntries_TestLogs_TestLogId",
                        column: x => x.TestLogId,
                        principalTable: "TestLogs",
                        principalColumn: "TestLogId",
                        onDelete: ReferentialAction.Cascade);
                });

            migrationBuilder.CreateTable(
                name: "TestLogEntryProperties",
                columns: table => new
                {
                    TestLogEntry_ID = table.Column<int>(nullable: false),
                    Name = table.Column<string>(nullable: false),
                    Value = table.Column<string>(nullable: false)
                },
                constraints: table =>
                {
                    // The key allows one value per property name per entry. Adding "Browser" twice
                    // to entry 7 fails, while entry 8 may still have its own "Browser".
                    table.PrimaryKey("PK_TestLogEntryProperties", x => new { x.TestLogEntry_ID, x.Name });
                    table.ForeignKey(
                        name: "FK_TestLogEntryProperties_TestLogEntries_TestLogEntry_ID",
                        column: x => x.TestLogEntry_ID,
                        principalTable: "TestLogEntries",
                        principalColumn: "TestLogEntryId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes on each foreign-key column pair speed up finding the logs for a given
            // application, device or operating system. They also speed up the Restrict checks made
            // when a referenced row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_TestLogs_ApplicationID_ApplicationVersion",
                table: "TestLogs",
                columns: new[] { "ApplicationID", "ApplicationVersion" });

            migrationBuilder.CreateIndex(
                name: "IX_TestLogs_DeviceProvider_DeviceSerialNumber",
                table: "TestLogs",
                columns: new[] { "DeviceProvider", "DeviceSerialNumber" });

            migrationBuilder.CreateIndex(
                name: "IX_TestLogs_OperatingSystemName_OperatingSystemVersion",
                table: "TestLogs",
                columns: new[] { "OperatingSystemName", "OperatingSystemVersion" });

            // Supports the cascade from TestLogs and lookups of all entries in one log.
            migrationBuilder.CreateIndex(
                name: "IX_TestLogEntries_TestLogId",
                table: "TestLogEntries",
                column: "TestLogId");

            migrationBuilder.CreateIndex(
                name: "IX_TestLogEntryProperties_TestLogEntry_ID",
                table: "TestLogEntryProperties",
                column: "TestLogEntry_ID");
        }

        /// <summary>
        /// Undoes Up completely, removing the data in every table along with the schema.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            if (migrationBuilder == null)
            {
                throw new ArgumentNullException(nameof(migrationBuilder));
            }

            // Properties go first because they reference entries, and entries go before logs for
            // the same reason. The three lookup tables come last and are referenced by nothing, so
            // their relative order does not matter.
            migrationBuilder.DropTable(
                name: "TestLogEntryProperties");

            migrationBuilder.DropTable(
                name: "TestLogEntries");

            migrationBuilder.DropTable(
                name: "TestLogs");

            migrationBuilder.DropTable(
                name: "Applications");

            migrationBuilder.DropTable(
                name: "Devices");

            migrationBuilder.DropTable(
                name: "OperatingSystems");
        }
    }
}
