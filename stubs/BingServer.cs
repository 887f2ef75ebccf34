/*
 * Stand-in for Bing's server, for tests and tries on a machine with no internet. It is not Bing:
 * it serves a folder of image files over HTTP on 127.0.0.1 and answers requests in proxy form
 * ("GET http://www.bing.com/... HTTP/1.1"), so a proxy setting points the plug-in at it while the
 * plug-in's own URL stays as written.
 *   /HPImageArchive.aspx?idx=I&n=N  the archive XML: the folder's files newest first, skipping I,
 *                                   at most N; startdate from the file's date, copyright from its
 *                                   name, urlBase "/" + name, url urlBase + "_1920x1080" + ext.
 *   /name_1920x1200.ext             the bytes of the file name.ext.
 *   anything else                   404.
 * Run by hand: BingStub.exe <folder> prints its address, which serves as the proxy.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace BingStub
{
    public class BingServer : IDisposable
    {
        private readonly string folder;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        public BingServer(string folder)
        {
            this.folder = folder;
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        public static void Main(string[] args)
        {
            using (var server = new BingServer(Path.GetFullPath(args[0])))
            {
                Console.WriteLine("http://127.0.0.1:{0}/ (Enter stops it)", server.Port);
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Serves one connection at a time on a single thread and closes it after one answer
        /// (Connection: close). Bing's servers, by contrast, take many connections at once and keep
        /// them open.
        /// </summary>
        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return; // stopped
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    Answer(stream, requestLine.Length == 3 ? requestLine[1] : "");
                }
            }
        }

        private void Answer(Stream stream, string target)
        {
            Uri uri;
            if (!Uri.TryCreate(target, UriKind.Absolute, out uri))
            {
                uri = new Uri(new Uri("http://localhost/"), target);
            }
            string path = Uri.UnescapeDataString(uri.AbsolutePath);
            FileInfo[] files = new DirectoryInfo(folder).GetFiles()
                .OrderByDescending(f => f.LastWriteTime).ToArray();

            if (path == "/HPImageArchive.aspx")
            {
                int idx = QueryValue(uri.Query, "idx", 0);
                int n = QueryValue(uri.Query, "n", 1);
                Write(stream, "200 OK", "text/xml; charset=utf-8", Archive(files.Skip(idx).Take(n)));
                return;
            }
            foreach (FileInfo file in files)
            {
                string name = Path.GetFileNameWithoutExtension(file.Name);
                if (path == "/" + name + "_1920x1200" + file.Extension)
                {
                    Write(stream, "200 OK", "application/octet-stream", File.ReadAllBytes(file.FullName));
                    return;
                }
            }
            Write(stream, "404 Not Found", "text/plain", Encoding.ASCII.GetBytes("Not Found"));
        }

        private static int QueryValue(string query, string key, int fallback)
        {
            foreach (string pair in query.TrimStart('?').Split('&'))
            {
                string[] parts = pair.Split('=');
                int value;
                if (parts.Length == 2 && parts[0] == key && int.TryParse(parts[1], out value))
                {
                    return value;
                }
            }
            return fallback;
        }

        private static byte[] Archive(System.Collections.Generic.IEnumerable<FileInfo> files)
        {
            var buffer = new MemoryStream();
            using (XmlWriter xml = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                xml.WriteStartElement("images");
                foreach (FileInfo file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file.Name);
                    xml.WriteStartElement("image");
                    xml.WriteElementString("startdate", file.LastWriteTime.ToString("yyyyMMdd"));
                    // The archive lists the _1920x1080 url, but only the _1920x1200 name is served
                    // and a request for the listed url gets 404. Bing, by contrast, serves the url
                    // its archive lists.
                    xml.WriteElementString("url", "/" + name + "_1920x1080" + file.Extension);
                    xml.WriteElementString("urlBase", "/" + name);
                    xml.WriteElementString("copyright", name.Replace('_', ' '));
                    xml.WriteEndElement();
                }
                xml.WriteFullEndElement();
            }
            return buffer.ToArray();
        }

        private static void Write(Stream stream, string status, string contentType, byte[] body)
        {
            byte[] head = Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0}\r\nContent-Type: {1}\r\nContent-Length: {2}\r\nConnection: close\r\n\r\n",
                status, contentType, body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }
}
