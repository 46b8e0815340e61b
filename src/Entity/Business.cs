using System;
using System.Linq;

namespace ALSARIA.Entity.Business
{
    public static class Static
    {
        public const string Dom_CodeBargeh = "NoeBargeh";
        public const string Dom_CodeHesabinh = "Hesabinh";
    }

    public static class DbFunc
    {
        /// <summary>
        /// جستجوی تمام کلمات: همه کلمات عبارت جستجو باید در متن باشند
        /// </summary>
        public static bool LikeQueryTamaam(string text, string words)
        {
            text = text ?? "";
            return (words ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries).All(w => text.Contains(w));
        }
    }
}
