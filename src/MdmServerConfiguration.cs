/*
 * Holds server settings and their defaults: a 30-second connection timeout and the JSON options
 * used for module content.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace Cyriren.Mdm
{
    internal class MdmServerConfiguration
    {
        public int ConnectionTimeoutInSeconds { get; set; } = 30;

        public MdmServerConfiguration()
        {
            // Case-insensitive property names, read-only properties skipped when writing, Basic
            // Latin and Cyrillic left unescaped, indented output and enums written as names.
            JsonOptions = new JsonSerializerOptions()
            {
                IgnoreReadOnlyProperties = true,
                PropertyNameCaseInsensitive = true,
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.BasicLatin, UnicodeRanges.Cyrillic),
                WriteIndented = true
            };
            
            JsonOptions.Converters.Add(new JsonStringEnumConverter());
        }

        public StorageDataProvider DataProvider { get; set; }

        public string ConnectionString { get; set; }

        public JsonSerializerOptions JsonOptions { get; }
    }
}
