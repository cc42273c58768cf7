using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyriren.Mdm.Storage.EF.PostgreSql
{
    internal class PostgreSqlMdmDbContext : MdmDbContext
    {
        public PostgreSqlMdmDbContext(DbContextOptions<PostgreSqlMdmDbContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.ApplyConfigurationsFromAssembly(typeof(PostgreSqlMdmDbContext).Assembly, x => (x.Namespace ?? string.Empty).Contains("Storage.EF"));

            // The same covering indexes as SqlServerMdmDbContext, the ones that V2 and V3 create.
            _ = modelBuilder.Entity<ModelEntity>().HasIndex(x => new { x.Type, x.Id, x.IsDeleted })
                .IncludeProperties(x => x.CurrentVersionId);
            _ = modelBuilder.Entity<ModelEntity>().HasIndex(x => new { x.Type, x.CurrentVersionId })
                .IncludeProperties(x => x.Id);
        }
    }

    /// <summary>
    /// Both providers declare IncludeProperties in Microsoft.EntityFrameworkCore; being nearer, these
    /// choose Npgsql's for the code and migrations of this namespace.
    /// </summary>
    internal static class IndexBuilderExtensionMethods
    {
        public static IndexBuilder IncludeProperties(this IndexBuilder indexBuilder, params string[] propertyNames)
            => NpgsqlIndexBuilderExtensions.IncludeProperties(indexBuilder, propertyNames);

        public static IndexBuilder<T> IncludeProperties<T>(this IndexBuilder<T> indexBuilder, Expression<Func<T, object?>> includeExpression)
            => NpgsqlIndexBuilderExtensions.IncludeProperties(indexBuilder, includeExpression);
    }
}
