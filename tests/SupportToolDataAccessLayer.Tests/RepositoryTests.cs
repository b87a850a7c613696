using System.Collections.Generic;
using System.Linq;
using ModelLayer;
using SupportToolDataAccessLayer;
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
        }
    }
}
