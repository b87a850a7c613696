using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace SupportToolDataAccessLayer.Tests
{
    // Starts the SQL Server stand-in once, on the port of the App.config's connection, with the schema and the tests' rows.
    public class StandIn
    {
        public StandIn()
        {
            var source = new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["connection"].ConnectionString).DataSource;
            var server = new SqlServerStandIn(int.Parse(source.Split(',')[1]));
            server.RunScript(File.ReadAllText("SupportTool.sql"));
            server.RunScript(@"INSERT INTO Store VALUES (2, 'South'), (1, 'North'), (3, 'East')
GO
CREATE PROCEDURE usp_FindStores @FromId INT, @Except NVARCHAR(100) AS SELECT StoreId, StoreName FROM Store WHERE StoreId >= @FromId AND StoreName <> @Except ORDER BY StoreId
GO
CREATE PROCEDURE usp_StoresWithoutName AS SELECT StoreId, NULL AS StoreName FROM Store ORDER BY StoreId
GO
CREATE PROCEDURE usp_StoresAndCount AS SELECT StoreId, StoreName FROM Store ORDER BY StoreId; SELECT COUNT(*) AS Stores FROM Store");
            server.Start();
        }
    }
}
