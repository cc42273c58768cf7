/*
 * Builds the service container that AddMdmServer sets up for the SqlServer data provider, then
 * checks the resulting context's migrations against its model without querying any database. The
 * script generated from all migrations must contain a CREATE TABLE for every entity type, with
 * each mapped column inside it, plus two specific covering indexes on Models.
 */
using Cyriren.Mdm.Storage.EF;
using Cyriren.Mdm.Storage.EF.SqlServer;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm.Tests;

/// <summary>
/// With no SQL Server at hand: the context that AddMdmServer gives for DataProvider SqlServer has
/// migrations that match its model and create every table, column and index of it.
/// </summary>
public class SqlServerSchemaTests
{
    [Fact]
    public void SqlServerMigrations_CreateTheWholeModel()
    {
        // The provider and connection string come only from in-memory configuration. Nothing in
        // this test runs a query, so the server named in the string is never used.
        var services = new ServiceCollection()
            .AddLogging()
            .AddSingleton<IConfiguration>(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["Mdm:DataProvider"] = "SqlServer",
                ["Mdm:ConnectionString"] = "Server=localhost;Database=mdm;Integrated Security=true;TrustServerCertificate=true"
            }).Build());
        services.AddMdmServer();
        using var scope = services.BuildServiceProvider().CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<MdmDbContext>();

        Assert.IsType<SqlServerMdmDbContext>(db);
        // Fails if the model has changed since the last migration's snapshot.
        Assert.False(db.Database.HasPendingModelChanges());

        var script = db.GetService<IMigrator>().GenerateScript();
        foreach (var entityType in db.Model.GetEntityTypes())
        {
            var table = $"CREATE TABLE [mdm].[{entityType.GetTableName()}] (";
            Assert.Contains(table, script);
            // Cuts the script from this table's CREATE TABLE up to the first ");" after it, so the
            // column checks look only at this table's definition.
            var definition = script[script.IndexOf(table)..script.IndexOf(");", script.IndexOf(table))];
            foreach (var property in entityType.GetProperties())
            {
                // The trailing space makes the check match a whole column name followed by its
                // type. For example, "[Id] " does not match "[IdX]".
                Assert.Contains($"[{property.GetColumnName()}] ", definition);
            }
        }

        // Exact text, so key column order and the INCLUDE columns are checked too.
        Assert.Contains("CREATE INDEX [IX_Models_Type_Id_IsDeleted] ON [mdm].[Models] ([Type], [Id], [IsDeleted]) INCLUDE ([CurrentVersionId]);", script);
        Assert.Contains("CREATE INDEX [IX_Models_Type_CurrentVersionId] ON [mdm].[Models] ([Type], [CurrentVersionId]) INCLUDE ([Id]);", script);
    }
}
