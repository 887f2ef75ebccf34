using System.Windows;

namespace WpfMissMaggie
{
    /// <summary>
    /// 对话框窗口（关于、设置）的基类
    /// </summary>
    public class WindowBase : Window
    {
    }
}
