using System.Data;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace CYMEVEL.Data.Common
{
    /// <summary>
    /// Reads and writes a DataTable as a JSON array of objects: a column per property, a row per
    /// object.
    /// </summary>
    public static class JsonDataTableConverter
    {
        public static DataTable FromJsonFile(string fileName)
        {
            string json = File.ReadAllText(fileName, Encoding.UTF8);
            return JsonConvert.DeserializeObject<DataTable>(json);
        }

        public static string ToJson(DataTable table, bool indented)
        {
            return JsonConvert.SerializeObject(table, indented ? Formatting.Indented : Formatting.None);
        }
    }
}
