/*
 * Builds a DataSet in one of two ways and prints each table's name followed by its indented JSON.
 * With --mockaroo it fetches the named APIs through MockarooClient; with two arguments it
 * generates rows from a JSON template. Any other argument shape prints usage and returns 2, and
 * success returns 0.
 */
using System;
using System.Data;
using System.Linq;
using CYMEVEL.Data.Common;

namespace CYMEVEL.Data.Random.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            DataSet dataSet;

            // The flag must come first and needs at least four arguments, so everything from
            // args[3] on is an API name: "--mockaroo url key a b" asks for a and b.
            if (args.Length >= 4 && args[0] == "--mockaroo")
            {
                // --mockaroo <baseURL> <key> <api>...
                MockarooClient client = new MockarooClient(args[2]);
                client.BaseURLPath = args[1];
                dataSet = client.GenerateDataSet(args.Skip(3).ToArray());
            }
            else if (args.Length == 2)
            {
                // <template.json> <rows>
                RandomDataTemplate template = RandomDataTemplate.FromFile(args[0]);
                // A row count that is not a number makes Int32.Parse throw, and nothing catches
                // it, so the program ends with an unhandled exception instead of printing usage.
                dataSet = RandomDataGenerator.GenerateDataSet(template, Int32.Parse(args[1]));
            }
            else
            {
                Console.Error.WriteLine("Usage: Example <template.json> <rows>");
                Console.Error.WriteLine("       Example --mockaroo <baseURL> <key> <api>...");
                return 2;
            }

            foreach (DataTable table in dataSet.Tables)
            {
                Console.WriteLine(table.TableName + ":");
                Console.WriteLine(JsonDataTableConverter.ToJson(table, true));
            }

            return 0;
        }
    }
}
