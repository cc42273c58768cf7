/*
 * EF Core context for SQL Server that reuses the shared entity configurations and adds two
 * covering indexes on ModelEntity.
 */
using Microsoft.EntityFrameworkCore;
using System.Reflection;

namespace Cyriren.Mdm.Storage.EF.SqlServer
{
    internal class SqlServerMdmDbContext : MdmDbContext
    {
        public SqlServerMdmDbContext(DbContextOptions<SqlServerMdmDbContext> options)
            : base(options)
        {
            
        }
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // A substring test on the namespace, so nested namespaces match too; types with no
            // namespace are skipped.
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(SqlServerMdmDbContext).Assembly, x => (x.Namespace ?? string.Empty).Contains("Storage.EF"));

            _ = modelBuilder.Entity<ModelEntity>().HasIndex(x => new { x.Type, x.Id, x.IsDeleted })
                .IncludeProperties(x => x.CurrentVersionId);
            _ = modelBuilder.Entity<ModelEntity>().HasIndex(x => new { x.Type, x.CurrentVersionId })
                .IncludeProperties(x => x.Id);
         }
    }
}
