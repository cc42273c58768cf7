/*
 * Registers and maps the MDM server. AddMdmServer fills the service collection with the storage,
 * server, metadata, search, compiler and content-building services, and UseMdmServer exposes the
 * ping endpoint, the HTTP handlers, the events hub and the search API under one route prefix.
 * Configuration is bound from the "Mdm" section, and the caller's options then adjust it through a
 * post-configure step. The database provider is chosen at resolve time from that configuration.
 * HTTP handlers and build steps are found by scanning this assembly, so new implementations in it
 * are registered without further code.
 */
using Cyriren.Mdm.Storage.EF;
using Cyriren.Mdm.Storage.EF.PostgreSql;
using Cyriren.Mdm.Storage;
using Microsoft.EntityFrameworkCore.SqlServer.Infrastructure.Internal;
using Cyriren.Mdm.Storage.EF.SqlServer;
using Microsoft.EntityFrameworkCore;
using Cyriren.Search.Server;
using System.Collections.Concurrent;
using Cyriren.SearchEngine;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System.Reflection;
using Cyriren.Mdm.Http;
using Cyriren.Mdm.Events;
using Cyriren.Mdm.Utils.ContentBuilder;
using Cyriren.Mdm.Compiler;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;

namespace Cyriren.Mdm;

public static class ServiceCollectionsExtensionMethods
{
    public static IServiceCollection AddMdmServer(this IServiceCollection services, Action<MdmServerOptions>? buildOptions = null)
    {
        services.AddSignalR();
        services.AddSingleton<IMdmClientsManager, MdmClientsManager>();
        services.AddOptions<MdmServerConfiguration>()
                .BindConfiguration("Mdm");

        // The callback runs at once, while the collection can still change, because
        // MdmServerOptions wraps these same services. Its PostConfigure is applied to the
        // configuration after the section is bound.
        var serverOptions = new MdmServerOptions(services);
        buildOptions?.Invoke(serverOptions);

        services.PostConfigure<MdmServerConfiguration>(serverOptions.PostConfigure);

        // Both contexts are always registered. Each one applies its provider only when
        // DataProvider selects it and a connection string is set; otherwise its options are left
        // unconfigured.
        services.AddDbContext<PostgreSqlMdmDbContext>((sp, contextOptions) =>
        {
            var options = sp.GetService<IOptions<MdmServerConfiguration>>();

            if (options is null || options.Value.DataProvider != StorageDataProvider.PostgreSql || options.Value.ConnectionString is null)
            {
                return;
            }

            contextOptions.UseNpgsql(options.Value.ConnectionString, postgreSqlOptions =>
            {
                postgreSqlOptions.CommandTimeout(options.Value.ConnectionTimeoutInSeconds);
            });
        }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        services.AddDbContext<SqlServerMdmDbContext>((sp, contextOptions) =>
        {
            var options = sp.GetService<IOptions<MdmServerConfiguration>>();

            if (options?.Value.DataProvider != StorageDataProvider.SqlServer || options.Value.ConnectionString is null)
            {
                return;
            }

            contextOptions.UseSqlServer(options.Value.ConnectionString, sqlServerOptions =>
            {
                sqlServerOptions.CommandTimeout(options.Value.ConnectionTimeoutInSeconds);
            });
        }, contextLifetime: ServiceLifetime.Scoped, optionsLifetime: ServiceLifetime.Scoped);

        // MdmDbContext resolves to the provider-specific context for each scope. Any DataProvider
        // other than PostgreSql or SqlServer throws NotSupportedException when the context is
        // requested.
        services.AddScoped<MdmDbContext>(sp =>
        {
            return sp.GetService<IOptions<MdmServerConfiguration>>()
                           .Value.DataProvider
                           switch
            {
                StorageDataProvider.PostgreSql => sp.GetRequiredService<PostgreSqlMdmDbContext>(),
                StorageDataProvider.SqlServer => sp.GetRequiredService<SqlServerMdmDbContext>(),
                _ => throw new NotSupportedException()
            };
        });
        services.AddScoped<IMdmStorage, MdmStorage>();
        services.AddScoped<IModulesStorage, ModuleStorage>();
        services.AddScoped<IMdmServer, MdmServer>();
        services.AddSingleton<InCodeMdmMetadataProvider>();
        services.AddSingleton<MdmModulesMetadataProvider>();
        services.AddSingleton<IMdmRuntimeService, MdmRuntimeService>();
        services.AddSingleton<IMdmServerConfiguration, UpdatableMdmServerConfiguration>();
        services.AddSingleton<IEntityTypesService, EntityTypesService>();
        services.AddSingleton<ISearchIndexManager, SearchIndexManager>();
        services.AddAssemblyHttpRequestHandlers();
        services.AddHostedService<MdmServerStartup>();
        services.AddSearchApiServices(options =>
        {
            options.UseAsyncContextResolver<SearchContextResolver>();
        });
        services.AddHttpContextAccessor();
        services.AddScoped<RequestContextService>();
        services.AddScoped<IRequestContextService>(sp => sp.GetRequiredService<RequestContextService>());
        services.AddScoped<IMdmModulesService, MdmModulesService>();

        services.AddAssemblyContentBuilders();
        services.AddSingleton<IContentBuilder,ContentBuilder>();
        services.AddSingleton<ContentBuilderFactory>();
        services.AddSingleton<IPrioritySolver, AttributeBasedPrioritySolver>();
        services.AddSingleton<ICodeCompiler, RoslynCodeCompiler>();
        services.AddSingleton<IMdmModuleCompiler, MdmModuleCompiler>();


        return services;
    }


    /// <summary>
    /// Trailing slashes are stripped and one is added back for the prefix. Route "mdm//" becomes
    /// "mdm", which gives "mdm/ping", the handler prefix "mdm/", the hub "/mdm/events" and
    /// "/mdm/search". A null or empty route maps "ping", "/events" and "/search".
    /// </summary>
    public static void UseMdmServer(this WebApplication app, string route = "mdm")
    {
        while (route != null && route.EndsWith("/"))
        {
            route = route.Substring(0, route.Length - 1);
        }

        // The ping endpoint requires an authorized caller and answers "Ready".
        app.MapGet(string.IsNullOrEmpty(route) ? "ping" : $"{route}/ping", [Microsoft.AspNetCore.Authorization.Authorize]() => "Ready");

        // Handlers are resolved from the root provider, and each one maps its own routes under the
        // prefix.
        var handlers = app.Services.GetServices<IHttpRequestHandler>();

        route = string.IsNullOrEmpty(route) ? string.Empty : route + "/";

        foreach (var handler in handlers)
        {
            handler.Map(app, route);
        }

        app.MapHub<MdmEventsHub>($"/{route}events");

        app.UseSearchApi($"/{route}search");
    }


    /// <summary>
    /// Registers as a transient handler every concrete type in this assembly that implements
    /// IHttpRequestHandler, whether directly or through a base type.
    /// </summary>
    private static void AddAssemblyHttpRequestHandlers(this IServiceCollection services)
    {
        foreach (var type in typeof(ServiceCollectionsExtensionMethods).Assembly.GetTypes())
        {
            if (!type.IsInterface && !type.IsAbstract && type.GetInterfaces().Any(x => x == typeof(IHttpRequestHandler)))
            {
                services.AddTransient(typeof(IHttpRequestHandler), type);
            }
        }
    }

    private static void AddAssemblyContentBuilders(this IServiceCollection services)
    {
        foreach (var type in typeof(ServiceCollectionsExtensionMethods).Assembly.GetTypes())
        {
            if (!type.IsInterface && !type.IsAbstract)
            {
                // Only the first closed IBuildStep<> interface of a type is used. The type is also
                // registered under itself, so it can be resolved by its concrete type as well.
                var builderInterface = type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && (x.GetGenericTypeDefinition() == typeof(IBuildStep<>)));

                if (builderInterface is not null)
                {
                    services.AddTransient(builderInterface, type);
                    services.AddTransient(type);
                }
            }
        }
    }


}
