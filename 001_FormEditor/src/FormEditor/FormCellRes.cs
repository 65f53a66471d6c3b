using System.Drawing;

namespace FormEditor
{
    /// <summary>
    /// Images that FormCell paints. CheckBox is a blank 13x13 placeholder for the missing check box
    /// picture.
    /// </summary>
    static class FormCellRes
    {
        public static readonly Image CheckBox = new Bitmap(13, 13);
    }
}
