/*
 * Creates the first PostgreSQL schema: the mdm schema, a Models table whose rows point at their
 * current version, a ModelsVersions table holding each version's JSON, and one index on Models.
 * The database enforces no foreign key between ModelsVersions.ModelId, Models.CurrentVersionId and
 * the rows they name. Down drops both tables but keeps the mdm schema.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Cyriren.Mdm.Storage.EF.PostgreSql
{
    /// <summary>
    /// Creates the models and their versions in schema mdm, with the index by type and id that V3
    /// replaces.
    /// </summary>
    [DbContext(typeof(PostgreSqlMdmDbContext))]
    [Migration("20230501000000_V1")]
    public class V1 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.EnsureSchema(
                name: "mdm");

            // Created is timestamp without time zone and there is no SchemaVersion column yet; V4
            // changes the one and adds the other.
            migrationBuilder.CreateTable(
                name: "Models",
                schema: "mdm",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    Type = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    CurrentVersionId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<DateTime>(type: "timestamp without time zone", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Models", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "ModelsVersions",
                schema: "mdm",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    ModelId = table.Column<Guid>(type: "uuid", nullable: false),
                    Created = table.Column<DateTime>(type: "timestamp without time zone", nullable: false),
                    SourceApp = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    CreatorLogin = table.Column<string>(type: "character varying(128)", maxLength: 128, nullable: false),
                    ModelJson = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ModelsVersions", x => x.Id);
                });

            // Npgsql's IndexInclude adds CurrentVersionId as a non-key INCLUDE column. A lookup by
            // Type, or by Type and Id, can therefore return the current version id from the index
            // alone.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_Id",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "Id" })
                .Annotation("Npgsql:IndexInclude", new[] { "CurrentVersionId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // ModelsVersions is dropped before Models, the reverse of creation; with no foreign
            // keys, either order would work.
            migrationBuilder.DropTable(
                name: "ModelsVersions",
                schema: "mdm");

            migrationBuilder.DropTable(
                name: "Models",
                schema: "mdm");
        }
    }
}
