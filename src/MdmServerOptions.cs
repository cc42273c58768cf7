/*
 * User-facing server options. PostConfigure copies only the values that were set onto
 * MdmServerConfiguration, so defaults stay in place otherwise; for example, the timeout stays at
 * 30 seconds unless it is set.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Cyriren.Mdm
{
    public class MdmServerOptions
    {
        private readonly IServiceCollection _services;
        
        public int? ConnectionTimeoutInSeconds { get; set; }

        internal MdmServerOptions(IServiceCollection services)
        {
            _services = services;
        }

        public StorageDataProvider? DataProvider { get; set; }

        public string ConnectionString { get; set; }

        public MdmServerOptions AddEntityType<T>(EntityTypeDescriptor<T> typeDescriptor)
        {
            // Registered as a transient whose factory returns the same descriptor instance on
            // every resolution; returning this lets calls chain.
            _services.AddTransient<IEntityTypeDescriptor>(_ => typeDescriptor);

            return this;
        }

        internal void PostConfigure(MdmServerConfiguration configuration)
        {
            if (DataProvider.HasValue)
            {
                configuration.DataProvider = DataProvider.Value;
            }
            
            if (ConnectionString is not null)
            {
                configuration.ConnectionString = ConnectionString;
            }

            if (ConnectionTimeoutInSeconds.HasValue)
            {
                configuration.ConnectionTimeoutInSeconds = ConnectionTimeoutInSeconds.Value;
            }
        }
    }
}
