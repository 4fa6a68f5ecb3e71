using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace RelaxMeDude2.Data
{
    /// <summary>
    /// Reads the content lists shipped in SeedData.json.
    /// </summary>
    public static class SeedData
    {
        /// <summary>
        /// Writes each seed key that the properties lack; true if any was written.
        /// </summary>
        public static bool Fill(IDictionary<string, object> properties)
        {
            var written = false;
            using (var reader = new StreamReader(typeof(SeedData).Assembly.GetManifestResourceStream("RelaxMeDude2.Data.SeedData.json")))
            {
                foreach (var key in JObject.Parse(reader.ReadToEnd()).Properties())
                {
                    if (!properties.ContainsKey(key.Name))
                    {
                        properties[key.Name] = key.Value.Type == JTokenType.Boolean ? (object)(bool)key.Value : key.Value.ToString(Newtonsoft.Json.Formatting.None);
                        written = true;
                    }
                }
            }
            return written;
        }
    }
}
