/*
 * Brings a control into view so the user can fix bad input. If the control sits on a tab page, it
 * selects that tab, then shows and focuses the control and selects all of a text box's text.
 */
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace CCRMTrayApp
{
    public static class ControlExtension
    {

        public static void ShowError(this Control control)
        {

            // switch to the tab where the control is located first
            if (control.Parent is TabPage)
            {
                // Assumes the parent of a TabPage is a TabControl; any other parent makes this
                // cast throw.
                TabControl tabControl = (TabControl)control.Parent.Parent;
                tabControl.SelectedTab = (TabPage)control.Parent;
            }

            control.Show();
            if (control.CanFocus)
            {
                control.Focus();
            }





            if (control is TextBox)
            {
                ((TextBox)control).SelectAll();
            }

        }


    }
}
