/*
 * Holds a named list of field descriptions read from JSON, plus the path of the file it came from,
 * which the generator uses to find lookup table files.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;

namespace CYMEVEL.Data.Random
{
    #region Enums for Fixed Values

    /// <summary>
    /// Each value selects a column type in the generator; String is also the default for a field.
    /// </summary>
    public enum RandomFieldType
    {
        String,
        Double,
        Decimal,
        Float,
        DateTime,
        Integer,
        Guid
    }

    #endregion
    public class RandomDataTemplate
    {
        /// <summary>
        /// Set only by FromFile; a template made by FromJson has none, which fails once a field
        /// names a lookup table.
        /// </summary>
        [JsonIgnore()]
        public string FileName { get; set; }

        public List<RandomDataField> Fields { get; set; } = new List<RandomDataField>();

        public String Name { get; set; }

        public static RandomDataTemplate FromJson(String json)
        {  
            return JsonConvert.DeserializeObject<RandomDataTemplate>(json);            
        }

        public static RandomDataTemplate FromFile(String fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Cannot find input file: " + fileName, fileName);

            string json = File.ReadAllText(fileName, Encoding.UTF8);

            RandomDataTemplate template = RandomDataTemplate.FromJson(json);
            template.FileName = fileName;

            return template;
        }
    }
}
