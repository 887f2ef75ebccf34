namespace WallPaper.Download
{
    /// <summary>
    /// 下载插件：Init 传入宿主，StartDownload 把今日图片下载到指定文件夹，并通过宿主报告每一步
    /// </summary>
    public interface IPlugin
    {
        bool Init(IHost host);
        void StartDownload(string strDownloadedImagePath);
    }
}
