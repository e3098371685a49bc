/*
 * Single-column owner-drawn ListView that paints each row itself: a stretched selection image
 * behind selected rows, a 16-pixel icon and the item's Name. Resizes keep the column as wide as
 * the client area and recount the rows that fit, and vertical scroll messages are also posted to
 * the parent.
 */
using Cyvino.Utils;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cyvino.Components
{
	/*
	 * ListView拡張
	 * ListViewにアイコンを表示できるようにする
	 */
	public class IconListView : ListView
	{
		private Image selectedBackgroundImage;
		/// <summary>
		/// Rows that fit in the client height; stays 1 until a resize happens while items exist.
		/// </summary>
		private int showItemCount = 0;
		private IContainer components = null;

		//選択時の背景画像取得/設定
		public Image SelectedBackgroundImage {
			get { return selectedBackgroundImage; }
			set { selectedBackgroundImage = value; }
		}

		//ShowItemCount取得
		public int ShowItemCount {
			get { return showItemCount; }
		}

		//ItemHeight取得
		public new int ItemHeight {
			get {
				if (Items.Count == 0)		//アイテムが無い場合は、20を返す
					return 20;
				else
					return Items [0].Bounds.Height;
			}
		}

		//コンストラクタ
		public IconListView() {
			//コンポーネント初期化
			InitializeComponent();

			//小さいアイコンのイメージリスト作成
			SmallImageList = new ImageList();

			View = View.Details;
			OwnerDraw = true;
			Scrollable = true;
			FullRowSelect = true;
			MultiSelect = false;
			HeaderStyle = ColumnHeaderStyle.None;
			DoubleBuffered = true;

			//描写処理を追加
			DrawItem += OnDrawItem;
			SizeChanged += OnSizeChanged;

			//ヘッダー作成
			Columns.Add("");
			Columns [0].Width = ClientSize.Width;
			// A newly built control has no items, so this always yields 1; OnSizeChanged gives the
			// real count, e.g. a 100-pixel client with 20-pixel rows gives 5.
			showItemCount = Items.Count == 0 || Items [0] == null ? 1 : ClientRectangle.Height / Items [0].Bounds.Height;
			Columns [0].Width = ClientSize.Width;
		}

		//マウス移動
		protected override void OnMouseMove(MouseEventArgs e) {
			Invalidate();
			base.OnMouseMove(e);
		}

		//描写
		private void OnDrawItem(object sender, DrawListViewItemEventArgs e) {
			Rectangle srcRct = new Rectangle();
			Rectangle dstRct = new Rectangle();
			// Every item must be an IconListViewItem; a plain ListViewItem makes this cast throw
			// InvalidCastException.
			IconListViewItem item = (IconListViewItem)e.Item;

			//選択中であれば背景色帯を表示
			if (item.Selected) {
				//左側
				srcRct.X = 0;
				// The image is read as three slices: columns 0–2 as the left cap, column 3
				// stretched across the middle, and columns 4–6 as the right cap, each stretched to
				// the row height.
				srcRct.Y = 0;
				srcRct.Width = 3;
				srcRct.Height = selectedBackgroundImage.Height;

				dstRct.X = e.Bounds.X;
				dstRct.Y = e.Bounds.Y;
				dstRct.Width = 3;
				dstRct.Height = e.Bounds.Height;

				e.Graphics.DrawImage(
					selectedBackgroundImage,
					dstRct,
					srcRct,
					GraphicsUnit.Pixel);

				//中央
				srcRct.X = 3;
				srcRct.Y = 0;
				srcRct.Width = 1;
				srcRct.Height = selectedBackgroundImage.Height;

				dstRct.X = e.Bounds.X + 3;
				dstRct.Y = e.Bounds.Y;
				// With a 200-pixel row, the middle covers X+3 to X+197, leaving 3 pixels on each
				// side for the caps.
				dstRct.Width = e.Bounds.Width - 6;
				dstRct.Height = e.Bounds.Height;

				e.Graphics.DrawImage(
					selectedBackgroundImage,
					dstRct,
					srcRct,
					GraphicsUnit.Pixel);

				//右側
				srcRct.X = 4;
				srcRct.Y = 0;
				srcRct.Width = 3;
				srcRct.Height = selectedBackgroundImage.Height;

				dstRct.X = e.Bounds.X + e.Bounds.Width - 3;
				dstRct.Y = e.Bounds.Y;
				dstRct.Width = 3;
				dstRct.Height = e.Bounds.Height;

				e.Graphics.DrawImage(
					selectedBackgroundImage,
					dstRct,
					srcRct,
					GraphicsUnit.Pixel);
			} else {
				//BackColorでリセット
				using (SolidBrush brush = new SolidBrush(SystemColors.Window)) {
				}
			}

			//アイコン表示
			if (item.Icon != null) {
				// The icon sits 1 pixel in from the left edge at a fixed 16x16 size, and the text
				// starts at X+18, just past it.
				e.Graphics.DrawIcon(item.Icon,
									new Rectangle(
										e.Bounds.X + 1,
										e.Bounds.Y,
										16,
										16));
			}

			//テキスト表示
			dstRct = new Rectangle(
						e.Bounds.X + 18,
						e.Bounds.Y,
						e.Bounds.Width - 19,
						e.Bounds.Height);

			// Draws Name rather than Text; the IconListViewItem text constructor sets both to the
			// same string.
			TextRenderer.DrawText(
				e.Graphics,
				item.Name,
				item.Font,
				new Point(e.Bounds.X + 18, e.Bounds.Y),
				SystemColors.WindowText);
		}

		//大きさ変更
		private void OnSizeChanged(object sender, EventArgs e) {
			// Skipped while hidden; OnVisibleChanged only widens the column and does not recount.
			if (Visible) {
				// Counts against ClientRectangle.Height, as the constructor does, so the border is
				// left out.
				showItemCount = Items.Count == 0 || Items [0] == null || Items [0].Index < 0 ? 1 : ClientRectangle.Height / Items [0].Bounds.Height;
				DoClientSizeChange();
			}
		}

		//表示領域サイズ変更時の処理
		public void DoClientSizeChange() {
			// Keeps the one column as wide as the client area, so text and the selection image
			// span the full row.
			Columns [0].Width = ClientSize.Width;
		}

		//表示状態変更
		protected override void OnVisibleChanged(EventArgs e) {
			DoClientSizeChange();
			base.OnVisibleChanged(e);
		}
		#region スクロール通知

		//メッセージ
		protected override void WndProc(ref Message m) {
			const int WM_VSCROLL = 0x115;
			switch (m.Msg) {
			// The parent gets a posted copy, handled later on its own queue, while base.WndProc
			// still scrolls this list.
			case WM_VSCROLL:
				//縦スクロールメッセージを親ウィンドウに転送する
				Win32.PostMessage(Parent.Handle, m.Msg, m.WParam, m.LParam);
				break;
			}

			base.WndProc(ref m);
		}
		#endregion
		#region Component Designer generated code

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}

		//コンポーネント設計者のサポートに必要なメソッドで、コード・エディタで変更しないでください。
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		#endregion

	}
}
