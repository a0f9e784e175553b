// A plain stand-in for the viewer host: its WinForms controls of the annotation editors (plain WinForms
// controls under the host's names). It is not the product.
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Zentevik.PmsMip.Public.Viewing.Foundation.GuiControls
{
    public class PmsLabel : Label
    {
    }

    public class PmsComboBox : ComboBox
    {
    }

    public class PmsNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Fits Maximum at DecimalPlaces and the spin buttons, at the text box's height, so that an AutoSize box
        /// shows its number (Mono's NumericUpDown prefers 20 x 4).
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size text = TextRenderer.MeasureText(Maximum.ToString("F" + DecimalPlaces, CultureInfo.CurrentCulture), Font);
            return new Size(text.Width + SystemInformation.VerticalScrollBarWidth + 2 * SystemInformation.Border3DSize.Width, PreferredHeight);
        }

        /// <summary>
        /// The text box in which the value is typed. WinForms (.NET Framework) holds it as Controls[1], Mono's
        /// WinForms as another child; the first TextBox child is taken, so both work. Null if there is none.
        /// </summary>
        public Control UpDownEdit
        {
            get
            {
                foreach (Control control in Controls)
                {
                    if (control is TextBox)
                    {
                        return control;
                    }
                }
                return null;
            }
        }
    }
}
