/*
 * Fetches the Bing image archive XML for one market, reads its first image entry, builds a
 * 1920x1200 image address from it, and saves that image into a folder the caller names, reporting
 * progress to a host along the way. Init must succeed before StartDownload, because StartDownload
 * calls the stored host at every step without a null check. StartDownload chains the steps:
 * FetchPicPage returns the raw XML text, ParseImageInfo fills the title, date and URL through ref
 * parameters, and DownloadImageFile writes the file and returns its full path. When no image entry
 * is found, the host still receives an end call, with an empty path.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;

namespace WallPaper.Download
{
    public class Bing : IPluginBase, IPlugin
    {
        /// <summary>
        /// Stays null until Init is given a non-null host.
        /// </summary>
        private IHost m_host;

        /// <summary>
        /// Serves both as the host for the archive query and as the prefix placed before urlBase
        /// when the image address is built.
        /// </summary>
        private string url = "http://www.bing.com";
        /// <summary>
        /// Sent as the mkt query value, so it selects which regional archive is returned.
        /// </summary>
        private string country = "en-ww";
        #region IPluginBase 成员

        public string GetName()
        {
            return "微软必应";
        }

        public string GetVersion()
        {
            return "1.0.0.0";
        }

        public string GetAuthorName()
        {
            return "plugin-author";
        }

        public string GetAuthorHomePage()
        {
            return "http://author.example/blog";
        }

        public object GetUserTag()
        {
            return "";
        }

        public string GetImageSourceURL()
        {
            return "http://www.bing.com";
        }

        public string GetImageSource()
        {
            return "http://www.bing.com/";
        }

        public string GetDescription()
        {
            return "微软必应高清壁纸1920x1200";
        }

        /// <summary>
        /// On null the method returns false and leaves m_host unset, so StartDownload must not be
        /// called after a failed Init.
        /// </summary>
        public bool Init(IHost host)
        {
            if (host == null)
                return false;

            m_host = host;
            return true;
        }

        public void StartDownload(string strDownloadedImagePath)
        {
            m_host.OnBeginDownloading();

            //获取微软必应的图片下载页面，一般第一个图片即为今日图片
            m_host.OnProgressChanged("正在连接微软必应...");
            // There is no try/catch in this flow, so a network error thrown here leaves
            // StartDownload before OnEndDownloading is called.
            string strContent = FetchPicPage();

            //从页面中提取图片相关信息，包括图片名称，发布时间，文件下载地址
            m_host.OnProgressChanged("找到今日图片，正在解读...");
            string strTitle = "";
            string strImageURL = "";
            string strPublicationTime = "";
            bool bFound = ParseImageInfo(strContent,
                ref strTitle, ref strImageURL, ref strPublicationTime);
            if (bFound)
            {
                m_host.OnImageInfoChanged(strTitle, strPublicationTime, "");

                //下载图片
                m_host.OnProgressChanged("正在下载今日图片...");
                string strResultFile = "";
                DownloadImageFile(strImageURL, strDownloadedImagePath, ref strResultFile);

                //设置图片预览
                m_host.OnImagePreviewChanged(strResultFile);
                m_host.OnProgressChanged("下载完成");
                m_host.OnEndDownloading(strResultFile);
            }
            else
            {
                m_host.OnProgressChanged("未找到今日图片的壁纸信息");
                m_host.OnEndDownloading("");
            }

        }

        /// <summary>
        /// Returns false on empty text, on text without an images element, or when no image element
        /// exists. Otherwise it reads only the first image element and returns true.
        /// </summary>
        private bool ParseImageInfo(string content,
            ref string strTitle, ref string strImageURL, ref string strPublicationTime)
        {
            if (string.IsNullOrEmpty(content))
                return false;

            if (!content.Contains("<images>"))
                return false;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities named in the text.
            doc.XmlResolver = null;
            doc.LoadXml(content);

            XmlNodeList xnl = doc.GetElementsByTagName("image");
            if (xnl.Count > 0)
            {
                XmlNode node = xnl[0];
                strPublicationTime = node.SelectSingleNode("startdate").InnerText;
                strTitle = node.SelectSingleNode("copyright").InnerText;

                string urlString = node.SelectSingleNode("url").InnerText;
                string urlBaseString = node.SelectSingleNode("urlBase").InnerText;
                int index=urlString.LastIndexOf('.');
                string ext = urlString.Substring(index, urlString.Length - index);
                strImageURL = string.Format("{0}{1}_1920x1200{2}",url,urlBaseString,ext);

                return true;
            }   
            
            return false;
        }

        private bool DownloadImageFile(string strImageURL, string strDownloadedImagePath,
            ref string strResultFile)
        {
            // The file name is everything after the last slash. For the address above, that is
            // "Foo_1920x1200.jpg".
            string strFileName = strImageURL.Substring(strImageURL.LastIndexOf("/") + 1, 
                strImageURL.Length - strImageURL.LastIndexOf("/") - 1);

            #region 去除文件名中许多windows文件支持的非法字符
            int len = strFileName.Length;
            int oldlen = -1;
            // Passes repeat until one leaves the length unchanged. Only these five characters are
            // stripped.
            while (len != oldlen)
            {
                oldlen = len;
                strFileName = strFileName.Replace("\\", "");
                strFileName = strFileName.Replace("/", "");
                strFileName = strFileName.Replace(":", "");
                strFileName = strFileName.Replace("*", "");
                strFileName = strFileName.Replace("?", "");
                len = strFileName.Length;
            }
            #endregion

            strResultFile = Path.Combine(strDownloadedImagePath, strFileName);

            //实际下载
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(strImageURL);
            // The response is opened before the existence check so that its Content-Length can be
            // compared with the size of any file already saved.
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            {
                long length = rsp.ContentLength; //获取图片大小，用于显示进度
            
                //如果已经存在，且图片大小符合，则不再下载              
                bool bUpToDate = false;
                if (File.Exists(strResultFile))
                {
                    FileInfo fi = new FileInfo(strResultFile);
                    // ContentLength is -1 when the server sends no length, so in that case an
                    // existing file never matches and the image is downloaded again.
                    if (fi.Length == length)
                    {
                        //很少会出现文件大小完全一样却文件不正常的情况，所以这里忽略
                        m_host.OnProgressChanged("图片已存在，无须更新");
                        bUpToDate = true;
                    }
                }
                if (!bUpToDate)
                {
                    m_host.OnProgressChanged(string.Format("正在下载图片({0}/{1})", 0, length));

                    // FileMode.Create truncates any existing file of a different size before the
                    // new bytes are written.
                    using (Stream stream = rsp.GetResponseStream())
                    using (Stream writestream = new FileStream(strResultFile, FileMode.Create))
                    {
                        long nBytesRead = 0;
                        byte[] bytes = new byte[1024];
                        int nReadSize = stream.Read(bytes, 0, bytes.Length);
                        while (nReadSize > 0)
                        {
                            nBytesRead = nReadSize + nBytesRead;

                            writestream.Write(bytes, 0, nReadSize);

                            // Integer division shows whole kilobytes. For example, 2500 bytes read
                            // out of 300000 shows as 2K/292K.
                            m_host.OnProgressChanged(string.Format("正在下载图片({0}K/{1}K)",
                                nBytesRead / 1024,
                                length / 1024));
                            nReadSize = stream.Read(bytes, 0, bytes.Length);
                        }
                    }
                }
            }
            // Every path that reaches this point returns true. Failures surface only as exceptions
            // from the request, the stream or the file.
            return true;
        }

        private string FetchPicPage()
        {
            string result = "";
            WebRequest request = WebRequest.Create(string.Format("{0}/HPImageArchive.aspx?format=xml&idx=0&n=1&mkt={1}",url,country));
            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    // The body is decoded as UTF-8 whatever charset the response declares.
                    result = sr.ReadToEnd();
                }
            }
            return result;
        }
        #endregion
    }

}
