using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace telneno
{
    /// <summary>
    /// Read-only rich text used as a label whose parts have their own font style.
    /// </summary>
    public class RichTextLabel : RichTextBox
    {
        public TextRenderingHint TextRenderingHint { get; set; } = TextRenderingHint.SystemDefault;

        /// <summary>
        /// Appends the text in the control's font with the given style.
        /// </summary>
        public void AppendText(string sText, FontStyle eStyle)
        {
            int nStart = TextLength;
            AppendText(sText);
            Select(nStart, sText.Length);
            SelectionFont = new Font(Font, eStyle);
            Select(TextLength, 0);
        }
    }
}
