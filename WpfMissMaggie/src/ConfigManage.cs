/*
 * Gives a fixed theme name; CurrentTheme always returns "Green".
 */
namespace WpfMissMaggie
{
    public class ConfigManage
    {
        /// <summary>
        /// CurrentTheme
        /// </summary>
        public static string CurrentTheme
        {
            get { return "Green"; }
        }
    }
}
