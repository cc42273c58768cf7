using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Cyriren.Mdm.Storage.EF.SqlServer;

/// <summary>
/// Both providers declare IncludeProperties in Microsoft.EntityFrameworkCore; being nearer, these
/// choose SQL Server's for the code and migrations of this namespace.
/// </summary>
internal static class IndexBuilderExtensionMethods
{
    public static IndexBuilder IncludeProperties(this IndexBuilder indexBuilder, params string[] propertyNames)
        => SqlServerIndexBuilderExtensions.IncludeProperties(indexBuilder, propertyNames);

    public static IndexBuilder<T> IncludeProperties<T>(this IndexBuilder<T> indexBuilder, Expression<Func<T, object?>> includeExpression)
        => SqlServerIndexBuilderExtensions.IncludeProperties(indexBuilder, includeExpression);
}
