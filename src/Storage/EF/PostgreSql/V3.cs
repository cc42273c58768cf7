/*
 * Adds a boolean IsDeleted column to the PostgreSQL mdm.Models table and rebuilds the Type and Id
 * index around it. Up drops the old index, adds the column and creates a wider index that also
 * keys on it; Down runs the same steps backwards, and BuildTargetModel records the resulting
 * tables. Down has to restore the old index exactly as Up found it, including its included column.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;


#nullable disable

namespace Cyriren.Mdm.Storage.EF.PostgreSql
{
    [DbContext(typeof(PostgreSqlMdmDbContext))]
    [Migration("20230515061318_V3")]
    public class V3 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old index is dropped first; its replacement keys on the same leading columns and
            // adds IsDeleted.
            migrationBuilder.DropIndex(
                name: "IX_Models_Type_Id",
                schema: "mdm",
                table: "Models");

            // The column is not nullable, so defaultValue false is what fills every existing row;
            // without it, adding the column to a table that already has rows would fail.
            migrationBuilder.AddColumn<bool>(
                name: "IsDeleted",
                schema: "mdm",
                table: "Models",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // Keys on Type, Id and IsDeleted and includes CurrentVersionId, so a filter on those
            // three can read the current version id from the index alone.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_Id_IsDeleted",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "Id", "IsDeleted" })
                .Annotation("Npgsql:IndexInclude", new[] { "CurrentVersionId" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes before the column: dropping IsDeleted first would remove the index
            // with it, and the named drop would then fail.
            migrationBuilder.DropIndex(
                name: "IX_Models_Type_Id_IsDeleted",
                schema: "mdm",
                table: "Models");

            // Dropping the column discards every stored IsDeleted value; running Up again sets
            // them all back to false.
            migrationBuilder.DropColumn(
                name: "IsDeleted",
                schema: "mdm",
                table: "Models");

            // Recreates the Type and Id index with CurrentVersionId included, the shape Up
            // removed.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_Id",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "Id" })
                .Annotation("Npgsql:IndexInclude", new[] { "CurrentVersionId" });
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Cyriren.Mdm.Storage.ModelEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime>("Created")
                        .HasColumnType("timestamp without time zone");

                    b.Property<Guid>("CurrentVersionId")
                        .HasColumnType("uuid");

                    // Kept in the target model so it matches the column Up adds.
                    b.Property<bool>("IsDeleted")
                        .HasColumnType("boolean");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)");

                    b.HasKey("Id");

                    b.HasIndex("Type", "CurrentVersionId");

                    b.HasIndex(new[] { "Type", "CurrentVersionId" }, "IX_Models_Type_CurrentVersionId")
                        .IncludeProperties(new[] { "Id" });

                    b.HasIndex("Type", "Id", "IsDeleted");

                    // Named entry for the index Up creates; the unnamed entry above lists the same
                    // three columns.
                    b.HasIndex(new[] { "Type", "Id", "IsDeleted" }, "IX_Models_Type_Id_IsDeleted")
                        .IncludeProperties(new[] { "CurrentVersionId" });

                    b.ToTable("Models", "mdm");
                });

            modelBuilder.Entity("Cyriren.Mdm.Storage.ModelVersionEntity", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime>("Created")
                        .HasColumnType("timestamp without time zone");

                    b.Property<string>("CreatorLogin")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)");

                    b.Property<Guid>("ModelId")
                        .HasColumnType("uuid");

                    b.Property<string>("ModelJson")
                        .IsRequired()
                        .HasColumnType("text");

                    b.Property<string>("SourceApp")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)");

                    b.HasKey("Id");

                    b.ToTable("ModelsVersions", "mdm");
                });
#pragma warning restore 612, 618
        }
    }
}
