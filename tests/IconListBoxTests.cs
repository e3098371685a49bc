/*
 * UI tests of IconListBox. They render the control to bitmaps and read back pixel colours, and
 * they drive the real X pointer and keyboard through xdotool. Parallel runs are turned off because
 * every test shares the screen, the pointer and the static MousePoint. Show builds an 18-pixel-row
 * list, and TextStart reads rows using that same height. DragFirstRow wires the same drop logic as
 * the example program and waits until the drop happens.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvino.Components.Tests
{
    public class IconListBoxTests
    {
        /// <summary>
        /// Solid colours let a pixel check tell which background or icon was drawn.
        /// </summary>
        internal static Bitmap Solid(Color color, int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
            return bitmap;
        }

        internal static void Pump(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            // The do-while runs at least once, so even Pump(0) processes pending messages.
            do { Application.DoEvents(); Thread.Sleep(10); } while (watch.ElapsedMilliseconds < milliseconds);
        }

        // Drives the X server's pointer and keyboard as a user would.
        internal static void XDoTool(string format, params object[] args)
        {
            // Waits for xdotool to finish and then pumps, so the events it caused are handled
            // before any assert.
            Process.Start("xdotool", string.Format(format, args)).WaitForExit();
            Pump(300);
        }

        static IconListBox Show(Form form, params string[] texts)
        {
            var list = new IconListBox { DrawMode = DrawMode.OwnerDrawFixed, ItemHeight = 18, Size = new Size(200, 120) };
            list.SelectedBackgroundImage = Solid(Color.Red, 7, 18);
            list.PreSelectedBackgroundImage = Solid(Color.Blue, 7, 18);
            foreach (var text in texts)
                list.Items.Add(new IconListBoxItem { Text = text, Data = text.Length, IconImage = Solid(Color.Lime, 16, 16) });
            form.Controls.Add(list);
            form.Show();
            Pump(100);
            return list;
        }

        static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        // The leftmost dark (text) pixel of a row, or -1.
        static int TextStart(Bitmap bitmap, int row)
        {
            // The outer loop walks x, so the first dark pixel found is the leftmost one in the
            // 18-pixel band of the given row.
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = row * 18; y < row * 18 + 18; y++)
                    if (bitmap.GetPixel(x, y).GetBrightness() < 0.2f)
                        return x;
            return -1;
        }

        [Fact]
        public void RowsShowIconTextAndTheSelectedAndHoveredBackgrounds()
        {
            using (var form = new Form())
            {
                var list = Show(form, "one", "two", "three");
                // A plain string, not an IconListBoxItem, which checks that such rows still draw.
                list.Items.Add("four");
                list.ViewMode = ViewMode.Text;
                // With nothing selected, Text and Data are both the empty string.
                Assert.Equal("", list.Text);
                Assert.Equal("", list.Data);
                list.SelectedIndex = 1;
                Assert.Equal("two", list.Text);
                Assert.Equal(3, list.Data);
                // y = 2*18+9 = 45, the middle of the third row, which becomes the hovered row.
                var hover = list.PointToScreen(new Point(100, 2 * 18 + 9));
                XDoTool("mousemove {0} {1}", hover.X, hover.Y);

                var bitmap = Draw(list);
                // Two pixels in from the right lies past any text, so only the background shows.
                // Row 0 is white, row 1 (selected) is red and row 2 (hovered) is blue.
                int right = list.ClientSize.Width - 2;
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(right, 9).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(right, 18 + 9).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(right, 2 * 18 + 9).ToArgb());
                // In ViewMode.Text the lime icon sits at (8,8) and the text of every row, the
                // string row included, begins at x 18 or later.
                Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(8, 8).ToArgb());
                Assert.True(TextStart(bitmap, 0) >= 18);
                Assert.True(TextStart(bitmap, 3) >= 18);

                list.ViewMode = ViewMode.IconText;
                bitmap = Draw(list);
                // In ViewMode.IconText no icon is drawn there, and text begins within the first 18
                // pixels.
                Assert.NotEqual(Color.Lime.ToArgb(), bitmap.GetPixel(8, 8).ToArgb());
                Assert.InRange(TextStart(bitmap, 0), 0, 17);
            }
        }

        [Fact]
        public void TypedCharactersSelectTheNextMatchingItem()
        {
            using (var form = new Form())
            {
                var list = Show(form, "apple", "banana", "avocado", "cherry");
                list.SearchItemMode = true;
                list.Focus();
                var inside = list.PointToScreen(new Point(100, 100));
                // Repeating "a" steps through the items that start with it and wraps: apple, then
                // avocado, then apple again.
                XDoTool("mousemove {0} {1} type --delay 100 a", inside.X, inside.Y);
                Assert.Equal(0, list.SelectedIndex);
                XDoTool("type a");
                Assert.Equal(2, list.SelectedIndex);
                XDoTool("type a");
                Assert.Equal(0, list.SelectedIndex);
                // After a pause of more than a second, the test expects "b" to start a new search,
                // not to extend the "a" one.
                Thread.Sleep(1100);
                XDoTool("type b");
                Assert.Equal("banana", list.Text);
            }
        }

        [Fact]
        public void TypedStringWrapsToTheItemJustAboveTheSelection()
        {
            using (var form = new Form())
            {
                // The search starts from "abx" at index 1. The expected result follows only if it
                // goes past "ab" and wraps through "zz" back to index 1.
                var list = Show(form, "zz", "abx", "ab");
                list.SelectedIndex = 1;
                foreach (char c in "abx")
                    list.SearchItem(c);
                Assert.Equal("abx", list.Text);
            }
        }

        // Does the caller's part: records MousePoint, starts the drag, accepts the drop and
        // moves the item to DividePoint. Then drags the first row to the screen point y.
        static void DragFirstRow(IconListBox list, int y, DragEventHandler over)
        {
            list.AllowDrop = true;
            bool dropped = false;
            list.MouseDown += (s, e) => IconListBox.MousePoint = e.Location;
            list.MouseMove += (s, e) => { if (e.Button == MouseButtons.Left) list.BeginDragDrop(e); };
            list.DragOver += (s, e) => e.Effect = DragDropEffects.Move;
            list.DragOver += over;
            list.DragDrop += (s, e) =>
            {
                int from = (int)e.Data.GetData(typeof(int));
                int to = list.TopIndex + list.DividePoint;
                object item = list.Items[from];
                list.Items.RemoveAt(from);
                list.Items.Insert(from < to ? to - 1 : to, item);
                dropped = true;
            };
            var start = list.PointToScreen(new Point(50, 9));
            var steps = "";
            // Moves in 2-pixel steps with short sleeps, so DragOver fires at each row passed on
            // the way.
            for (int step = start.Y; step <= y; step += 2)
                steps += string.Format(" mousemove {0} {1} sleep 0.05", start.X, step);
            // Not waited on: the drag loop runs inside the UI thread's message handling, so the
            // test thread must keep pumping while xdotool moves the pointer.
            Process.Start("xdotool", string.Format("mousemove {0} {1} sleep 0.3 mousedown 1 sleep 0.3{2} sleep 0.5 mouseup 1", start.X, start.Y, steps));
            var watch = Stopwatch.StartNew();
            // Stops after 15 s so a lost drop fails the test instead of hanging it.
            while (!dropped && watch.ElapsedMilliseconds < 15000)
                Pump(10);
            Assert.True(dropped);
        }

        [Fact]
        public void DraggedItemMovesToTheDividePoint()
        {
            using (var form = new Form())
            {
                var list = Show(form, "one", "two", "three", "four");
                Bitmap marker = null;
                // The target is y = 2*18+14 = 50 in client terms, the lower half of the third row,
                // which maps to the gap below it.
                DragFirstRow(list, list.PointToScreen(new Point(0, 2 * 18 + 14)).Y, (s, e) =>
                {
                    // Captures the first frame painted while the gap is 3, to check the divider
                    // line.
                    if (marker == null && list.DividePoint == 3)
                        marker = Draw(list);
                });
                Assert.Equal(2, list.Status);
                Assert.Equal(3, list.DividePoint);
                Assert.Equal(new[] { "two", "three", "one", "four" }, list.Items.Cast<IconListBoxItem>().Select(item => item.Text));
                // A dark pixel at y = 54, the top of the fourth row, is the divider drawn at gap
                // 3.
                Assert.True(marker.GetPixel(list.ClientSize.Width / 2, 3 * 18).GetBrightness() < 0.2f);
            }
        }

        [Fact]
        public void DragScrollsTheListAtItsBottomEdge()
        {
            using (var form = new Form())
            {
                // Twelve rows of 18 pixels can't fit in 120 pixels, so the list is able to scroll.
                var list = Show(form, "1", "2", "3", "4", "5", "6", "7", "8", "9", "10", "11", "12");
                DragFirstRow(list, list.PointToScreen(new Point(0, list.ClientSize.Height - 4)).Y, (s, e) => { });
                Assert.True(list.TopIndex > 0);
            }
        }

        [Fact]
        public void DropBelowTheLastEntryOfAScrolledListMovesTheItemToTheEnd()
        {
            using (var form = new Form())
            {
                var list = Show(form, "1", "2", "3", "4", "5", "6", "7", "8");
                // Without integral height, TopIndex 3 can be set even though the last rows then
                // fill the view only partly.
                list.IntegralHeight = false;
                list.TopIndex = 3;
                Assert.True(list.TopIndex > 0);
                // The drag starts at client y 9, so the dragged row is the first visible one,
                // Items[TopIndex].
                object first = list.Items[list.TopIndex];
                DragFirstRow(list, list.PointToScreen(new Point(0, list.ClientSize.Height - 2)).Y, (s, e) => { });
                Assert.Same(first, list.Items[list.Items.Count - 1]);
            }
        }
    }
}
