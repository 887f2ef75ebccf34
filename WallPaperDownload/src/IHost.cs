/*
 * Callbacks a download plug-in makes while it works; the tests expect OnBeginDownloading first and
 * OnEndDownloading last, with an empty result path when nothing was found.
 */
namespace WallPaper.Download
{
    /// <summary>
    /// 插件的宿主，接收下载过程中的回调；回调可能来自工作线程
    /// </summary>
    public interface IHost
    {
        void OnBeginDownloading();
        void OnProgressChanged(string step);
        void OnImageInfoChanged(string strTitle, string strPublicationTime, string strDescription);
        void OnImagePreviewChanged(string strFileName);
        void OnEndDownloading(string strResultFile);
    }
}
