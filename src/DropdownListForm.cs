/*
 * Implements a borderless drop-down popup that hosts an IconListBox beneath an
 * AutoCompleteTextBox. The window is created as a popup that is never activated, so the text box's
 * form keeps focus. Mouse presses, clicks and the end of a scroll hand focus straight back to the
 * text box. Vertical scroll messages are passed on to the text box's parent. Whenever the form
 * resizes, the list is resized to fill its client area. ParentTextBox must be set before the popup
 * is shown or used.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Cyvino.Utils;
using Cyvino.Components.Properties;

namespace Cyvino.Components
{
    public class DropdownListForm : Form
    {
        //下拉窗口父组件
        private AutoCompleteTextBox parentTextBox;

        //下拉框内显示条目样式
        public enum DrawMode
        {
            Text,
            IconText
        }

        //委托获得图标
        public delegate Icon GetIconCallBack(string name);

        //下拉窗口的显示格式
        private DrawMode mode;

        //列表组件
        private IconListBox dropdownListBox;

        /// <summary>
        /// The mouse, scroll and visibility handlers all call into this text box directly, so it
        /// must be assigned before the popup receives input or is shown.
        /// </summary>
        public AutoCompleteTextBox ParentTextBox
        {
            get { return parentTextBox; }
            set { parentTextBox = value; }
        }

        public DrawMode DrawType
        {
            get { return mode; }
            set { mode = value; }
        }

        public GetIconCallBack IconCallBack
        {
            get { return iconCallBack; }
            set { iconCallBack = value; }
        }

        public IconListBox DropdownListBox
        {
            get { return dropdownListBox; }
        }

        //获得图标的回调函数
        private GetIconCallBack iconCallBack;

        //释放资源
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        //Tab键作为输入键处理
        protected override bool IsInputKey(Keys keyData)
        {
            // Reporting Tab as an input key means it is delivered to this form as a normal key,
            // rather than moving focus to another control.
            if (Keys.Tab == keyData)
                return true;
            return base.IsInputKey(keyData);
        }

        //响应下拉列表尺寸改变
        private void DropdownListForm_SizeChanged(object sender, EventArgs e)
        {
            dropdownListBox.Size = this.ClientSize;
        }

        //间接修改parentTextBox的Focus状态
        private void dropdownListBox_MouseClick(object sender, MouseEventArgs e)
        {
            parentTextBox.Focus();
        }

        //间接修改parentTextBox的Focus状态
        private void dropdownListBox_MouseDown(object sender, MouseEventArgs e)
        {
            this.parentTextBox.Focus();
        }

        //屏蔽非特殊状态的按键
        private void DropdownListForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true;
        }
        protected override CreateParams CreateParams
        {
            get
            {
                // The OR-ed flags make the window a popup with a drop shadow that is not activated
                // when it is shown or clicked. This matches ShowWithoutActivation below.
                CreateParams cp = base.CreateParams;
                cp.Style |= unchecked((int)0x80000000);//WS_POPUP Style
                cp.ClassStyle |= 0x00020000;  								//CS_DROPSHADOW   
                cp.ExStyle |= 0x08000000;										//WS_EX_NOACTIVATE 
                return cp;
            }
        }
        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        #region 避免使用Form2普通模式下，由Focus问题导致的一个小窗口没有透明，而是黑色区域
        public void DoVisibleChange(bool visible)
        {
            if (visible)
            {
                // Copies the opacity of the form that holds the text box before the popup is
                // shown, so both windows have the same translucency.
                Opacity = parentTextBox.FindForm().Opacity;
                this.Visible = true;
            }
            else
                this.Visible = false;
        }
        public delegate void VisibleChangeDelegate(bool visible);
        public void RequestVisibleChange(bool visible)
        {
            VisibleChangeDelegate d = DoVisibleChange;
            // Invoke runs DoVisibleChange on the form's own thread and blocks until it has
            // finished.
            this.Invoke(d, visible);
        }
        #endregion

        public DropdownListForm()
        {
            InitializeComponent();
        }

        //间接修改parentTextBox的Focus状态
        private void dropdownListView_MouseUp(object sender, MouseEventArgs e)
        {
            this.parentTextBox.Focus();
        }

        //转发消息
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 277:   //WM_VSCROLL
                    // Only SB_ENDSCROLL returns focus to the text box. Every WM_VSCROLL, including
                    // that one, is also posted to the text box's parent and then still processed
                    // by base.WndProc.
                    if (((int)m.WParam) == 8)   //SB_ENDSCROLL
                    {
                        this.parentTextBox.Focus();
                    }
                    Win32.PostMessage(this.parentTextBox.Parent.Handle, m.Msg, m.WParam, m.LParam);
                    break;
                default:
                    break;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Sets the list up as owner-drawn with fixed 18-pixel rows, IconText view, status 1 and
        /// hot-key search off. It also wires the list's mouse handlers and the form's resize and
        /// key-press handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.dropdownListBox = new IconListBox();
            this.SuspendLayout();
            // 
            // dropdownListBox
            // 
            this.dropdownListBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.dropdownListBox.Font = new Font("Tahoma", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(186)));
            this.dropdownListBox.ItemHeight = 18;
            this.dropdownListBox.Location = new Point(0, 0);
            this.dropdownListBox.Name = "dropdownListBox";
            this.dropdownListBox.PreSelectedBackgroundImage = global::Cyvino.Components.Properties.Resources.preselect_7;
            this.dropdownListBox.SearchItemMode = false;
            this.dropdownListBox.SelectedBackgroundImage = global::Cyvino.Components.Properties.Resources.select_7;
            this.dropdownListBox.Size = new Size(121, 40);
            this.dropdownListBox.Status = 1;
            this.dropdownListBox.TabIndex = 2;
            this.dropdownListBox.ViewMode = ViewMode.IconText;
            this.dropdownListBox.MouseClick += new MouseEventHandler(this.dropdownListBox_MouseClick);
            this.dropdownListBox.DoubleClick += new EventHandler(this.dropdownListBox_DoubleClick);
            this.dropdownListBox.MouseDown += new MouseEventHandler(this.dropdownListBox_MouseDown);
            // 
            // DropdownListForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.ClientSize = new Size(133, 51);
            this.ControlBox = false;
            this.Controls.Add(this.dropdownListBox);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "DropdownListForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.SizeChanged += new EventHandler(this.DropdownListForm_SizeChanged);
            this.KeyPress += new KeyPressEventHandler(this.DropdownListForm_KeyPress);
            this.ResumeLayout(false);
        }
        private void dropdownListBox_DoubleClick(object sender, EventArgs e)
        {

        }

        private void DropdownListForm_Deactivate(object sender, EventArgs e)
        {
            Visible = false;
        }
    }
}
