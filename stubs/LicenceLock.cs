// Stand-in for the licence lock: the ERP reads its licence type from a hardware lock that is not on
// these machines. This stand-in always answers the demo licence (NoeGhofl.نمایشی); no setting, row,
// date or call changes that answer, so the demo limits stay in force.
using ALSARIA.Enums;

namespace ALSARIA.Lock
{
    public static class LicenceLock
    {
        public static NoeGhofl ReadType()
        {
            return NoeGhofl.نمایشی;
        }
    }
}
