/*
 * Fixed user-facing texts for OperationResult, mostly in Farsi. Six of them have a companion
 * constant with the same name plus an _en suffix that holds the English text for EnglishMessage.
 */
namespace ALSARIA.Utility
{
    public static class FarsiMessages
    {
        public const string CodeTekrariAst = "کد تکراری است";
        public const string BargehSabtShod = "برگه با موفقیت ثبت شد";
        public const string NoRecordFound = "اطلاعاتی یافت نشد";
        public const string TarikhEshtebahAst = "تاریخ اشتباه است";
        public const string EntityIsNull = "اطلاعاتی برای ثبت وارد نشده است";
        /// <summary>
        /// Each _en entry pairs with the constant just above it. Constants without such a pair have
        /// no English text here, so EnglishMessage has to come from somewhere else or stay empty.
        /// </summary>
        public const string EntityIsNull_en = "Entity is null";
        public const string AkharinMaliMovjoodNist = "سال مالی موجود نیست";
        public const string AkharinMaliMovjoodNist_en = "Finance cycle is not selected";
        public const string ProIDVahedMaliDehniIsNull = "واحد مالی انتخاب نشده است";
        public const string ProIDVahedMaliDehniIsNull_en = "Financial unit is not selected";
        public const string ContractNotDefinied = "قرارداد مشخص نشده است";
        public const string Taf_ID_MoshtariNotDefined = "مشتری مشخص نشده است";
        public const string DetailNotFound = "ردیفی برای برگه وارد نشده است";
        public const string DetailNotFound_en = "No detail rows";
        public const string AmountNotDefined = "مبلغ ردیف مشخص نشده است";
        public const string AmountNotDefined_en = "Amount is not defined";
        public const string CountNotDefined = "تعداد ردیف مشخص نشده است";
        public const string CountNotDefined_en = "Count is not defined";
        /// <summary>
        /// These are const, so the strings are copied into calling assemblies at compile time.
        /// Editing one needs those assemblies rebuilt.
        /// </summary>
        public const string EmkanAdamVirayeshBargeh = "امکان ویرایش یا حذف این برگه وجود ندارد";
        public const string FactorHasVoucher = "برای این برگه سند صادر شده است";
    }
}
