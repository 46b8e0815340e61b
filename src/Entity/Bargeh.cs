/*
 * Entity classes for a bargeh document: the Bargeh header owns BargehDetail rows linked by
 * Bargeh_ID, with BargehProperty rows, a per-user last-activity record and store voucher import
 * markers alongside. Dom_ID_Noe holds a NoeBargeh value cast to short, which BargehDal uses to
 * keep code numbering and counts separate per document type.
 */
using System.Collections.Generic;

namespace ALSARIA.Entity
{
    /// <summary>
    /// برگه: صورتحساب هزینه، کسر قراردادی و ...
    /// </summary>
    public class Bargeh
    {
        /// <summary>
        /// Assigned by the caller; the context marks this key as never generated by the database.
        /// </summary>
        public int ID { get; set; }
        public int Code { get; set; }
        public int FC_ID { get; set; }
        public int Pro_ID_VahedMali { get; set; }
        public long Mat_ID { get; set; }
        public int Com_ID { get; set; }
        public int Tarikh { get; set; }
        public int? Con_ID { get; set; }
        public long Taf_ID_Moshtari { get; set; }
        public long Taf_ID_Shakhs { get; set; }
        public long Taf_ID_Atefayi { get; set; }
        public short? Dom_ID_Vaziat { get; set; }
        public short Dom_ID_Noe { get; set; }
        public int Kar_ID { get; set; }
        public int? TarikhSabt { get; set; }
        public short? SaatSabt { get; set; }
        public string Sharh { get; set; }
        public string Tarafeh { get; set; }
        public string SoratMoshakhase { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new Bargeh never has null details; BargehDal.Update walks
        /// this list and adds each item.
        /// </summary>
        public List<BargehDetail> BargehDetails { get; set; } = new List<BargehDetail>();
    }

    public class BargehDetail
    {
        public int ID { get; set; }
        public int Bargeh_ID { get; set; }
        public int Con_ID { get; set; }
        public int Sath_No { get; set; }
        public double Tedad { get; set; }
        public double Meghdar1 { get; set; }
        public double Meghdar2 { get; set; }
        public decimal Mablagh { get; set; }
        public string Guid { get; set; }
        public int Dom_ID_Noe { get; set; }
    }

    public class BargehProperty
    {
        public int ID { get; set; }
        public int Bargeh_ID { get; set; }
        public int Dom_ID { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// آخرین فعالیت کاربر روی هر نوع برگه
    /// </summary>
    public class AkharinFaaliat
    {
        public int ID { get; set; }
        public int Kar_ID { get; set; }
        /// <summary>
        /// BargehDal reuses the row for a user and document type when one exists and adds one only
        /// when none is found.
        /// </summary>
        public short Dom_ID_NoeBargeh { get; set; }
        public int Bar_ID { get; set; }
        public int Tarikh { get; set; }
        public short Saat { get; set; }
    }

    /// <summary>
    /// ورود سند انبار برای برگه: بازرگانی یا حسابداری انبار
    /// </summary>
    public class StoreVoucherImport
    {
        public int ID { get; set; }
        public int Bar_ID { get; set; }
        /// <summary>
        /// Rows with true are checked by CommercialStoreBll and rows with false by StoreAccountBll;
        /// either check throws when a matching row exists for the bargeh.
        /// </summary>
        public bool Commercial { get; set; }
    }
}
