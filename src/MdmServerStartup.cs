/*
 * Runs once when the host starts. It opens a scope through StartAdminScope, resolves the storage
 * from that scope and updates the storage schema. It then deserializes a built-in sample module
 * with the configured JSON options, discarding both the result and any exception. The scope is
 * disposed in a finally block whether or not these steps succeed, and stopping the host does no
 * work.
 */
using System.Threading;
using System.Text.Json;
using System.Threading.Tasks;
using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Cyriren.Mdm.Metadata;
using Cyriren.Mdm.Storage;

namespace Cyriren.Mdm
{
    internal class MdmServerStartup : IHostedService
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly IMdmServerConfiguration _configuration;

        public MdmServerStartup(IServiceProvider serviceProvider, IMdmServerConfiguration configuration)
        {
            _serviceProvider = serviceProvider;
            _configuration = configuration;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            // The scope is created outside the try, so a failure inside StartAdminScope leaves
            // nothing to dispose.
            var scope = _serviceProvider.StartAdminScope();
            
            try
            {
                // Resolved from the scope rather than the root provider, so scoped storage
                // services come from this scope and are released with it.
                var storage = scope.ServiceProvider.GetRequiredService<IMdmStorage>();

                // A failure here propagates out of StartAsync after the finally block disposes the
                // scope, which stops the host from starting.
                await storage.UpdateSchema(cancellationToken);
                
                // Sample module: one entity with string, date and nested-reference properties, two
                // of which refer to a nested Address type, plus list item layouts for both the
                // entity and the nested type.
                var jsonToTest = @"{
  ""BundleId"": ""Mdm.TestModule"",
  ""BaseVersionNumber"": 1,
  ""Name"": ""TestModule"",
  ""DisplayName"": null,
  ""Entities"": [
    {
      ""Name"": ""TestEntity"",
      ""DisplayName"": ""Тестовая сущность v3"",
      ""CollectionDisplayName"": ""Тестовые сущности v3"",
      ""Properties"": [
        {
          ""$type"": ""string"",
          ""Name"": ""Name"",
          ""DisplayName"": ""Полное наименование"",
          ""UseForSearch"": true
        },
        {
          ""$type"": ""string"",
          ""Name"": ""ShortName"",
          ""DisplayName"": ""Краткое наименование"",
          ""UseForSearch"": true
        },
        {
          ""$type"": ""string"",
          ""Name"": ""Description"",
          ""DisplayName"": ""Описание"",
          ""UseForSearch"": false
        },
        {
          ""$type"": ""date"",
          ""Name"": ""CreationDate"",
          ""DisplayName"": ""Дата ввода в эксплуатацию"",
          ""UseForSearch"": true
        },
        {
          ""$type"": ""nested-reference"",
          ""Name"": ""Address"",
          ""ReferenceType"": ""Address"",
          ""DisplayName"": ""Юридический адрес"",
          ""UseForSearch"": true
        },
        {
          ""$type"": ""nested-reference"",
          ""Name"": ""PostAddress"",
          ""ReferenceType"": ""Address"",
          ""DisplayName"": ""Почтовый адрес"",
          ""UseForSearch"": true
        }
    ],
      ""ListItemLayout"": {
        ""type"": ""text-with-description"",
        ""TextProperty"": ""Name"",
        ""DescriptionProperty"": ""ShortName""
      },
      ""TitlePropertyName"": null,
      ""NestedTypes"": [
        {
          ""Name"": ""Address"",
          ""DisplayName"": ""Адрес"",
          ""CollectionDisplayName"": ""Адреса"",
          ""Properties"": [
            {
              ""$type"": ""string"",
              ""Name"": ""Country"",
              ""DisplayName"": ""Страна"",
              ""UseForSearch"": false
            },
            {
              ""$type"": ""string"",
              ""Name"": ""Region"",
              ""DisplayName"": ""Регион/область"",
              ""UseForSearch"": false
            },
            {
              ""$type"": ""string"",
              ""Name"": ""ZipCode"",
              ""DisplayName"": ""Почтовый индекс"",
              ""UseForSearch"": true
            },
            {
              ""$type"": ""string"",
              ""Name"": ""Location"",
              ""DisplayName"": ""Населенный пункт"",
              ""UseForSearch"": true
            },
            {
              ""$type"": ""string"",
              ""Name"": ""Street"",
              ""DisplayName"": ""Улица"",
              ""UseForSearch"": false
            },
            {
              ""$type"": ""string"",
              ""Name"": ""Building"",
              ""DisplayName"": ""Дом"",
              ""UseForSearch"": false
            },
            {
              ""$type"": ""string"",
              ""Name"": ""OfficeNumber"",
              ""DisplayName"": ""Номер офиса"",
              ""UseForSearch"": false
            }
        ],
          ""ListItemLayout"": {
            ""type"": ""text"",
            ""TextProperty"": ""Street""
          },
          ""TitlePropertyName"": null
        }
      ]
    }
  ]
}";

                try
                {
                    // Only the parse itself has an effect: the result is not kept, and any
                    // exception is swallowed so that host startup continues either way.
                    JsonSerializer.Deserialize<MdmModule>(jsonToTest, _configuration.Value.JsonOptions);
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                scope.Dispose();
            }
        }
        
        /// <summary>
        /// StartAsync holds nothing after it returns, so there is nothing to stop.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
