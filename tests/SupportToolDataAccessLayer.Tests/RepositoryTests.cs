using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using ModelLayer;
using Xunit;

namespace SupportToolDataAccessLayer.Tests
{
    public class RepositoryTests : IClassFixture<StandIn>
    {
        [Fact]
        public void StoreDetailsListsEveryStoreInOrder()
        {
            var stores = new Enterprise().GetStoreDetails();
            Assert.Equal(new[] { "1 North", "2 South", "3 East" }, stores.Select(s => s.StoreId + " " + s.StoreName));
        }

        [Fact]
        public void TypedProcedureCallsMapTheirRows()
        {
            var repository = new StoreRepository();
            var found = repository.Procedure("usp_FindStores", new Hashtable { { "@FromId", 2 }, { "@Except", "East" } });
            Assert.Equal(new[] { "2 South" }, found.Select(s => s.StoreId + " " + s.StoreName));
            var unnamed = repository.StoredProc("usp_StoresWithoutName");
            Assert.Equal(new[] { 1, 2, 3 }, unnamed.Select(s => s.StoreId));
            Assert.All(unnamed, s => Assert.Null(s.StoreName));
        }

        [Fact]
        public void RawProcedureCallsGiveTheirTables()
        {
            var repository = new StoreRepository();
            var dataset = repository.Dataset("usp_StoresAndCount");
            Assert.Equal(2, dataset.Tables.Count);
            Assert.Equal("South", dataset.Tables[0].Rows[1]["StoreName"]);
            Assert.Equal(3L, dataset.Tables[1].Rows[0]["Stores"]);
            var table = repository.Table("usp_GetStore");
            Assert.Equal(3, table.Rows.Count);
            Assert.Equal("East", table.Rows[2]["StoreName"]);
        }

        [Fact]
        public void RecordReadsUseTheCallersMapping()
        {
            var repository = new StoreRepository();
            Assert.Equal(new[] { "North", "East" }, repository.Records("SELECT StoreId, StoreName FROM Store WHERE StoreId <> 2 ORDER BY StoreId").Select(s => s.StoreName));
            Assert.Equal("South", repository.Record("SELECT StoreId, StoreName FROM Store WHERE StoreId >= 2 ORDER BY StoreId").StoreName);
            Assert.Null(repository.Record("SELECT StoreId, StoreName FROM Store WHERE StoreId = 99"));
        }

        [Fact]
        public void FailedCallClosesTheConnectionForTheNextCall()
        {
            var repository = new StoreRepository();
            Assert.Throws<SqlException>(() => repository.StoredProc("usp_Missing"));
            Assert.Throws<SqlException>(() => repository.Records("SELECT Nothing FROM Nowhere"));
            Assert.Equal(3, repository.Records("SELECT StoreId, StoreName FROM Store").Count());
        }

        [Fact]
        public void ConversionsGoThroughDataTableAndBack()
        {
            var stores = new List<EnterpriseModel> { new EnterpriseModel { StoreId = 7, StoreName = "North" }, new EnterpriseModel { StoreId = 8, StoreName = "" } };
            var table = new EnterpriseDataRepository().ToDataTable(stores);
            Assert.Equal(new[] { "StoreId", "StoreName" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName });
            var back = AdoRepository<EnterpriseModel>.ConvertDataTable<EnterpriseModel>(table);
            Assert.Equal(7, back[0].StoreId);
            Assert.Equal("North", back[0].StoreName);
            Assert.Equal(8, back[1].StoreId);
            Assert.Null(back[1].StoreName);
            Assert.Equal(7, AdoRepository<EnterpriseModel>.ConvertDataTable<NullableStore>(table)[0].StoreId);
        }

        public class NullableStore
        {
            public int? StoreId { get; set; }
        }
    }
}
