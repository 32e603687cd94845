/*
 * Fetches generated records from a remote JSON service and turns them into ADO.NET tables.
 * GenerateData builds a request path from the base path, a schema name and the stored key. It
 * downloads a JSON array and maps each object to a row, adding columns as property names first
 * appear. Both GenerateDataSet overloads call GenerateData once per name, one after another, and
 * gather the tables into one DataSet.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYMEVEL.Data.Random
{
    public class MockarooClient
    {
        /// <summary>
        /// Checked only when GenerateData runs, so a null or empty key passed to the constructor
        /// fails at the first request rather than at construction.
        /// </summary>
        private string m_apiKey = null;
        private string m_baseURLPath = "https://my.api.mockaroo.com";

        /// <summary>
        /// The address of the service; points the client at another server, such as a local
        /// stand-in.
        /// </summary>
        public string BaseURLPath
        {
            get { return m_baseURLPath; }
            set { m_baseURLPath = value; }
        }

        public MockarooClient(string apiKey)
        {
            m_apiKey = apiKey;
        }


        public DataTable GenerateData(string apiName)
        {
            if (String.IsNullOrEmpty(m_apiKey))
                throw new Exception("No API Key provided");

            String url = m_baseURLPath;
            DataTable dataTable = new DataTable();

            // A base path with or without a trailing slash gives the same result; for apiName
            // "users" the path then gains "users.json?key=" followed by the key.
            if (!url.EndsWith("/"))
                url += "/";

            url += apiName + ".json?key=" + m_apiKey;

            using (WebClient client = new WebClient())
            {
                String data = client.DownloadString(url);
                // The response must be a JSON array; a single top-level object makes JArray.Parse
                // throw.
                JArray array = JArray.Parse(data);

                foreach (JToken token in array)
                {
                    // Each JToken in the array should be a JObject because the response is an array of objects
                    if (token is JObject jsonObject)
                    {
                        // Create a new row for each JObject
                        DataRow row = dataTable.NewRow();

                        // Populate the row with data from the JObject

                        foreach (KeyValuePair<string, JToken> prop in jsonObject)
                        {
                            String propname = prop.Key;
                            object value = prop.Value.Value<object>();

                            if (value is JValue jv)
                            {
                                value = jv.ToObject<object>();
                            }

                            if (value != null)
                            {
                                // A column takes the type of the first non-null value seen for
                                // that property, and null values are skipped, so those cells stay
                                // DBNull.
                                if (!dataTable.Columns.Contains(propname))
                                {
                                    dataTable.Columns.Add(propname, value.GetType());
                                }

                                row[propname] = value;
                            }
                        }

                        // Add the row to the DataTable
                        dataTable.Rows.Add(row);
                    }
                }
            }

            dataTable.TableName = apiName;

            return dataTable;
        }

        public DataSet GenerateDataSet(string apiName)
        {
            return GenerateDataSet(new string[] { apiName });
        }

        public DataSet GenerateDataSet(string[] apiNames)
        {
            DataSet dataSet = new DataSet();

            foreach (var name in apiNames)
            {
                // Null or empty names are skipped; a repeated name yields a second table with the
                // same name, which DataSet.Tables.Add rejects by throwing.
                if (!String.IsNullOrEmpty(name))
                {
                    DataTable dt = GenerateData(name);
                    dataSet.Tables.Add(dt);
                }
            }

            return dataSet;
        }
    }
}
