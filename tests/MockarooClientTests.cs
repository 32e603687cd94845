/*
 * xUnit tests that run MockarooClient against the local MockarooStub server. xUnit creates a new
 * instance for each test, so every test gets its own temp folder holding two templates, its own
 * free loopback port, and a stub started with key "test-key" that serves 4 rows per request.
 * Dispose closes that listener.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CYMEVEL.Data.Random.Stubs;
using Xunit;

namespace CYMEVEL.Data.Random.Tests
{
    public class MockarooClientTests : IDisposable
    {
        private readonly HttpListener m_stub;
        private readonly string m_baseURL;

        public MockarooClientTests()
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            // Nickname names missing.json, which is never written, and the first test expects
            // people to have only two columns, so this field reaches the client without a column.
            File.WriteAllText(Path.Combine(folder, "people.json"), @"{ ""Fields"": [
                { ""Name"": ""Name"", ""PossibleValues"": [ ""Ann"", ""Bob"" ] },
                { ""Name"": ""Age"", ""Type"": ""Integer"", ""MinValue"": 18, ""MaxValue"": 65 },
                { ""Name"": ""Nickname"", ""DataTableName"": ""missing.json"" } ] }");
            File.WriteAllText(Path.Combine(folder, "orders.json"), @"{ ""Fields"": [
                { ""Name"": ""Amount"", ""Type"": ""Double"", ""MinValue"": 5, ""MaxValue"": 10, ""Round"": 2 } ] }");

            // Binding to port 0 makes the OS pick a free port. Stopping the listener at once frees
            // that port for the stub.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            m_stub = MockarooStub.Start(port, "test-key", folder, 4);
            m_baseURL = "http://127.0.0.1:" + port;
        }

        public void Dispose()
        {
            m_stub.Close();
        }

        [Fact]
        public void GenerateDataSet_FetchesEachNamedApiAsATypedTable()
        {
            MockarooClient client = new MockarooClient("test-key") { BaseURLPath = m_baseURL };

            // The empty name in the middle is expected to be skipped, so only two tables come
            // back, each named after its API.
            DataSet dataSet = client.GenerateDataSet(new[] { "people", "", "orders" });

            Assert.Equal(2, dataSet.Tables.Count);
            DataTable people = dataSet.Tables["people"];
            Assert.Equal(4, people.Rows.Count);
            Assert.Equal(2, people.Columns.Count);
            Assert.Equal(typeof(string), people.Columns["Name"].DataType);
            // Age arrives as long, and Amount below as double, because these are the types
            // Json.NET gives JSON integers and floats when it reads rows back into a DataTable,
            // not the int the generator uses locally.
            Assert.Equal(typeof(long), people.Columns["Age"].DataType);
            Assert.All(people.Rows.Cast<DataRow>(), row => Assert.InRange((long)row["Age"], 18, 65));
            DataTable orders = dataSet.Tables["orders"];
            Assert.Equal(4, orders.Rows.Count);
            Assert.Equal(typeof(double), orders.Columns["Amount"].DataType);
        }

        [Fact]
        public void GenerateData_RefusesAWrongOrEmptyKey()
        {
            MockarooClient wrong = new MockarooClient("other-key") { BaseURLPath = m_baseURL };
            // With a wrong key the stub answers 401, which reaches the caller as a WebException
            // carrying the HttpWebResponse.
            WebException ex = Assert.Throws<WebException>(() => wrong.GenerateData("people"));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)ex.Response).StatusCode);

            // Nothing listens on port 1. A plain Exception with this message, and not a
            // WebException, therefore shows that the empty key is refused before any request;
            // Assert.Throws requires exactly the type Exception here.
            MockarooClient empty = new MockarooClient("") { BaseURLPath = "http://127.0.0.1:1" };
            Assert.Equal("No API Key provided", Assert.Throws<Exception>(() => empty.GenerateData("people")).Message);
        }
    }
}
