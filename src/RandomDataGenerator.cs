/*
 * Fills a DataTable with maxItems rows of random values described by a template's fields.
 * GenerateDataTable first makes one typed column per field, storing the field on the column, and
 * loads any named lookup tables from JSON files beside the template. It then builds each row by
 * visiting the fields in template order, taking each value from the first source that applies and
 * recording it by name so formulas can read it. Fields in overridingFields that match no template
 * field name are ignored.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CYMEVEL.Data.Common;
using Jurassic;
using System.IO;

namespace CYMEVEL.Data.Random
{
    public class RandomDataGenerator
    {
        /// <summary>
        /// Looks for a file named tableName in the template file's directory and returns an empty
        /// table when none exists; template.FileName must be set, as FromFile does, since a null
        /// directory makes Path.Combine throw.
        /// </summary>
        private static DataTable getJsonDataTable(string tableName, RandomDataTemplate template)
        {
            DataTable dataTable = new DataTable();
            string fileName = Path.Combine(Path.GetDirectoryName(template.FileName), tableName);
            if(File.Exists(fileName))
            {
                dataTable = JsonDataTableConverter.FromJsonFile(fileName);
            }

            return dataTable;
        }

        private static string getDataTableJson(DataTable table)
        {
            return JsonDataTableConverter.ToJson(table, false);
        }

        /// <summary>
        /// Scales NextDouble, which lies in [0, 1), into [minimum, maximum); for 10 and 20 a draw
        /// of 0.25 gives 12.5.
        /// </summary>
        private static double getRandomNumber(double minimum, double maximum)
        {
            System.Random random = new System.Random();
            return random.NextDouble() * (maximum - minimum) + minimum;
        }

        public static DataSet GenerateDataSet(RandomDataTemplate template,
                                              int maxItems = 1000,
                                              List<RandomDataField> overridingFields = null)
        {
            DataSet dataSet = new DataSet();

            DataTable table = GenerateDataTable(template, maxItems, overridingFields);
            dataSet.Tables.Add(table);

            return dataSet;
        }

        public static DataTable GenerateDataTable(RandomDataTemplate template,
                                              int maxItems = 1000,
                                              List<RandomDataField> overridingFields = null)
        {
            DataTable dataTable = new DataTable();
            // Keyed case-insensitively by DataTableName, so names differing only in case share one
            // entry.
            Dictionary<String, DataTable> associatedTables = new Dictionary<string, DataTable>(StringComparer.CurrentCultureIgnoreCase);

            if (!String.IsNullOrEmpty(template.Name))
                dataTable.TableName = template.Name;

            ScriptEngine engine = new ScriptEngine();

            // A field of overridingFields replaces the template's field of the same name for this
            // generation only.
            List<RandomDataField> fields = template.Fields.ConvertAll(f => overridingFields?.Find(o => String.Equals(o.Name, f.Name, StringComparison.OrdinalIgnoreCase)) ?? f);

            foreach (var field in fields)
            {
                // String is the fallback column type, used for RandomFieldType.String and any
                // value the switch does not list.
                Type dataType = typeof(String);                

                switch(field.Type)
                {
                    case RandomFieldType.DateTime:
                        dataType = typeof(DateTime);
                        break;

                    case RandomFieldType.Double:
                        dataType = typeof(Double);
                        break;

                    case RandomFieldType.Float:
                        dataType = typeof(Single);
                        break;

                    case RandomFieldType.Decimal:
                        dataType = typeof(Decimal);
                        break;

                    case RandomFieldType.Integer:
                        dataType = typeof(Int32);
                        break;


                    case RandomFieldType.Guid:
                        dataType = typeof(Guid);
                        break;
                }

                // Columns are added by field name, so two fields with the same name make
                // Columns.Add throw.
                dataTable.Columns.Add(field.Name, dataType).ExtendedProperties["Field"] = field;

                if(field.HasDataTable)
                {
                    // Each field naming a table reloads its file, so a name used by several fields
                    // is read once per field and the last load is kept.
                    DataTable associatedTable = getJsonDataTable(field.DataTableName, template);

                    // No matter what we add it to the associatedTables so we have a list of all files and can indicate missing data files later.
                    associatedTables[field.DataTableName] = associatedTable;
                }
                
            }

            
            System.Random random = new System.Random();

            for(int i = 0; i < maxItems; i++)
            {
                DataRow row = dataTable.NewRow();
                
                // Holds this row's values by column name for the formula branch; fields listed
                // after a formula are not yet set here when it runs.
                var namedValues = new Dictionary<string, object>();

                foreach (var field in fields)
                {
                    object value = null;


                    // The branches are tried in this order, so a Guid field ignores its other
                    // settings and a lookup table wins over PossibleValues, Formula and
                    // ValidChars.
                    if (field.Type == RandomFieldType.Guid)
                    {
                        value = Guid.NewGuid();
                    }
                    else if(field.HasDataTable || field.DataTable != null)
                    {                        
                        // An in-memory DataTable takes precedence over the table loaded from
                        // DataTableName.
                        DataTable table = field.DataTable != null ? field.DataTable : associatedTables[field.DataTableName];

                        // An empty or missing lookup file leaves value null, so the cell stays
                        // DBNull.
                        if (table.Rows.Count > 0)
                        {
                            int randomRowIndex = random.Next(0, table.Rows.Count);
                            DataRow randomRow = table.Rows[randomRowIndex];

                            // The source table must have a column named like the field, or this
                            // lookup throws; a DBNull read here is not null and is stored as is.
                            value = randomRow[field.Name];

                            // Every same-named, non-null column of the picked row is copied as
                            // well, so one lookup fills sibling columns; later fields may
                            // overwrite them.
                            foreach (DataColumn column in table.Columns)
                            {
                                if (dataTable.Columns.Contains(column.ColumnName))
                                {
                                    if(!Convert.IsDBNull(randomRow[column.ColumnName] ))
                                    {
                                        row[column.ColumnName] = randomRow[column.ColumnName];
                                        namedValues[column.ColumnName] = randomRow[column.ColumnName];
                                    }
                                }
                            }
                        }
                    }
                    else if (field.HasPossibleValues)
                    {
                        value = field.PossibleValues[random.Next(0, field.PossibleValues.Count)];
                    }
                    else if(field.HasFormula)
                    {
                        DataColumn column = dataTable.Columns[field.Name];
                        // The engine is created once per call, so globals persist across rows: a
                        // name without a value in this row still holds its value from an earlier
                        // row.
                        foreach (var pair in namedValues)
                        {
                            if (pair.Value is DateTime || pair.Value is Guid)
                            {
                                // DateTime and Guid values are not passed to the script engine,
                                // which takes neither
                            }
                            else
                            {
                                engine.SetGlobalValue(pair.Key, pair.Value);
                            }
                        }

                        value = engine.Evaluate(field.Formula);

                        if (value != null)
                        {
                            // The result is converted to the column's type; for an Integer column
                            // a result of 3.7 becomes 4.
                            value = Convert.ChangeType(value, column.DataType);
                        }
                    }
                    else if(field.HasValidChars)
                    {
                        if (field.Type == RandomFieldType.String)
                        {
                            int minLength = 1;
                            int maxLength = 1;
                            string result = String.Empty;

                            if (field.MinLength.HasValue)
                                minLength = field.MinLength.Value;

                            if (field.MaxLength.HasValue)
                                maxLength = field.MaxLength.Value;

                            // Next excludes its upper bound, so MinLength 3 and MaxLength 6 give 3
                            // to 5 characters; with neither set Next(1, 1) returns 1, and
                            // MinLength above MaxLength makes Next throw.
                            int numChars = random.Next(minLength, maxLength);
                            for (int j = 0; j < numChars; j++)
                            {
                                result += field.ValidChars[random.Next(0, field.ValidChars.Length)];
                            }

                            value = result;
                        }
                        
                    }
                    else
                    {
                        if(field.Type == RandomFieldType.DateTime)
                        {
                            DateTime startDate = DateTime.Now;
                            int minDaysAddSubtract = 0;
                            int maxDaysAddSubtract = 0;

                            if(field.MinValue != null)
                            {
                                minDaysAddSubtract = Convert.ToInt32(field.MinValue);
                            }

                            if(minDaysAddSubtract != 0 || maxDaysAddSubtract != 0)
                            {
                                // Only MinValue is read, as a day count; it is made negative while
                                // the upper bound stays 0, so MinValue 30 or -30 gives an offset
                                // from -30 to -1 days, and a missing or zero MinValue keeps the
                                // current time.
                                minDaysAddSubtract = Math.Abs(minDaysAddSubtract) * -1;
                                              

                                int randomAdjustment = random.Next(minDaysAddSubtract, maxDaysAddSubtract);
                                startDate = startDate.AddDays(randomAdjustment);
                            }

                            value = startDate;
                        }
                        else if(field.Type == RandomFieldType.Double 
                           || field.Type == RandomFieldType.Decimal 
                           || field.Type == RandomFieldType.Float 
                           || field.Type == RandomFieldType.Integer)
                        {
                            double minVal = 0;
                            double maxVal = 1000;

                            if (field.MinValue != null)
                            {
                                minVal = Convert.ToDouble(field.MinValue);
                            }

                            if (field.MaxValue != null)
                            {
                                maxVal = Convert.ToDouble(field.MaxValue);
                            }

                            double rndVal = getRandomNumber(minVal, maxVal);

                            if(field.Round.HasValue)
                            {
                                // Math.Round accepts 0 to 15 digits and throws outside that range;
                                // Round 2 turns 12.3456 into 12.35.
                                rndVal = Math.Round(rndVal, field.Round.Value);
                            }
                            // Convert.ToInt32 rounds halves to the nearest even number, so 4.5
                            // becomes 4 and 5.5 becomes 6, and a range beyond Int32 can make it
                            // throw.
                            if (field.Type == RandomFieldType.Decimal)
                                value = Convert.ToDecimal(rndVal);
                            else if (field.Type == RandomFieldType.Float)
                                value = Convert.ToSingle(rndVal);
                            else if (field.Type == RandomFieldType.Integer)
                                value = Convert.ToInt32(rndVal);
                            else
                                value = rndVal;
                        }
                    }

                    // Might be empty / not everything's populated because it's to a data table
                    if (value != null)
                    {
                        namedValues[field.Name] = value;
                        row[field.Name] = value;
                    }
                }

                dataTable.Rows.Add(row);
            }

            return dataTable;
        }
    }
}
