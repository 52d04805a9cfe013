/*
 * Settable holder for one table cell: text entries, a width, a horizontal alignment code and four
 * integer paddings.
 */
namespace garderen.Droid.Helpers
{
    public class CellInfo
    {
        public string[] InfoArray { get; set; }

        public float ArrayWidth { get; set; }

        public int HAlignment { get; set; }

        public int PaddingLeft { get; set; }

        public int PaddingRight { get; set; }

        public int PaddingTop { get; set; }

        public int PaddingBottom { get; set; }
    }
}
