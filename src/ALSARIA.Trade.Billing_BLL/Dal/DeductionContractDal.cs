/*
 * Loads the company's LDetail rows through Dapper and raw SQL. Left joins add voucher, cheque,
 * contract, account and domain titles to each row. The SQL text is built from the fiscal-year and
 * date filters.
 */
using Dapper;
using ALSARIA.Entity;
using ALSARIA.Entity.Business;
using ALSARIA.Trade.Billing_BLL.Models;
using ALSARIA.Trade.Base_BLL.Dal;
using ALSARIA.Users_BLL.Dal;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ALSARIA.Trade.Billing_BLL.Dal
{
    public class DeductionContractDal : BargehDal
    {
        public DeductionContractDal(CurrentUserView currentUser) : base(currentUser) { }

        /// <summary>
        /// An empty lstFc_IDs and a zero or negative sDate/eDate leave that filter out.
        /// </summary>
        public List<StoreDeductionView> GetAllView(List<int> lstFc_IDs, int sDate, int eDate, bool loadVoucher, SqlConnection cnn)
        {
            // The date bounds test s.Tarikh from a left join. When either bound is given, rows
            // with no matching SDetail are dropped.
            string query = string.Format(@"select a.ID, a.Sanad_ID, a.Peim_ID, a.Tanzim_ID, a.Mosavab_ID, a.Tafsili_ID, a.HesabType, a.Tafsili_ID2, a.Fc_ID, a.Ghabz_ID
                            ,s.Code Sanad_Code
                            ,s.Tarikh Sanad_Tarikh
							,ct.Code Con_Code
							,ct.Title Con_Title
							,cha.Code Cheque_Code
							,cha.Mablagh Cheque_Mablagh
							,cha.Date Cheque_Date
							,taf.Code Tafsili_Code
							,taf.Title Tafsili_Title
							,taf2.Code Tafsili2_Code
							,taf2.Title Tafsili2_Title
							,dom.Title HesabType_Title
                            from Acc.LDetail a 
							left outer join Acc.SDetail s on s.ID = a.Sanad_ID
							left outer join Acc.Cheque cha on cha.Ghabz_ID = a.Ghabz_ID
							left outer join Pub.QuotationBase ct on ct.ID = cha.Con_ID
							left outer join Acc.View_TafsiliTashkil taf on (taf.HesabType=a.HesabType and taf.Tafsili_ID= a.Tafsili_ID and taf.Tafsili_ID2 = a.Tafsili_ID2)
							left outer join Pub.View_DomainItemByCode taf2 on (taf2.Tafsili_ID=a.Tafsili_ID AND taf2.Code='" + Static.Dom_CodeBargeh + @"')
							left outer join Pub.View_DomainItemByCode dom on (dom.Domain_ID = a.HesabType AND dom.Code = '" + Static.Dom_CodeHesabinh + @"')
                            where a.Com_ID=@com_ID", 2071) + (lstFc_IDs.Count > 0 ? " and a.Fc_ID in (" + string.Join(",", lstFc_IDs) + ")" : "")
                            + (sDate > 0 ? " and s.Tarikh >= " + sDate.ToString() : "")
                            + (eDate > 0 ? " and s.Tarikh <= " + eDate.ToString() : "");
            // Dapper maps columns to StoreDeductionView by name, so the aliases such as Sanad_Code
            // must match property names. Only com_ID is passed as a parameter.
            List<StoreDeductionView> lst = cnn.Query<StoreDeductionView>(query, new { com_ID = comId }).ToList();
            return lst;
        }
    }
}
