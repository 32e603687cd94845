/*
 * xUnit tests of RandomDataGenerator and RandomDataTemplate, driven by a people template with one
 * field for each kind of rule: typed values, a date range in days, lookups into a cities table
 * file, fixed value lists, a formula, a character set with lengths, rounding, and a lookup into a
 * file that does not exist. writeTemplate writes the files to a new temp folder and loads the
 * template from there. The template names cities.json with no folder, and the tests expect its
 * rows to be found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace CYMEVEL.Data.Random.Tests
{
    public class RandomDataGeneratorTests
    {
        /// <summary>
        /// Population is never named by a template field, and the first test expects no Population
        /// column, so only the columns that fields name are copied from a lookup table.
        /// </summary>
        private const string Cities = @"[
            { ""City"": ""Lisbon"", ""Country"": ""Portugal"", ""Population"": 545000 },
            { ""City"": ""Oslo"", ""Country"": ""Norway"", ""Population"": 709000 },
            { ""City"": ""Quito"", ""Country"": ""Ecuador"", ""Population"": 2800000 }
        ]";

        private const string People = @"{ ""Name"": ""people"", ""Fields"": [
            { ""Name"": ""Id"", ""Type"": ""Guid"" },
            { ""Name"": ""Joined"", ""Type"": ""DateTime"", ""MinValue"": 30 },
            { ""Name"": ""City"", ""DataTableName"": ""cities.json"" },
            { ""Name"": ""Country"", ""DataTableName"": ""cities.json"" },
            { ""Name"": ""Status"", ""PossibleValues"": [ ""new"", ""old"" ] },
            { ""Name"": ""Age"", ""Type"": ""Integer"", ""MinValue"": 18, ""MaxValue"": 65 },
            { ""Name"": ""Months"", ""Type"": ""Double"", ""Formula"": ""Age * 12"" },
            { ""Name"": ""Code"", ""ValidChars"": ""AB"", ""MinLength"": 2, ""MaxLength"": 5 },
            { ""Name"": ""Price"", ""Type"": ""Decimal"", ""MinValue"": 1, ""MaxValue"": 2, ""Round"": 2 },
            { ""Name"": ""Weight"", ""Type"": ""Float"", ""MinValue"": 0.5, ""MaxValue"": 1.5, ""Round"": 1 },
            { ""Name"": ""Region"", ""DataTableName"": ""regions.json"" }
        ] }";

        /// <summary>
        /// regions.json is never written, so the Region field always has a missing lookup file.
        /// </summary>
        private static RandomDataTemplate writeTemplate()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "cities.json"), Cities);
            File.WriteAllText(Path.Combine(folder, "people.json"), People);
            return RandomDataTemplate.FromFile(Path.Combine(folder, "people.json"));
        }

        [Fact]
        public void GenerateDataSet_FillsEveryFieldByItsRules()
        {
            // The time is taken before generation so that every Joined value, expected to fall
            // within the last 30 days, can be bounded on both sides.
            DateTime before = DateTime.Now;
            DataTable table = RandomDataGenerator.GenerateDataSet(writeTemplate(), 60).Tables["people"];

            Assert.Equal(60, table.Rows.Count);
            // Columns follow field order. A field without a Type gives string, Integer gives int,
            // and Float gives float.
            Assert.Equal(new[] { typeof(Guid), typeof(DateTime), typeof(string), typeof(string), typeof(string), typeof(int), typeof(double), typeof(string), typeof(decimal), typeof(float), typeof(string) },
                         table.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.False(table.Columns.Contains("Population"));

            var cities = new[] { "Lisbon/Portugal", "Oslo/Norway", "Quito/Ecuador" };
            foreach (DataRow row in table.Rows)
            {
                DateTime joined = (DateTime)row["Joined"];
                Assert.InRange(joined, before.AddDays(-30), DateTime.Now);
                // City and Country both name cities.json and must come from the same row, so
                // Oslo/Norway passes and Oslo/Ecuador fails.
                Assert.Contains(row["City"] + "/" + row["Country"], cities);
                Assert.Contains((string)row["Status"], new[] { "new", "old" });
                Assert.InRange((int)row["Age"], 18, 65);
                // The formula reads Age from the same row: an Age of 40 must give a Months value
                // of exactly 480.0.
                Assert.Equal((int)row["Age"] * 12.0, (double)row["Months"]);
                // MinLength 2 and MaxLength 5 are expected to give lengths 2 to 4, so MaxLength
                // acts as an exclusive bound.
                Assert.Matches("^[AB]{2,4}$", (string)row["Code"]);
                decimal price = (decimal)row["Price"];
                Assert.InRange(price, 1m, 2m);
                // A value rounded to 2 places must not change when rounded again: 1.37 passes and
                // 1.375 would fail.
                Assert.Equal(Math.Round(price, 2), price);
                float weight = (float)row["Weight"];
                Assert.InRange(weight, 0.5f, 1.5f);
                Assert.Equal((float)Math.Round(weight, 1), weight);
                // The missing regions.json yields DBNull in every row instead of an exception.
                Assert.True(row.IsNull("Region"));
            }
        }

        [Fact]
        public void AttachedDataTable_IsUsedBeforeTheFile_AndIsNotCloned()
        {
            RandomDataTemplate template = writeTemplate();
            DataTable attached = new DataTable();
            attached.Columns.Add("City");
            attached.Columns.Add("Country");
            attached.Rows.Add("Hanoi", "Vietnam");
            // Attaching a table to Country only: the test expects this table to be used for
            // Country instead of cities.json.
            template.Fields.Find(f => f.Name == "Country").DataTable = attached;

            DataTable table = RandomDataGenerator.GenerateDataTable(template, 20);

            // Country's attached row also overwrites the City copied from the file.
            Assert.All(table.Rows.Cast<DataRow>(), row => Assert.Equal("Hanoi/Vietnam", row["City"] + "/" + row["Country"]));

            // A clone keeps DataTableName but not the attached DataTable, so the copy would read
            // cities.json again.
            RandomDataField copy = template.Fields.Find(f => f.Name == "Country").Clone();
            Assert.Null(copy.DataTable);
            Assert.Equal("cities.json", copy.DataTableName);
        }

        [Fact]
        public void GenerateDataSet_OverridingFieldsReplaceSameNamedFieldsForThatGenerationOnly()
        {
            RandomDataTemplate template = writeTemplate();
            RandomDataField price = template.Fields.Find(f => f.Name == "Price");
            // "price" in lower case is expected to replace Price, so names match without regard to
            // case. Unknown has no counterpart, and the column count check below shows it adds no
            // column. The int values 5 and 6 are expected back as decimals.
            var overriding = new List<RandomDataField>
            {
                new RandomDataField { Name = "price", Type = RandomFieldType.Decimal, PossibleValues = new List<object> { 5, 6 } },
                new RandomDataField { Name = "Unknown", Type = RandomFieldType.Integer }
            };

            DataTable table = RandomDataGenerator.GenerateDataSet(template, 30, overriding).Tables[0];

            Assert.Equal(template.Fields.Count, table.Columns.Count);
            Assert.All(table.Rows.Cast<DataRow>(), row =>
            {
                Assert.Contains((decimal)row["Price"], new[] { 5m, 6m });
                Assert.InRange((int)row["Age"], 18, 65);
                Assert.Equal((int)row["Age"] * 12.0, (double)row["Months"]);
            });
            // The template keeps the same Price instance, still without possible values, so the
            // override lasts for this one call only.
            Assert.Same(price, template.Fields.Find(f => f.Name == "Price"));
            Assert.False(price.HasPossibleValues);
        }

        [Fact]
        public void FromFile_MissingFileThrows()
        {
            string fileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            // FromFile lets the missing file's FileNotFoundException reach the caller instead of
            // returning an empty template.
            Assert.Throws<FileNotFoundException>(() => RandomDataTemplate.FromFile(fileName));
        }
    }
}
