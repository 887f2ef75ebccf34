/*
 * Adds or removes a value under the current user's Run key, from which Windows starts the listed
 * command at logon.
 */
using Microsoft.Win32;

namespace MissMaggie
{
    /// <summary>
    /// 开机自动启动：当前用户 Run 键下名为 name、值为 exe 路径的项
    /// </summary>
    public static class RunOnBoot
    {
        private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        public static void Set(bool enable, string name, string path)
        {
            // CreateSubKey opens the key writable and creates it if it is absent.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
            {
                if (enable)
                {
                    key.SetValue(name, path);
                }
                else
                {
                    // With false, DeleteValue does nothing when the value is missing, so disabling
                    // twice does not throw.
                    key.DeleteValue(name, false);
                }
            }
        }
    }
}
