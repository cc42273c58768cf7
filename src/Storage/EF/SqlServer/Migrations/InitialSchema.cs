/*
 * Creates the whole SQL Server schema in one migration: the mdm schema, Models with an IsDeleted
 * flag, ModelsVersions with SchemaVersion, the Modules, ModulesDrafts and ModulesPublications
 * tables, and two covering indexes on Models. Dates are datetime2, which keeps no time zone
 * offset. Strings are nvarchar, with nvarchar(max) for the JSON bodies. The only foreign key links
 * publications to Modules, with cascading delete.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Cyriren.Mdm.Storage.EF.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class InitialSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.EnsureSchema(
                name: "mdm");

            // IsDeleted is a non-null bit; together with Type and Id it forms the key of
            // IX_Models_Type_Id_IsDeleted below.
            migrationBuilder.CreateTable(
                name: "Models",
                schema: "mdm",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Type = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    CurrentVersionId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    IsDeleted = table.Column<bool>(type: "bit", nullable: false),
                    Created = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Models", x => x.Id);
                });

            // There is no foreign key from ModelId to Models. SchemaVersion is a non-null int with
            // no default, so every insert has to give it.
            migrationBuilder.CreateTable(
                name: "ModelsVersions",
                schema: "mdm",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    ModelId = table.Column<Guid>(type: "uniqueidentifier", nullable: false),
                    Created = table.Column<DateTime>(type: "datetime2", nullable: false),
                    SchemaVersion = table.Column<int>(type: "int", nullable: false),
                    SourceApp = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    CreatorLogin = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    ModelJson = table.Column<string>(type: "nvarchar(max)", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModelsVersions", x => x.Id);
                });

            // BundleId, at most 128 characters, is the key; only LockedForPublicationBy,
            // LockedForPublicationAt and RemoveDate accept null.
            migrationBuilder.CreateTable(
                name: "Modules",
                schema: "mdm",
                columns: table => new
                {
                    BundleId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    VersionNumber = table.Column<int>(type: "int", nullable: false),
                    LockedForPublicationBy = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: true),
                    LockedForPublicationAt = table.Column<DateTime>(type: "datetime2", nullable: true),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    RemoveDate = table.Column<DateTime>(type: "datetime2", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Modules", x => x.BundleId);
                });

            // One draft per bundle and owner. Like every table here except ModulesPublications, it
            // has no foreign key, so a draft may name a bundle with no Modules row.
            migrationBuilder.CreateTable(
                name: "ModulesDrafts",
                schema: "mdm",
                columns: table => new
                {
                    ModuleBundleId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    Owner = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    ModuleName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    BaseVersionNumber = table.Column<int>(type: "int", nullable: false),
                    ContentJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    LastUpdateDate = table.Column<DateTime>(type: "datetime2", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModulesDrafts", x => new { x.ModuleBundleId, x.Owner });
                });

            // The key is bundle id plus VersionNumber, so a bundle published twice holds rows
            // (bundle, 1) and (bundle, 2).
            migrationBuilder.CreateTable(
                name: "ModulesPublications",
                schema: "mdm",
                columns: table => new
                {
                    ModuleBundleId = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    VersionNumber = table.Column<int>(type: "int", nullable: false),
                    ModuleName = table.Column<string>(type: "nvarchar(256)", maxLength: 256, nullable: false),
                    Publisher = table.Column<string>(type: "nvarchar(128)", maxLength: 128, nullable: false),
                    ContentJson = table.Column<string>(type: "nvarchar(max)", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "datetime2", nullable: false),
                    IsArchived = table.Column<bool>(type: "bit", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModulesPublications", x => new { x.ModuleBundleId, x.VersionNumber });
                    // Deleting a Modules row deletes its publications through this cascade.
                    table.ForeignKey(
                        name: "FK_ModulesPublications_Modules_ModuleBundleId",
                        column: x => x.ModuleBundleId,
                        principalSchema: "mdm",
                        principalTable: "Modules",
                        principalColumn: "BundleId",
                        onDelete: ReferentialAction.Cascade);
                });

            // Serves lookups by Type, or by Type and CurrentVersionId. SqlServer:Include stores Id
            // as a non-key column, so the model id comes from the index without reading the table.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_CurrentVersionId",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "CurrentVersionId" })
                .Annotation("SqlServer:Include", new[] { "Id" });

            // Serves lookups by Type and Id, narrowed by IsDeleted. CurrentVersionId is included,
            // so the current version id is read from the index alone.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_Id_IsDeleted",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "Id", "IsDeleted" })
                .Annotation("SqlServer:Include", new[] { "CurrentVersionId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ModulesPublications is dropped before Modules, as its foreign key requires; the mdm
            // schema itself is left in place.
            migrationBuilder.DropTable(
                name: "Models",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "ModelsVersions",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "ModulesDrafts",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "ModulesPublications",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "Modules",
                schema: "mdm");
        }
    }
}
