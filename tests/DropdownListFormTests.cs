/*
 * xUnit tests of the suggestion popup. They check that RequestVisibleChange shows the popup at its
 * text box form's opacity and hides it again. They check that a click on a row returns focus to
 * the text box and that the popup swallows keys. They check that the list always fills the popup's
 * client area.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Cyvino.Components.Tests
{
    public class DropdownListFormTests
    {
        /// <summary>
        /// The box must be on a shown form before the popup is created. The handle is forced so
        /// that RequestVisibleChange can marshal through Invoke.
        /// </summary>
        static DropdownListForm Popup(Form form, AutoCompleteTextBox box)
        {
            form.Controls.Add(box);
            form.Show();
            var popup = new DropdownListForm { ParentTextBox = box };
            IntPtr handle = popup.Handle;
            return popup;
        }

        [Fact]
        public void PopupShowsAtTheOpacityOfTheTextBoxFormAndHides()
        {
            using (var form = new Form { Opacity = 0.75 })
            using (var popup = Popup(form, new AutoCompleteTextBox()))
            {
                popup.RequestVisibleChange(true);
                Assert.True(popup.Visible);
                // Compared to two decimals, because Opacity is not stored exactly.
                Assert.Equal(0.75, popup.Opacity, 2);
                popup.RequestVisibleChange(false);
                Assert.False(popup.Visible);
            }
        }

        [Fact]
        public void PopupLeavesKeysAndFocusToTheTextBox()
        {
            var box = new AutoCompleteTextBox();
            using (var form = new Form())
            using (var popup = Popup(form, box))
            {
                popup.DropdownListBox.Items.Add(new IconListBoxItem { Text = "one" });
                popup.Location = new Point(300, 300);
                popup.RequestVisibleChange(true);
                popup.BringToFront();
                // Lets show and activation messages run. The assert that follows records that
                // showing the popup moves focus away from the box.
                IconListBoxTests.Pump(200);
                Assert.False(box.Focused);
                var row = popup.DropdownListBox.PointToScreen(new Point(20, 9));
                // A real X pointer click on the single row, whose handling must hand focus back to
                // the box.
                IconListBoxTests.XDoTool("mousemove {0} {1} click 1", row.X, row.Y);
                Assert.True(box.Focused);

                // IsInputKey and OnKeyPress are protected, so they are reached by reflection.
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                Assert.True((bool)typeof(DropdownListForm).GetMethod("IsInputKey", flags).Invoke(popup, new object[] { Keys.Tab }));
                var press = new KeyPressEventArgs('a');
                // Invoking Form's virtual method runs the popup's override. Handled being true
                // means typed characters stop at the popup.
                typeof(Form).GetMethod("OnKeyPress", flags).Invoke(popup, new object[] { press });
                Assert.True(press.Handled);
            }
        }

        [Fact]
        public void ListFillsTheResizedPopup()
        {
            using (var popup = new DropdownListForm())
            {
                popup.ClientSize = new Size(240, 90);
                // After a resize the list's size must equal the new client size.
                Assert.Equal(popup.ClientSize, popup.DropdownListBox.Size);
            }
        }
    }
}
