/*
 * Extends the PostgreSQL schema: both Created columns become timestamp with time zone, model
 * versions gain SchemaVersion, and the Modules, ModulesDrafts and ModulesPublications tables are
 * created. They go into the existing mdm schema, which this migration does not create. Only
 * publications have a foreign key, to Modules, with cascading delete. Down undoes each step in
 * reverse, so the module tables and their rows are lost.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Cyriren.Mdm.Storage.EF.PostgreSql
{
    /// <summary>
    /// Creates the module tables, adds SchemaVersion, and stores Created as timestamp with time
    /// zone, since the server writes UTC times.
    /// </summary>
    public partial class V4 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Only the database type changes; the CLR type stays DateTime, and Down converts the
            // column back to timestamp without time zone.
            migrationBuilder.AlterColumn<DateTime>(
                name: "Created",
                schema: "mdm",
                table: "ModelsVersions",
                type: "timestamp with time zone",
                nullable: false,
                oldClrType: typeof(DateTime),
                oldType: "timestamp without time zone");

            // The column is non-null, so rows already present get the default 0; later rows get
            // whatever value the code writes.
            migrationBuilder.AddColumn<int>(
                name: "SchemaVersion",
                schema: "mdm",
                table: "ModelsVersions",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The same change for Models.Created, so both tables store timestamps the same way.
            migrationBuilder.AlterColumn<DateTime>(
                name: "Created",
                schema: "mdm",
                table: "Models",
                type: "timestamp with time zone",
                nullable: false,
                oldClrType: typeof(DateTime),
                oldType: "timestamp without time zone");

            // BundleId is the key, a string of at most 128 characters. LockedForPublicationBy,
            // LockedForPublicationAt and RemoveDate are the only nullable columns, so every other
            // column must be given on insert.
            migrationBuilder.CreateTable(
                name: "Modules",
                schema: "mdm",
                columns: table => new
                {
                    BundleId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    VersionNumber = table.Column<int>(type: "integer", nullable: false),
                    LockedForPublicationBy = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: true),
                    LockedForPublicationAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: true),
                    CreationDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    RemoveDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Modules", x => x.BundleId);
                });

            // The composite key allows one draft per bundle and owner, for example two rows for
            // one bundle held by two owners. There is no foreign key, so a draft can name a bundle
            // that has no Modules row.
            migrationBuilder.CreateTable(
                name: "ModulesDrafts",
                schema: "mdm",
                columns: table => new
                {
                    ModuleBundleId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    Owner = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ModuleName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    BaseVersionNumber = table.Column<int>(type: "integer", nullable: false),
                    ContentJson = table.Column<string>(type: "text", nullable: false),
                    LastUpdateDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModulesDrafts", x => new { x.ModuleBundleId, x.Owner });
                });

            // VersionNumber is the second key column, so one bundle holds rows (bundle, 1),
            // (bundle, 2) and so on, one per publication. ContentJson is text, with no length
            // limit.
            migrationBuilder.CreateTable(
                name: "ModulesPublications",
                schema: "mdm",
                columns: table => new
                {
                    ModuleBundleId = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    VersionNumber = table.Column<int>(type: "integer", nullable: false),
                    ModuleName = table.Column<string>(type: "character varying(256)", maxLength: 256, nullable: false),
                    Publisher = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ContentJson = table.Column<string>(type: "text", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    IsArchived = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModulesPublications", x => new { x.ModuleBundleId, x.VersionNumber });
                    // Deleting a Modules row deletes all of its publications through this cascade.
                    table.ForeignKey(
                        name: "FK_ModulesPublications_Modules_ModuleBundleId",
                        column: x => x.ModuleBundleId,
                        principalSchema: "mdm",
                        principalTable: "Modules",
                        principalColumn: "BundleId",
                        onDelete: ReferentialAction.Cascade);
                });

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ModulesPublications must be dropped before Modules, because its foreign key
            // references Modules and would block dropping Modules first.
            migrationBuilder.DropTable(
                name: "ModulesDrafts",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "ModulesPublications",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "Modules",
                schema: "mdm");

            // Dropping SchemaVersion discards its values; running Up again refills the column with
            // 0, not the earlier values.
            migrationBuilder.DropColumn(
                name: "SchemaVersion",
                schema: "mdm",
                table: "ModelsVersions");

            // Both Created columns return to timestamp without time zone, as V1 created them.
            migrationBuilder.AlterColumn<DateTime>(
                name: "Created",
                schema: "mdm",
                table: "ModelsVersions",
                type: "timestamp without time zone",
                nullable: false,
                oldClrType: typeof(DateTime),
                oldType: "timestamp with time zone");

            migrationBuilder.AlterColumn<DateTime>(
                name: "Created",
                schema: "mdm",
                table: "Models",
                type: "timestamp without time zone",
                nullable: false,
                oldClrType: typeof(DateTime),
                oldType: "timestamp with time zone");
        }
    }
}
