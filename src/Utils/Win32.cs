using System;
using System.Runtime.InteropServices;

namespace Cyvino.Utils
{
    /// <summary>
    /// The Windows API functions the controls call: PostMessage forwards scroll messages to a
    /// parent window, and the ImageList drag functions show a row's thumbnail under the cursor.
    /// </summary>
    public static class Win32
    {
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_BeginDrag(IntPtr himlTrack, int iTrack, int dxHotspot, int dyHotspot);

        [DllImport("comctl32.dll")]
        public static extern bool ImageList_DragShowNolock(bool fShow);

        [DllImport("comctl32.dll")]
        public static extern void ImageList_EndDrag();
    }
}
