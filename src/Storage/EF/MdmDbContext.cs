/*
 * Entity Framework Core context that exposes the model, model version, module, module draft and
 * module publication sets. It is abstract, so it must be derived before it can be used.
 */
using Microsoft.EntityFrameworkCore;

namespace Cyriren.Mdm.Storage.EF;


internal abstract class MdmDbContext(DbContextOptions options) : DbContext(options)
{
    public DbSet<ModelEntity> Models { get; init; }

    public DbSet<ModelVersionEntity> ModelsVersions { get; init; }

    public DbSet<ModuleEntity> Modules { get; init; }

    public DbSet<ModuleDraftEntity> ModulesDrafts { get; init; }

    public DbSet<ModulePublicationEntity> ModulesPublications { get; init; }
}
