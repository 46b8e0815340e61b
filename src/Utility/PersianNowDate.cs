/*
 * Produces today's Persian-calendar date packed as a yyyymmdd integer and the local time as HHmm,
 * and validates or splits packed dates.
 */
using System;
using System.Globalization;

namespace ALSARIA.Utility
{
    /// <summary>
    /// تاریخ و ساعت شمسی به صورت عدد: تاریخ yyyymmdd و ساعت HHmm
    /// </summary>
    public static class PersianNowDate
    {
        static readonly PersianCalendar calendar = new PersianCalendar();

        public static int NowInt()
        {
            var now = DateTime.Now;
            // Packing example: month 7, day 5 adds 705 to year times 10000.
            return calendar.GetYear(now) * 10000 + calendar.GetMonth(now) * 100 + calendar.GetDayOfMonth(now);
        }

        public static short NowTimeInt()
        {
            var now = DateTime.Now;
            // For example, 14:05 becomes 1405.
            return (short)(now.Hour * 100 + now.Minute);
        }

        public static bool IsValidDate(this int date)
        {
            int year = date / 10000, month = date / 100 % 100, day = date % 100;
            // Range checks run first, so GetDaysInMonth only ever receives an in-range year and
            // month. The day limit then comes from the calendar, so month 12 allows 29 or 30 days
            // depending on the leap year.
            if (year < 1 || year > 9377 || month < 1 || month > 12 || day < 1)
                return false;
            return day <= calendar.GetDaysInMonth(year, month);
        }

        public static int getYear(this int date)
        {
            return date / 10000;
        }
    }
}
