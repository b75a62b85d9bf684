using System.Drawing;
using System.Windows.Forms;

namespace QvTM1FormsConnector
{
    /// <summary>
    /// A tab control whose tabs are not shown: its pages are switched in code.
    /// </summary>
    public class TablessControl : TabControl
    {
        public TablessControl()
        {
            Appearance = TabAppearance.FlatButtons;
            ItemSize = new Size(0, 1);
            SizeMode = TabSizeMode.Fixed;
        }
    }
}
