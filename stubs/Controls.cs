// A plain stand-in for the viewer host: its WinForms controls of the annotation editors (plain WinForms
// controls under the host's names). It is not the product.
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
