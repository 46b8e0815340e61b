/*
 * Describes one display grid column: its names, edit permission, column type, summing flag,
 * alignment, font and width, as data only.
 */
using ALSARIA.Enums;

namespace ALSARIA.EntityView
{
    /// <summary>
    /// تعریف ستون گرید نمایش
    /// </summary>
    public class IntializeGrid
    {
        public string NameEnglishCol { get; set; }
        public string NameFarsiCol { get; set; }
        public bool CanEdit { get; set; }
        /// <summary>
        /// JanusColumnType defines only check_box and label.
        /// </summary>
        public JanusColumnType ColumnType { get; set; }
        public bool SumCol { get; set; }
        public AlignType TextAlign { get; set; }
        public bool FontBold { get; set; }
        public bool FontUnderline { get; set; }
        public int FontSize { get; set; }
        public int Width { get; set; }
    }
}
