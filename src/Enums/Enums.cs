/*
 * Enumerations whose integer values are stored in the entities' Dom_ID fields or passed between
 * BLL classes; for instance BargehBll casts NoeBargeh to short for Dom_ID_Noe.
 */
namespace ALSARIA.Enums
{
    public enum NoeBargeh
    {
        صورتحسابهزینه = 1,
        کسرقراداری = 2,
        صورت_وضعیت = 3,
    }

    public enum BargehState
    {
        پسنویس = 1,
    }

    public enum MatterType
    {
        صورتحسابهزینه = 1,
        کسر_قراردادی = 2,
        صورت_وضعیت_تهیه_اصولی = 3,
    }

    public enum BillingStatusType
    {
        در_گردش_مالی = 1,
    }

    public enum BillingPropertyType
    {
        صورت_وضعیت = 1,
    }

    public enum TaxSubjectType
    {
        مشمول_مالیات = 1,
    }

    public enum TaxStatusType
    {
        پرداخت_شد = 1,
    }

    public enum AttachmentType
    {
        صورت_وضعیت = 1,
    }

    /// <summary>
    /// BargehBll.CheckCountOfLicenseType applies its 50-bargeh cap to both of these licence types.
    /// </summary>
    public enum NoeGhofl
    {
        تست_خدماتالکترونیکی = 1,
        نمایشی = 2,
    }

    public enum MarjaSanad
    {
        صورتوضعیت = 1,
    }

    public enum SanadPatternType
    {
        صورت_وضعیت = 1,
    }

    public enum JanusColumnType
    {
        check_box = 1,
        label = 2,
    }

    public enum AlignType
    {
        south = 1,
    }

    /// <summary>
    /// 817 and 818 are the Dom_ID_Service values on ContractItem and the Dom_ID_RowType values on
    /// the sample billing items.
    /// </summary>
    public enum ContractItemServiceType
    {
        کالا = 817,
        خدمت = 818,
    }
}
