/*
 * Tests of IconListView. The rows are read back from the screen to check the icon, the name text
 * and the selected background. ItemHeight is checked to follow the real row height, and
 * ShowItemCount to equal the number of whole rows that fit in the client height.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Cyvino.Components.Tests
{
    public class IconListViewTests
    {
        static IconListView Show(Form form)
        {
            // The blue background is 20 pixels high, matching the default row height.
            var view = new IconListView { Size = new Size(200, 100), SelectedBackgroundImage = IconListBoxTests.Solid(Color.Blue, 7, 20) };
            form.Controls.Add(view);
            form.Show();
            return view;
        }

        [Fact]
        public void RowsShowIconAndNameAndTheSelectedBackground()
        {
            using (var form = new Form())
            {
                var view = Show(form);
                // Covers both ways of setting the name: the Name property and the constructor.
                view.Items.Add(new IconListViewItem { Name = "one", Icon = SystemIcons.Error });
                view.Items.Add(new IconListViewItem("two") { Icon = SystemIcons.Error });
                view.Items[1].Selected = true;
                IconListBoxTests.Pump(300);

                // ListView paints only to the screen under Mono, so the rows are read from there.
                var screen = new Bitmap(view.ClientSize.Width, view.ClientSize.Height);
                using (var g = Graphics.FromImage(screen))
                    g.CopyFromScreen(view.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                // Ten pixels in from the right is past the name, so only the background shows
                // there.
                int height = view.ItemHeight, right = view.ClientSize.Width - 10;
                Assert.Equal(Color.Blue.ToArgb(), screen.GetPixel(right, height + height / 2).ToArgb());
                Assert.NotEqual(Color.Blue.ToArgb(), screen.GetPixel(right, height / 2).ToArgb());
                // A non-white pixel near the left edge of the first row means its icon was drawn.
                Assert.NotEqual(Color.White.ToArgb(), screen.GetPixel(8, height / 2).ToArgb());
                bool text = false;
                // Any dark pixel from x 18 onward in the first row counts as name text.
                for (int x = 18; x < right; x++)
                    for (int y = 0; y < height; y++)
                        text |= screen.GetPixel(x, y).GetBrightness() < 0.2f;
                Assert.True(text);
            }
        }

        [Fact]
        public void ItemHeightAndShowItemCountFollowTheRows()
        {
            using (var form = new Form())
            {
                var view = Show(form);
                // ItemHeight is already 20 before any row exists, and afterwards it is the real
                // row's height.
                Assert.Equal(20, view.ItemHeight);
                view.Items.Add(new IconListViewItem("one"));
                Assert.Equal(view.Items[0].Bounds.Height, view.ItemHeight);
                view.Size = new Size(200, 160);
                // Integer division counts only whole rows: for example, 156 pixels at 20 per row
                // gives 7.
                Assert.Equal(view.ClientSize.Height / view.ItemHeight, view.ShowItemCount);
            }
        }
    }
}
