/*
 * Adds an index to the PostgreSQL mdm.Models table and records the model state that follows. Up
 * creates it, Down drops it by the same name, and BuildTargetModel lists the Models and
 * ModelsVersions tables with their columns and indexes as they stand after Up. The index name has
 * to agree in all three places.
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
    [Migration("20230510190147_V2")]
    public class V2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Npgsql:IndexInclude annotation puts Id in the INCLUDE list, so a lookup by Type
            // and CurrentVersionId can return Id from the index alone; Id is stored in the index
            // but is not part of its key order.
            migrationBuilder.CreateIndex(
                name: "IX_Models_Type_CurrentVersionId",
                schema: "mdm",
                table: "Models",
                columns: new[] { "Type", "CurrentVersionId" })
                .Annotation("Npgsql:IndexInclude", new[] { "Id" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Only the name, schema and table are needed to drop the index; its included column
            // goes with it.
            migrationBuilder.DropIndex(
                name: "IX_Models_Type_CurrentVersionId",
                schema: "mdm",
                table: "Models");
        }

        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // 63 is PostgreSQL's identifier length limit, so EF Core shortens generated key and
            // index names that would run longer.
            modelBuilder
                .HasAnnotation("ProductVersion", "7.0.5")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            // Integer key columns default to identity by default; the uuid keys here are not
            // affected.
            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("Cyriren.Mdm.Storage.ModelEntity", b =>
                {
                    // With ValueGeneratedOnAdd, a Guid key left at its default gets a value when
                    // the row is added.
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid");

                    b.Property<DateTime>("Created")
                        .HasColumnType("timestamp without time zone");

                    b.Property<Guid>("CurrentVersionId")
                        .HasColumnType("uuid");

                    b.Property<string>("Type")
                        .IsRequired()
                        .HasMaxLength(128)
                        .HasColumnType("character varying(128)");

                    b.HasKey("Id");

                    b.HasIndex("Type", "CurrentVersionId");

                    // This named entry with Id included matches the index that Up creates.
                    b.HasIndex(new[] { "Type", "CurrentVersionId" }, "IX_Models_Type_CurrentVersionId")
                        .IncludeProperties(new[] { "Id" });

                    b.HasIndex("Type", "Id");

                    b.HasIndex(new[] { "Type", "Id" }, "IX_Models_Type_Id")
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
