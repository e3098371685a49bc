/*
 * Implements a ListBox that paints every visible row itself. Each row is composed in a one-row
 * off-screen bitmap and then copied into place. The selected row and the row under the mouse are
 * drawn with stretched background images. Mouse moves, wheel events and drag-over events go
 * through PrePaint, which tracks the hovered row and an insertion boundary and repaints only what
 * changed. While a drag runs (status 2), OnPaint draws an insertion line at that boundary. Drawing
 * the selected row also refreshes the bitmap that BeginDragDrop uses as its drag image. With
 * SearchItemMode on, typed characters reach SearchItem through WM_CHAR and select a matching row.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using Cyvino.Utils;
using Cyvino.Components.IME;

namespace Cyvino.Components
{
    public class IconListBox : ListBox
    {
        //状态
        //0：正常显示
        //1：选择搜索项
        //2：拖放条目
        private int status = 1;

        //显示方式
        private ViewMode viewMode;

        //绘图缓存
        private Bitmap backBuffer = null;

        //鼠标指向的条目
        private int preSelectedIndex = -1;

        //备份上一帧鼠标指向的条目
        private int preSelectedIndexBack = -1;

        //记录条目分界点
        private int dividePoint = -1;

        //记录鼠标所在位置
        private static Point mousePoint = new Point();

        //拖放缩略图
        private static ImageList imageList;

        //拖放条目的缩略图
        private Bitmap selectedItemImage;

        //在没有选择条目之前鼠标指向的条目的资料
        private Image preSelectedBackgroundImage;

        //选定项的资料
        private Image selectedBackgroundImage;

        //显示条目个数
        private int showItemCount;

        /// <summary>
        /// This instance is static, so every list shares it. SearchItem calls its StartsWith with
        /// each item's Regex and the typed text.
        /// </summary>
        public static ImeLanguage Ime = new ImeLanguage();

        //上一次按键时间
        private long lastSearchTime = DateTime.Now.Ticks;

        //搜索字符串
        private StringBuilder searchText = new StringBuilder();

        //搜索字符串中是否有不同的字符
        private bool searchTextHasDifferentChars = false;

        //用于拖放效果,触发时间间隔
        private long lastDnDTime = DateTime.Now.Ticks;

        //热键搜索条目
        private bool searchItemMode = false;

        private System.ComponentModel.IContainer components;

        //状态变量属性
        public int Status
        {
            get { return status; }
            set { status = value; }
        }

        //显示方式变量属性
        public ViewMode ViewMode
        {
            get { return viewMode; }
            set { viewMode = value; }
        }

        //拖放分界点
        public int DividePoint
        {
            get { return dividePoint; }
        }

        /// <summary>
        /// The backing field is static, so all instances share one point. BeginDragDrop looks up
        /// the row under this point to place the drag image.
        /// </summary>
        public static Point MousePoint
        {
            get { return IconListBox.mousePoint; }
            set { IconListBox.mousePoint = value; }
        }

        //获取条目缩略图
        public Bitmap SelectedItemImage
        {
            // Holds null until the selected row has been painted at least once. After that it
            // holds that row's icon and text on a transparent background.
            get { return selectedItemImage; }
        }

        //鼠标停留条目资料
        public Image PreSelectedBackgroundImage
        {
            get { return preSelectedBackgroundImage; }
            set { preSelectedBackgroundImage = value; }
        }

        //选中条目资料
        public Image SelectedBackgroundImage
        {
            get { return selectedBackgroundImage; }
            set { selectedBackgroundImage = value; }
        }

        //获取选中条目的文字
        public override string Text
        {
            // With no selection, SelectedIndex is -1 and the indexer throws; the catch turns that
            // into "". The test uses the exact type, so subclasses of IconListBoxItem fall back to
            // ToString.
            get
            {
                object item;
                string text;
                try
                {
                    item = Items[this.SelectedIndex];                    
                    //不管item是什么类型，用ToString也要能显示其Name，包括IconListBoxItem类型和其他类型
                    if (item.GetType() == typeof(IconListBoxItem))
                    {
                        text = ((IconListBoxItem)item).Text;
                    }
                    else
                    {
                        text = item.ToString();
                    }
                }
                catch
                {
                    text = "";
                }
                return text;
            }
        }

        public object Data
        {
            // Follows the same pattern as Text: an IconListBoxItem gives its Data, any other item
            // gives its string form, and no selection gives "".
            get
            {
                object item;
                object data;
                try
                {
                    item = Items[this.SelectedIndex];
                    //不管item是什么类型，用ToString也要能显示其Name，包括IconListBoxItem类型和其他类型
                    if (item.GetType() == typeof(IconListBoxItem))
                    {
                        data = ((IconListBoxItem)item).Data;
                    }
                    else
                    {
                        data = item.ToString();
                    }
                }
                catch
                {
                    data = "";
                }
                return data;
            }
        }

        //显示条目个数
        public int ShowItemCount
        {
            get { return showItemCount; }
        }

        public bool SearchItemMode
        {
            get { return searchItemMode; }
            set { searchItemMode = value; }
        }

        //构造函数
        public IconListBox()
        {
            // DrawMode is set to Normal and UserPaint is enabled, so the base ListBox raises no
            // DrawItem events of its own. OnPaint calls OnDrawItem for each visible row instead.
            InitializeComponent();

            this.DrawMode = DrawMode.Normal;

            this.DragOver += new DragEventHandler(OnDragOver);
            this.MouseDown += new MouseEventHandler(OnMouseDown);
            this.MouseMove += new MouseEventHandler(OnMouseMove);
            this.MouseLeave += new EventHandler(OnMouseLeave);
            this.MouseWheel += new MouseEventHandler(OnMouseWheel);
            this.MouseHover += new EventHandler(OnMouseHover);
            this.SizeChanged += new EventHandler(OnSizeChanged);
            this.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            // Counts only whole rows: a client height of 40 with ItemHeight 18 gives 2.
            // OnSizeChanged recomputes this value on resize.
            showItemCount = this.ClientRectangle.Height / ItemHeight;

            this.SetStyle(ControlStyles.UserPaint,true); //控制自己绘制 

            this.DoubleBuffered = true;//双缓冲
        }

        //拖放移动
        private void OnDragOver(object sender, DragEventArgs e)
        {
            int mouseY = this.PointToClient(Cursor.Position).Y;
            // Hides the drag image while the list repaints and shows it again afterwards, so the
            // image is drawn on top of the fresh rows instead of being painted over.
            Win32.ImageList_DragShowNolock(false);
            PrePaint(mouseY,true);
            Win32.ImageList_DragShowNolock(true);
            long tick = DateTime.Now.Ticks;
            // A DateTime tick is 100 ns, so 500000 ticks is 50 ms. Auto-scrolling moves at most
            // one row per 50 ms.
            if (tick - lastDnDTime > 500000)
            {
                lastDnDTime = tick;
                // Scrolls up when the cursor is within 8 pixels of the top and rows are hidden
                // above. Scrolls down when it is within 8 pixels of the bottom and the last row is
                // not yet in view.
                if (mouseY <= 8 && TopIndex > 0)
                {
                    TopIndex--;
                }
                else if (this.ClientSize.Height - 8 <= mouseY && TopIndex + showItemCount < this.Items.Count)
                {
                    TopIndex++;
                }
            }
        }

        //重绘前的一些设置
        private void PrePaint(int y, bool repaintAll)
        {
            // The hovered index is absolute. dividePointTemp is the row boundary nearest y,
            // counted from TopIndex: with ItemHeight 18 and y 30, 30/18 is 1 and the remainder 12
            // exceeds 9, giving 2. Below the last entry it is the boundary after the last entry.
            preSelectedIndex = this.TopIndex + y / ItemHeight;
            int dividePointTemp;
            if (preSelectedIndex >= Items.Count)
            {
                dividePointTemp = Items.Count - this.TopIndex;
            }
            else
            {
                dividePointTemp = y / ItemHeight;
                if (y % ItemHeight > ItemHeight >> 1)
                {
                    dividePointTemp++;
                }
            }

            // A change of hovered row repaints the whole list during a drag. Otherwise only the
            // old and new rows are invalidated. The boundary is stored only on a call where the
            // row did not change, in the else branch below.
            if (preSelectedIndex != preSelectedIndexBack)
            {
                if (repaintAll)
                {
                    this.Invalidate();
                    this.Update();
                }
                else
                {
                    // Each rectangle is one row high at the row's offset from TopIndex: with
                    // TopIndex 4, row 6 and ItemHeight 18, Y is 36.
                    Rectangle clipRect = new Rectangle();
                    clipRect.X = 0;
                    clipRect.Y = (preSelectedIndexBack - this.TopIndex) * ItemHeight;
                    clipRect.Width = this.Size.Width;
                    clipRect.Height = ItemHeight;
                    this.Invalidate(clipRect);
                    clipRect.X = 0;
                    clipRect.Y = (preSelectedIndex - TopIndex) * ItemHeight;
                    clipRect.Width = this.Size.Width;
                    clipRect.Height = ItemHeight;
                    this.Invalidate(clipRect);
                }
                preSelectedIndexBack = preSelectedIndex;
            }
            else if (dividePoint != dividePointTemp)
            {
                // The hovered row is the same but the cursor crossed the middle of the row, so the
                // boundary moved. The full repaint redraws the insertion line in its new place.
                dividePoint = dividePointTemp;
                this.Invalidate();
                this.Update();
            }
        }

        private void OnMouseHover(object sender, EventArgs e)
        {
        }

        ///鼠标按下
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            int itemIndex = this.IndexFromPoint(e.Location);
            //按一下左键清空已选中的，这样可以删除操作清选项
            if (itemIndex < 0)
            {
                // A press below the last item, where IndexFromPoint finds no row, clears the
                // selection.
                this.SelectedIndex = -1;
            }
        }

        //鼠标移动
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            this.PrePaint(e.Y,false);
        }

        //鼠标滚动
        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            PrePaint(e.Y, false);
        }

        ///鼠标离开
        private void OnMouseLeave(object sender, EventArgs e)
        {
            // Invalidates the last hovered row and resets both indices to -1, so no row keeps its
            // hover highlight after the mouse leaves.
            Rectangle clipRect = new Rectangle();
            clipRect.X = 0;
            clipRect.Y = (preSelectedIndexBack - this.TopIndex) * ItemHeight;
            clipRect.Width = this.Size.Width;
            clipRect.Height = ItemHeight;
            this.Invalidate(clipRect);
            preSelectedIndex = preSelectedIndexBack = -1;
        }

        //绘制背景图片
        private void DrawBackground(Graphics g, DrawItemEventArgs e, Image image)
        {
            // Draws at Y 0 because the target is the one-row buffer, not the list. A null image
            // draws nothing, so the caller's buffer keeps its previous pixels.
            if (image == null)
                return;

            //将条目的背景图片的第一列和第二列分别绘制到Item的左部
            Rectangle srcRectangle = new Rectangle();
            // Uses the image as three vertical slices: columns 0–2 form the left cap, column 3 is
            // stretched across the middle, and columns 4–6 form the right cap. For a 121-pixel
            // row, the caps cover x 0–2 and 118–120 and the middle covers 3–117. All slices are
            // stretched to the row height.
            Rectangle destRectangle = new Rectangle();

            //绘制第一列
            srcRectangle.X = 0;
            srcRectangle.Y = 0;
            srcRectangle.Width = 3;
            srcRectangle.Height = image.Height;


            destRectangle.X = 0;
            destRectangle.Y = 0;
            destRectangle.Width = 3;
            destRectangle.Height = e.Bounds.Height;
            g.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);
            //绘制第二列
            srcRectangle.X = 3;
            srcRectangle.Y = 0;
            srcRectangle.Width = 1;
            srcRectangle.Height = image.Height;


            destRectangle.X = 3;
            destRectangle.Y = 0;
            destRectangle.Width = e.Bounds.Width - 3 - 3;
            destRectangle.Height = e.Bounds.Height;
            g.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);

            //绘制最后几列
            srcRectangle.X = 4;
            srcRectangle.Y = 0;
            srcRectangle.Width = 3;
            srcRectangle.Height = image.Height;

            destRectangle.X = e.Bounds.Width - 3;
            destRectangle.Y = 0;
            destRectangle.Width = 3;
            destRectangle.Height = e.Bounds.Height;
            g.DrawImage(image, destRectangle, srcRectangle, GraphicsUnit.Pixel);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            // Clearing the selection also clears the hover index, so no row is drawn with the
            // hover image afterwards.
            if (this.SelectedIndex == -1)
            {
                preSelectedIndex = -1;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            showItemCount = this.ClientRectangle.Height / ItemHeight;
        }

        ///绘制
        protected override void OnPaint(PaintEventArgs e)
        {
            DrawItemEventArgs drawItemEventArgs;
            Rectangle itemRectangle = new Rectangle();
            // Paints only rows from TopIndex that fit wholly in the client area. Row i is placed
            // at (i − TopIndex) × ItemHeight, so TopIndex 5 and row 7 give Y 36.
            for (int index = TopIndex; index < this.Items.Count && index < TopIndex + showItemCount; index++)
            {
                itemRectangle.X = 0;
                itemRectangle.Y = (index - TopIndex) * ItemHeight;
                itemRectangle.Width = this.ClientSize.Width;
                itemRectangle.Height = ItemHeight;
                // Passes only Selected or None as the row state. Hover is decided inside
                // OnDrawItem from preSelectedIndex.
                drawItemEventArgs = new DrawItemEventArgs(e.Graphics, Font, itemRectangle, index, index == SelectedIndex ? DrawItemState.Selected : DrawItemState.None);
                OnDrawItem(drawItemEventArgs);
            }

            //如果是拖放操作，并且显示分界点
            if (status == 2 && dividePoint >= 0 && MouseButtons == MouseButtons.Left)
            {
                // The insertion line is drawn only while a drag runs, a boundary is known and the
                // left button is held. Its Y is the boundary row times ItemHeight, relative to
                // TopIndex.
                int y = dividePoint * ItemHeight;
                int fullWidth = this.ClientSize.Width;
                // Rounds half the width up: a width of 121 gives 61. The left half then fades from
                // light gray to black and the right half from black back to light gray, over two
                // pixel rows at y − 1 and y.
                int halfWidth = (fullWidth >> 1) + (fullWidth & 1);
                //上面第一条
                using (Brush brush1 = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, 0), new Point(halfWidth, 0), Color.LightGray, Color.Black))
                using (Pen pen1 = new Pen(brush1))
                {
                    e.Graphics.DrawLine(pen1, 0, y - 1, halfWidth, y - 1);
                    e.Graphics.DrawLine(pen1, 0, y, halfWidth, y);
                }

                //上面第二条:绘制右边 
                using (Brush brush2 = new System.Drawing.Drawing2D.LinearGradientBrush(new Point(0, 0), new Point(fullWidth - halfWidth - 1, 0), Color.Black, Color.LightGray))
                using (Pen pen2 = new Pen(brush2))
                {
                    e.Graphics.DrawLine(pen2, halfWidth, y - 1, fullWidth, y - 1);
                    e.Graphics.DrawLine(pen2, halfWidth, y, fullWidth, y);
                }

                //外边框
                using (Pen pen3 = new Pen(Color.FromArgb(211, 211, 211)))
                {
                    // Short vertical strokes at both ends of the line, two pixels in from each
                    // edge, frame the line so it reads as a marker.
                    e.Graphics.DrawLine(pen3, 0, y - 3, 0, y + 2);
                    e.Graphics.DrawLine(pen3, fullWidth - 1, y - 3, fullWidth - 1, y + 2);
                }

                //内边框
                using (Pen pen4 = new Pen(Color.FromArgb(208, 208, 208)))
                {
                    e.Graphics.DrawLine(pen4, 1, y - 2, 1, y + 1);
                    e.Graphics.DrawLine(pen4, fullWidth - 2, y - 2, fullWidth - 2, y + 1);
                }
            }
        }

        public void BeginDragDrop(MouseEventArgs e)
        {
            // A drag needs a selected row. SelectedItemImage is also read below, and it exists
            // only once the selected row has been painted.
            if (this.SelectedIndex < 0)
            {
                return;
            }
            // The hotspot is the cursor's offset inside the row under MousePoint, so the drag
            // image stays where the user grabbed the row.
            int itemIndex = IndexFromPoint(IconListBox.mousePoint);
            Rectangle itemRectangle = GetItemRectangle(itemIndex);
            if (imageList != null) imageList.Dispose();
            imageList = new ImageList();
            imageList.ImageSize = this.SelectedItemImage.Size;
            imageList.Images.Add(this.SelectedItemImage);
            Win32.ImageList_BeginDrag(imageList.Handle, 0, e.X - itemRectangle.Left, e.Y - itemRectangle.Top);
            // Status is set to 2 before DoDragDrop so painting switches to drag mode. DoDragDrop
            // blocks until the drop ends, and only then is the drag image list released with
            // EndDrag. The dragged data is the selected index.
            this.Status = 2;
            this.DoDragDrop(this.SelectedIndex, DragDropEffects.Move);
            Win32.ImageList_EndDrag();
        }

        //条目绘制
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Skips calls with no items or an index outside the list, so OnPaint's loop cannot
            // index past Items.
            if (this.Items == null || this.Items.Count == 0 || e.Index < 0 || e.Index - this.TopIndex > showItemCount || e.Index >= this.Items.Count)
            {
                return;
            }

            // The buffer is one row tall and as wide as the control. The same buffer is reused for
            // every row.
            if (backBuffer == null)
            {
                backBuffer = new Bitmap(Size.Width, ItemHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            else if (backBuffer.Size != Size)
            {
                backBuffer.Dispose();
                backBuffer = new Bitmap(Size.Width, ItemHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            }
            using (Graphics tempGraphics = Graphics.FromImage(backBuffer))
            {
                int startX = e.Bounds.X;
                Image image = null;
                string textString = "";
                // In Text view, an IconListBoxItem supplies both an icon and text: the icon goes
                // at 1,1 in 16×16 and the text starts at x 18. In IconText view, only the text is
                // taken and drawn at x 1.
                Object itemObject = Items[e.Index];
                //Text模式
                if (this.ViewMode == ViewMode.Text)
                {
                    if (itemObject.GetType() == typeof(IconListBoxItem))
                    {
                        IconListBoxItem item = (IconListBoxItem)itemObject;
                        image = item.IconImage;
                        textString = item.Text;
                    }
                    else
                    {
                        textString = itemObject.ToString();
                    }
                    startX += 18;
                }
                //Icon+Text模式
                else    //this.ViewMode == ViewMode.IconText
                {
                    if (itemObject.GetType() == typeof(IconListBoxItem))
                    {
                        //图标记录在IconImage,文字在Text
                        textString = ((IconListBoxItem)itemObject).Text;
                    }
                    else
                    {
                        //不管item是什么类型，用ToString都要能显示其Name，包括IconListBoxItem类型和其他类型
                        textString = itemObject.ToString();
                    }
                }

                //根据目前条目的状态，一共分四种情况：
                //1、选中条目：使用选中条目绘制方式
                //2、鼠标滑过条目：使用鼠标停留条目方式
                //3、鼠标点击条目：
                //4、普通条目：保证普通条目的绘制时将选中条目和鼠标滑动条目的绘制方式覆盖
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    DrawBackground(tempGraphics, e, this.selectedBackgroundImage);
                }
                else
                {
                    // Highlights the hovered row outside drags, or during a drag only while no
                    // mouse button is held. Any other unselected row is cleared to the window
                    // colour, because the buffer still holds the previous row's pixels.
                    if (e.Index == preSelectedIndex && (status == 0 || status == 1 || (status == 2 && Control.MouseButtons == MouseButtons.None)))
                    {
                        DrawBackground(tempGraphics, e, this.preSelectedBackgroundImage);
                    }
                    else
                    {
                        //Default：保证以前的绘制方式被覆盖 
                        tempGraphics.Clear(SystemColors.Window);
                    }
                }

                //绘制文字
                if (ViewMode == ViewMode.Text)
                {
                    //绘制图边
                    if (image != null)
                        tempGraphics.DrawImage(image, new Rectangle(1, 1, 16, 16));
                    using (Brush foreBrush = new SolidBrush(SystemColors.WindowText))
                    {
                        tempGraphics.DrawString(textString, Font, foreBrush, 18, 1, StringFormat.GenericDefault);
                    }
                }
                else    //this.ViewMode == ViewMode.IconText
                {
                    //绘制文字
                    using (Brush foreBrush = new SolidBrush(SystemColors.WindowText))
                    {
                        tempGraphics.DrawString(textString, Font, foreBrush, 1, 1, StringFormat.GenericDefault);
                    }
                }

                // Copies the finished row buffer to the row's Y at X 0.
                e.Graphics.DrawImage(backBuffer, 0, e.Bounds.Y);

                //设置选择条目的拖放效果图
                if ((e.State & DrawItemState.Selected) == DrawItemState.Selected)
                {
                    // Keeps the drag image the size of the row, recreating it only when the row
                    // size changes.
                    if (selectedItemImage == null)
                    {
                        selectedItemImage = new Bitmap(e.Bounds.Width, e.Bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    }
                    else if (selectedItemImage.Width != e.Bounds.Width || selectedItemImage.Height != e.Bounds.Height)
                    {
                        selectedItemImage.Dispose();
                        selectedItemImage = new Bitmap(e.Bounds.Width, e.Bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    }

                    using (Graphics graphics = Graphics.FromImage(selectedItemImage))
                    {
                        // The drag image has a transparent background, no highlight, and text at
                        // alpha 192 of 255, roughly three-quarters opaque.
                        graphics.Clear(Color.Transparent);
                        //Text模式
                        if (this.ViewMode == ViewMode.Text)
                        {
                            //绘制图边
                            if (image != null)
                                graphics.DrawImage(image, new Rectangle(1, 1, 16, 16));
                        }
                        // The text starts past the icon in Text mode and at x 1 in IconText mode,
                        // as on the row itself.
                        using (Brush foreBrush = new SolidBrush(Color.FromArgb(192, SystemColors.WindowText)))
                        {
                            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                            graphics.DrawString(textString, Font, foreBrush, this.ViewMode == ViewMode.Text ? 18 : 1, 0);
                        }
                    }
                }
            }
        }

        //按下键盘
        public void SearchItem(char c)
        {
            //lastSearchTime在一定时间超时时清空为最初始状态
            if (DateTime.Now.Ticks - lastSearchTime > TimeSpan.TicksPerSecond)
            {
                // More than TicksPerSecond (one second) since the last key starts a new search
                // string.
                this.searchText.Length = 0;
                searchTextHasDifferentChars = false;
            }
            lastSearchTime = DateTime.Now.Ticks;

            //将字母添加到字符串尾部
            searchText.Append(c);

            //判断字符串中的字符是否相同
            if (searchTextHasDifferentChars == false && searchText.Length > 1)
            {
                // The flag turns true once the last two typed characters differ. It stays true
                // until the search text is reset, because this test only runs while it is false.
                // So "aa" keeps it false and "ab" turns it true.
                searchTextHasDifferentChars = searchText[searchText.Length - 1] != searchText[searchText.Length - 2];
            }
            // When the typed characters differ, such as "ab", the whole string is matched. The
            // search starts at the current selection itself, so the same row stays selected while
            // it still matches, and then wraps to the rows before it.
            if (searchTextHasDifferentChars == true)
            {
                // Math.Max turns a missing selection (-1) into a start at row 0.
                for (int i = Math.Max(this.SelectedIndex, 0); i < Items.Count; i++)
                {
                    // Every item is cast to IconListBoxItem, so search mode requires the list to
                    // hold only that type.
                    IconListBoxItem iconListBoxItem = (IconListBoxItem)Items[i];
                    //开始比较
                    if (Ime.StartsWith(iconListBoxItem.Regex, searchText.ToString()))
                    {
                        this.SelectedIndex = i;
                        return;
                    }
                }

                //字符串中有不同的字符，按整个字符串查找
                //从头开始再查找一次，但在上面已经通过一次，所以到上次查询的位置结束即可
                if (this.SelectedIndex > 0)
                {
                    // Searches only the rows before the selection that the first loop skipped.
                    // With selection 3, rows 0–2 are checked here.
                    for (int i = 0; i < this.SelectedIndex; i++)
                    {
                        IconListBoxItem iconListBoxItem = (IconListBoxItem)Items[i];
                        //开始比较
                        if (Ime.StartsWith(iconListBoxItem.Regex, searchText.ToString()))
                        {
                            this.SelectedIndex = i;
                            preSelectedIndex = -1;
                            return;
                        }
                    }
                }
            }
            else
            {
                //在选中的靠后的String中寻找
                for (int i = this.SelectedIndex + 1; i < Items.Count; i++)
                {
                    // When all typed characters are the same, such as "aaa", only the last one is
                    // matched. The search starts after the current selection, so each press steps
                    // to the next row with that prefix and wraps to the top.
                    IconListBoxItem iconListBoxItem = (IconListBoxItem)Items[i];
                    //开始比较
                    if (Ime.StartsWith(iconListBoxItem.Regex, searchText[searchText.Length - 1].ToString()))
                    {
                        this.SelectedIndex = i;
                        preSelectedIndex = -1;
                        return;
                    }
                }

                //这时只有查找项是最后一个，而且其他项全部匹配，所以仍然从头开始查找
                //从头开始再查找一次，但在上面已经通过一次，所以到上次查询的位置结束即可
                if (SelectedIndex > -1)
                {
                    // The wrap stops before the selection itself. If no other row matches, the
                    // selection stays where it is.
                    for (int i = 0; i < this.SelectedIndex; i++)
                    {
                        IconListBoxItem iconListBoxItem = (IconListBoxItem)Items[i];
                        //开始比较
                        if (Ime.StartsWith(iconListBoxItem.Regex, searchText[searchText.Length - 1].ToString()))
                        {
                            this.SelectedIndex = i;
                            preSelectedIndex = -1;
                            return;
                        }
                    }
                }
            }
        }

        //隐藏时清空搜索字符串
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Hiding the list resets the search, so the next typed key starts a fresh string.
            if (this.Visible == false)
            {
                searchText.Length = 0;
                searchTextHasDifferentChars = false;
            }
        }

        //补充某些操作,拦截和传送消息
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case 258:   //WM_CHAR
                    // Typed characters feed the search only when SearchItemMode is on and items
                    // exist. The message still reaches base.WndProc afterwards.
                    if (searchItemMode && Items.Count > 0)
                    {
                        SearchItem((char)((int)m.WParam));
                    }
                    break;
                case 277:   //WM_VSCROLL
                    // Hands the scroll message to the parent control. Inside DropdownListForm,
                    // that form's WndProc then passes it on to the text box's parent.
                    Win32.PostMessage(Parent.Handle, m.Msg, m.WParam, m.LParam);
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        //释放资源
        protected override void Dispose(bool disposing)
        {
            // The cached row buffer and drag image bitmaps are disposed here. The static drag
            // ImageList is not touched, because it is shared between instances.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (backBuffer != null) backBuffer.Dispose();
                if (selectedItemImage != null) selectedItemImage.Dispose();
            }
            base.Dispose(disposing);
        }

        //初始化
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
