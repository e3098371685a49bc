/*
 * Builds a demo window that wires up three controls. Every edit of the text box refilters a fixed
 * suggestion list into the popup's list and shows or hides the popup under the box. The icon list
 * box gets type-ahead search, and its drag-reorder is done by the mouse and drag handlers here.
 * The icon list view shows system icons. The list box and list view reuse the popup list's
 * background images, so all three draw selection the same way.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Cyvino.Components;

namespace Example
{
    /// <summary>
    /// Does a caller's part: a text box with a suggestion popup, an icon list box that searches
    /// as you type and reorders by drag, and an icon list view.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var form = new Form { Text = "Cyvino.Components", ClientSize = new Size(480, 240) };

            var box = new AutoCompleteTextBox { Location = new Point(10, 10), Width = 200 };
            var popup = new DropdownListForm { ParentTextBox = box };
            // RequestVisibleChange goes through Invoke, which needs the popup's handle.
            IntPtr handle = popup.Handle;
            // Built once, outside the handler. Each item's Text setter computes its romaji Regex,
            // so no pattern is rebuilt per keystroke.
            var suggestions = new[] { "apple", "アプリ", "banana", "さくら", "サクソフォン", "cherry" }
                .Select(word => new IconListBoxItem { Text = word }).ToArray();
            box.TextChanged += (s, e) =>
            {
                // Clearing and refilling on each edit keeps only the current matches, in
                // suggestion order.
                popup.DropdownListBox.Items.Clear();
                foreach (var item in suggestions)
                {
                    // The length check makes an empty box match nothing, so the popup hides.
                    // StartsWith accepts partial input against the pattern: for example "cak"
                    // matches the pattern of かっこ.
                    if (box.Text.Length > 0 && IconListBox.Ime.StartsWith(item.Regex, box.Text))
                        popup.DropdownListBox.Items.Add(item);
                }
                // The popup is a separate top-level form, so it is placed at the box's bottom-left
                // corner converted to screen coordinates.
                popup.Location = box.PointToScreen(new Point(0, box.Height));
                // Shows the popup only while at least one suggestion matches, and hides it
                // otherwise.
                popup.RequestVisibleChange(popup.DropdownListBox.Items.Count > 0);
                // Mono's Form shows the popup beneath the form and focuses it despite
                // ShowWithoutActivation, so the caller raises it and keeps typing in the box.
                popup.BringToFront();
                box.Focus();
            };

            // The 18-pixel owner-drawn rows are what the row arithmetic of DividePoint and the
            // background images work with.
            var list = new IconListBox
            {
                Location = new Point(10, 40),
                Size = new Size(200, 150),
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = 18,
                ViewMode = ViewMode.Text,
                SearchItemMode = true,
                AllowDrop = true,
                PreSelectedBackgroundImage = popup.DropdownListBox.PreSelectedBackgroundImage,
                SelectedBackgroundImage = popup.DropdownListBox.SelectedBackgroundImage,
            };
            list.Items.Add(new IconListBoxItem { Text = "Application", IconImage = SystemIcons.Application.ToBitmap() });
            list.Items.Add(new IconListBoxItem { Text = "Information", IconImage = SystemIcons.Information.ToBitmap() });
            list.Items.Add(new IconListBoxItem { Text = "Question", IconImage = SystemIcons.Question.ToBitmap() });
            list.Items.Add(new IconListBoxItem { Text = "Warning", IconImage = SystemIcons.Warning.ToBitmap() });
            // MousePoint is static, so it holds one value shared by every IconListBox, not one per
            // list.
            list.MouseDown += (s, e) => IconListBox.MousePoint = e.Location;
            list.MouseMove += (s, e) =>
            {
                // Only a left-button move starts a drag, so hovering with no button held does
                // nothing.
                if (e.Button == MouseButtons.Left)
                    list.BeginDragDrop(e);
            };
            // A drop is accepted only when the effect isn't None, so without this DragDrop would
            // never run.
            list.DragOver += (s, e) => e.Effect = DragDropEffects.Move;
            list.DragDrop += (s, e) =>
            {
                // The dragged row's index arrives as a boxed int.
                int from = (int)e.Data.GetData(typeof(int));
                // DividePoint counts from the first visible row, so adding TopIndex turns it into
                // an index into Items.
                int to = list.TopIndex + list.DividePoint;
                object item = list.Items[from];
                list.Items.RemoveAt(from);
                // Removing the item shifts every later index down by one, hence to - 1. For
                // example, dragging "one" from 0 to gap 3 in one, two, three, four removes it and
                // inserts it at 2, giving two, three, one, four.
                list.Items.Insert(from < to ? to - 1 : to, item);
            };

            var view = new IconListView
            {
                Location = new Point(230, 10),
                Size = new Size(240, 180),
                SelectedBackgroundImage = popup.DropdownListBox.SelectedBackgroundImage,
            };
            // The string constructor sets the row's name.
            view.Items.Add(new IconListViewItem("Error") { Icon = SystemIcons.Error });
            view.Items.Add(new IconListViewItem("Exclamation") { Icon = SystemIcons.Exclamation });
            view.Items.Add(new IconListViewItem("Shield") { Icon = SystemIcons.Shield });

            // All three controls share one form, and the popup stays its own window.
            form.Controls.AddRange(new Control[] { box, list, view });
            Application.Run(form);
        }
    }
}
