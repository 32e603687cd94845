/*
 * Describes how one generated column gets its values: from a lookup table, a fixed list, a
 * formula, a character set, or a numeric or date range. The Has properties report which of these
 * are set, and the generator checks them in a fixed order to pick one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;

namespace CYMEVEL.Data.Random
{
    [Serializable]
    public class RandomDataField
    {
       
        public string DataTableName { get; set; }

        [JsonIgnore()] // Ignore to save to Json, but used to generate fields directly from DataTable
        public DataTable DataTable { get; set; }

        public string Name { get; set; }

        public List<Object> PossibleValues { get; set; } = new List<object>();

        public RandomFieldType Type { get; set; } = RandomFieldType.String;

        public object MinValue { get; set; } 

        public object MaxValue { get; set; } 

        public int? MinLength { get; set; } 

        public int? MaxLength { get; set; } 
        
        public string Formula { get; set; } 

        public string ValidChars { get; set; } 

        public int? Round { get; set; } 

        public bool HasPossibleValues
        {
            get
            {
                return PossibleValues != null && PossibleValues.Count > 0;
            }
        }

        public bool HasFormula
        {
            get
            {
                return !String.IsNullOrEmpty(Formula);
            }
        }

        public bool HasValidChars
        {
            get
            {
                return !String.IsNullOrEmpty(ValidChars); 
            }
        }

        /// <summary>
        /// Tests only DataTableName; a field given just an in-memory DataTable reports false here,
        /// so the generator checks DataTable separately.
        /// </summary>
        public bool HasDataTable
        {
            get
            {
                return !String.IsNullOrEmpty(DataTableName);
            }
        }

        /// <summary>
        /// The JSON round trip gives a copy whose DataTable is null because of JsonIgnore, and
        /// whose object-typed values come back as Json.NET's own types, so an int in MinValue or
        /// PossibleValues returns as a long.
        /// </summary>
        public RandomDataField Clone()
        {
            string jsonTemplate = JsonConvert.SerializeObject(this);
            return JsonConvert.DeserializeObject<RandomDataField>(jsonTemplate);
        }
    }
}
