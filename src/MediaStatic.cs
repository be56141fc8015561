/*
 * Declares a DWM window attribute value and a RECT struct whose sequential layout matches the
 * native four-int rectangle.
 */
using System.Runtime.InteropServices;

namespace MediaStatic
{
    // ウィンドウキャプチャ用のWin32宣言
    public enum DWMWINDOWATTRIBUTE : uint
    {
        DWMWA_EXTENDED_FRAME_BOUNDS = 9
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
