using System.Collections.Generic;
using System.Linq;
using ALSARIA.Entity;
using Xunit;

namespace ALSARIA.Trade.Billing_BLL.Tests
{
    public class BillingBllTests
    {
        readonly Erp erp = new Erp();

        static Billing NewBilling()
        {
            return new Billing() { FC_ID = 1, Pro_ID_VahedMali = 5, Con_ID = 1, Tarikh = Erp.Today };
        }

        static BillingItem Item(decimal price = 100, double quantity = 2)
        {
            return new BillingItem() { Dom_ID_RowType = 817, Kal_ID = 1, Price = price, PriceConfirm = price, Quantity = quantity, QuantityConfirm = quantity };
        }

        int Issue(params BillingItem[] items)
        {
            var billing = NewBilling();
            new BillingBll(erp.User).Add(billing, items.ToList(), new List<BillingProperty>(), erp.Db);
            return billing.ID;
        }

        [Fact]
        public void Add_issues_a_billing_that_reads_back_with_items_properties_matter_and_log()
        {
            var bll = new BillingBll(erp.User);
            var billing = NewBilling();
            Assert.True(bll.Add(billing, new List<BillingItem>() { Item(), Item(50, 1) }, new List<BillingProperty>() { new BillingProperty() }, erp.Db));

            var read = new BillingBll(erp.User).GetByID(billing.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal((1, 1), (read.ID, read.Code));
            Assert.Equal(2, read.BillingItems.Count);
            Assert.All(read.BillingItems, r => Assert.False(string.IsNullOrEmpty(r.Guid)));
            Assert.False(string.IsNullOrEmpty(read.Guid));
            var property = read.BillingProperties.Single();
            Assert.Equal((1, 1, Erp.Today), (property.Dom_ID_RowType, property.Kar_ID_Creator, property.TarikhSabt));
            Assert.Equal(1, erp.Db.Matters.Single(r => r.ID == read.Mat_ID).CodeKarbar);
            Assert.Contains(erp.Db.MatterProperties, r => r.Mat_ID == read.Mat_ID && r.Dom_ID == 1232 && r.Value.Contains(billing.Guid));
            Assert.Equal(250m, bll.GetSumBillingPriceOfContract(1, 0, erp.Db));
        }
    }
}
