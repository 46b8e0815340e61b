/*
 * Plain entity classes with no behaviour; the BLL and Dal classes reach them through the context's
 * DbSets. ContractItem refers to a Kala or a Tafsili, VoucherRefrenceID ties a Voucher to a bargeh
 * or a billing, MatterProperty rows log events against a Matter, and KarbarAuthorized pairs users.
 */
namespace ALSARIA.Entity
{
    public class Contract
    {
        public int ID { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// ردیف قرارداد: کالا (شناسه کالا) یا خدمت (شناسه تفصیلی)
    /// </summary>
    public class ContractItem
    {
        public int ID { get; set; }
        public int Con_ID { get; set; }
        public int Dom_ID_Service { get; set; }
        /// <summary>
        /// Read together with Dom_ID_Service: with 817 it holds a Kala ID and with 818 a Tafsili
        /// ID, as in the sample data; it is an int while Tafsili.ID is a long.
        /// </summary>
        public int Reference_ID { get; set; }
        public double Quantity { get; set; }
        public decimal Price { get; set; }
    }

    public class Kala
    {
        public int ID { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
    }

    public class Tafsili
    {
        public long ID { get; set; }
        public long Code { get; set; }
        public string Title { get; set; }
        public byte? P2CsType { get; set; }
        public byte? P4KalaType { get; set; }
    }

    public class Voucher
    {
        public int ID { get; set; }
        public int Code { get; set; }
        public int Tarikh { get; set; }
    }

    public class VoucherRefrenceID
    {
        public int ID { get; set; }
        public int Vou_ID { get; set; }
        /// <summary>
        /// Both links are nullable; the lookups in VoucherRefrenceIDBll filter on one of them and
        /// take the first match.
        /// </summary>
        public int? Bar_ID { get; set; }
        public int? Bil_ID { get; set; }
    }

    public class Matter
    {
        public long ID { get; set; }
        public int CodeKarbar { get; set; }
        public int FC_ID { get; set; }
        public int Pro_ID_VahedMali { get; set; }
        public int Dom_ID_Type { get; set; }
        public int TarikhSabt { get; set; }
    }

    /// <summary>
    /// رویدادهای یک ماده کاری (گزارش ثبت، ویرایش و حذف)
    /// </summary>
    public class MatterProperty
    {
        public int ID { get; set; }
        public long Mat_ID { get; set; }
        /// <summary>
        /// Holds an event code; BargehDal writes 1235, 1236 and 1237 for add, edit and delete, with
        /// JSON in Value and, on edit, the new JSON in Description.
        /// </summary>
        public int Dom_ID { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }

    public class Attachment
    {
        public int ID { get; set; }
        public int Dom_ID_Type { get; set; }
        public long Reference_ID { get; set; }
        public string FileName { get; set; }
    }

    /// <summary>
    /// کاربرانی که کاربر مجاز به ویرایش اطلاعات آنهاست
    /// </summary>
    public class KarbarAuthorized
    {
        public int ID { get; set; }
        public int Kar_ID { get; set; }
        public int Kar_ID_Authorized { get; set; }
    }
}
