/*
 * List item that adds an optional Icon and a display Type; IconListView casts each of its items to
 * this class and draws its Icon and Name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyvino.Components
{
	/*
	 * ListViewItem拡張
	 * アイコンを利用可能にする
	 */
	public class IconListViewItem : ListViewItem
	{
		private Icon icon = null;			//アイコン
		private IconListViewType type;	//アイコン表示種別

		public IconListViewItem() : base() {}

		public IconListViewItem(String text) : base(text) {
			// IconListView draws Name rather than Text, so both are set to the same string.
			Name = text;
		}

		//アイコン取得/設定
		public Icon Icon {
			get { return icon; }
			set { icon = value; }
		}

		//アイコン表示種別取得/設定
		public IconListViewType Type {
			get { return type; }
			set { type = value; }
		}
	}
}
