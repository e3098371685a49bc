using System.Windows.Forms;

namespace Cyvino.Components
{
    /// <summary>
    /// The text box that a DropdownListForm serves as suggestion popup.
    /// </summary>
    public class AutoCompleteTextBox : TextBox
    {
    }
}
