/*
 * Self-description of a plug-in. PluginManager.GetPluginBase casts each created plug-in to this
 * interface, so a plug-in class must implement it as well as IPlugin.
 */
namespace WallPaper.Download
{
    /// <summary>
    /// 插件的自我描述，设置窗口据此显示名称、版本、作者、来源和说明
    /// </summary>
    public interface IPluginBase
    {
        string GetName();
        string GetVersion();
        string GetAuthorName();
        string GetAuthorHomePage();
        object GetUserTag();
        string GetImageSourceURL();
        string GetImageSource();
        string GetDescription();
    }
}
