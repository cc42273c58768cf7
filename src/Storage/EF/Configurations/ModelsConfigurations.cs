/*
 * Maps the model and module storage entities onto tables in schema mdm for Entity Framework Core,
 * with keys and string lengths matching the migrations. Models and versions use EF's conventional
 * Id key; modules, drafts and publications set their keys here. Only publications get a
 * navigation: to their module, whose bundle id is their foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyriren.Mdm.Storage.EF.Configurations;

/// <summary>
/// CurrentVersion is filled by MdmStorage by hand, so it is no relationship.
/// </summary>
internal class ModelEntityConfiguration : IEntityTypeConfiguration<ModelEntity>
{
    public void Configure(EntityTypeBuilder<ModelEntity> builder)
    {
        builder.ToTable("Models", "mdm");
        builder.Property(x => x.Type).HasMaxLength(128);
        // Ignoring it keeps EF from mapping any column or navigation for it; the Models table
        // holds only CurrentVersionId.
        builder.Ignore(x => x.CurrentVersion);
    }
}

internal class ModelVersionEntityConfiguration : IEntityTypeConfiguration<ModelVersionEntity>
{
    public void Configure(EntityTypeBuilder<ModelVersionEntity> builder)
    {
        builder.ToTable("ModelsVersions", "mdm");
        builder.Property(x => x.SourceApp).HasMaxLength(128);
        builder.Property(x => x.CreatorLogin).HasMaxLength(128);
    }
}

/// <summary>
/// Keyed by bundle id alone, since publishing renames the module.
/// </summary>
internal class ModuleEntityConfiguration : IEntityTypeConfiguration<ModuleEntity>
{
    public void Configure(EntityTypeBuilder<ModuleEntity> builder)
    {
        builder.ToTable("Modules", "mdm");
        // HasKey is needed because EF's convention would look for a property named Id or
        // ModuleEntityId.
        builder.HasKey(x => x.BundleId);
        builder.Property(x => x.BundleId).HasMaxLength(128);
        builder.Property(x => x.Name).HasMaxLength(256);
        builder.Property(x => x.LockedForPublicationBy).HasMaxLength(128);
    }
}

/// <summary>
/// One draft per bundle and owner.
/// </summary>
internal class ModuleDraftEntityConfiguration : IEntityTypeConfiguration<ModuleDraftEntity>
{
    public void Configure(EntityTypeBuilder<ModuleDraftEntity> builder)
    {
        builder.ToTable("ModulesDrafts", "mdm");
        // The key order, ModuleBundleId then Owner, matches PK_ModulesDrafts in both migrations.
        builder.HasKey(x => new { x.ModuleBundleId, x.Owner });
        builder.Property(x => x.ModuleBundleId).HasMaxLength(128);
        builder.Property(x => x.Owner).HasMaxLength(128);
        builder.Property(x => x.ModuleName).HasMaxLength(256);
    }
}

/// <summary>
/// One publication per bundle and version number.
/// </summary>
internal class ModulePublicationEntityConfiguration : IEntityTypeConfiguration<ModulePublicationEntity>
{
    public void Configure(EntityTypeBuilder<ModulePublicationEntity> builder)
    {
        builder.ToTable("ModulesPublications", "mdm");
        builder.HasKey(x => new { x.ModuleBundleId, x.VersionNumber });
        // WithMany() with no argument leaves ModuleEntity without a collection of publications.
        // The relationship is required because ModuleBundleId is part of the key, and the
        // migrations delete publications along with their module.
        builder.HasOne(x => x.Module).WithMany().HasForeignKey(x => x.ModuleBundleId);
        builder.Property(x => x.ModuleBundleId).HasMaxLength(128);
        builder.Property(x => x.ModuleName).HasMaxLength(256);
        builder.Property(x => x.Publisher).HasMaxLength(128);
    }
}
