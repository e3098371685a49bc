using System.Drawing;

namespace Cyvino.Components
{
    /// <summary>
    /// An entry of IconListBox: its icon, its text and the data behind it. Regex is the romaji
    /// pattern of Text that type-ahead matches typed characters against.
    /// </summary>
    public class IconListBoxItem
    {
        //显示文字
        private string text;

        //文字的罗马字模式
        private string regex;

        //图标
        private Image iconImage;

        //条目资料
        private object data;

        //条目种类
        private IconListBoxType type;

        //显示文字，设置时同时求出罗马字模式
        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                regex = IconListBox.Ime.GetRomaji(value);
            }
        }

        public string Regex
        {
            get { return regex; }
        }

        public Image IconImage
        {
            get { return iconImage; }
            set { iconImage = value; }
        }

        public object Data
        {
            get { return data; }
            set { data = value; }
        }

        public IconListBoxType Type
        {
            get { return type; }
            set { type = value; }
        }
    }
}
