/*
 * Declares the COM types for changing the desktop wallpaper through the shell. Creating an
 * ActiveDesktop makes the COM object, and casting it to IActiveDesktop queries for the interface.
 * After that, SetWallpaper and SetWallpaperOptions stage the change and ApplyChanges makes it take
 * effect. Each failing HRESULT from these methods surfaces as a COMException, because the methods
 * are not marked PreserveSig.
 */
using System.Runtime.InteropServices;

namespace WallPaper
{
    /// <summary>
    /// 壁纸显示方式，取值与 shell 的 WPSTYLE_* 相同
    /// </summary>
    public enum WPSTYLE
    {
        WPSTYLE_CENTER = 0,
        WPSTYLE_TILE = 1,
        WPSTYLE_STRETCH = 2,
        WPSTYLE_KEEPASPECT = 3,
        /// <summary>
        /// 裁剪以填满屏幕
        /// </summary>
        WPSTYLE_MAXIMIZE = 4
    }

    public enum AD_APPLY
    {
        AD_APPLY_ALL = 7
    }

    /// <summary>
    /// Two 4-byte fields, so the struct is 8 bytes; the shell expects dwSize to hold that size
    /// before the struct is passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WALLPAPEROPT
    {
        public int dwSize;
        public WPSTYLE dwStyle;
    }

    /// <summary>
    /// Active Desktop 的前五个方法，顺序与 shell 的虚表一致
    /// </summary>
    [ComImport]
    [Guid("F490EB00-1240-11D1-9888-006097DEACF9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IActiveDesktop
    {
        /// <summary>
        /// Calls go by vtable slot, so these declarations must keep this exact order; inserting or
        /// reordering one makes every later call hit the wrong method.
        /// </summary>
        void ApplyChanges(AD_APPLY dwFlags);
        /// <summary>
        /// The caller allocates the StringBuilder with at least cchWallpaper characters of capacity
        /// for the shell to fill.
        /// </summary>
        void GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] System.Text.StringBuilder pwszWallpaper,
            int cchWallpaper, int dwFlags);
        void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string pwszWallpaper, int dwReserved);
        void GetWallpaperOptions(ref WALLPAPEROPT pwpo, int dwReserved);
        void SetWallpaperOptions(ref WALLPAPEROPT pwpo, int dwReserved);
    }

    [ComImport]
    [Guid("75048700-EF1F-11D0-9888-006097DEACF9")]
    public class ActiveDesktop
    {
    }
}
