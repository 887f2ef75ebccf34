/*
 * Runs the Bing plug-in end to end against BingServer. Each test gets fresh temporary image and
 * store folders and points the process-wide default proxy at the server. It loads the plug-in
 * named by the default config through PluginManager and records every host callback in order.
 * Dispose restores the proxy, stops the server and deletes both folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using BingStub;
using MissMaggie;
using WallPaper.Download;
using Xunit;

public class BingDownloadTests : IDisposable
{
    /// <summary>
    /// Turns each callback into one line of text, with title and time for the info call, so the
    /// tests can check both order and content.
    /// </summary>
    private class RecordingHost : IHost
    {
        public readonly List<string> Calls = new List<string>();

        public void OnBeginDownloading() { Calls.Add("begin"); }
        public void OnProgressChanged(string step) { Calls.Add("progress " + step); }
        public void OnImageInfoChanged(string strTitle, string strPublicationTime, string strDescription)
        {
            Calls.Add("info " + strTitle + " " + strPublicationTime);
        }
        public void OnImagePreviewChanged(string strFileName) { Calls.Add("preview " + strFileName); }
        public void OnEndDownloading(string strResultFile) { Calls.Add("end " + strResultFile); }
    }

    private readonly string images = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly string store = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly BingServer server;
    private readonly IWebProxy oldProxy = WebRequest.DefaultWebProxy;

    public BingDownloadTests()
    {
        server = new BingServer(images);
        // Requests sent through WebRequest's default proxy now reach the server in proxy form,
        // with the absolute Bing URL in the request line, which BingServer.Answer parses.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
    }

    public void Dispose()
    {
        WebRequest.DefaultWebProxy = oldProxy;
        server.Dispose();
        Directory.Delete(images, true);
        Directory.Delete(store, true);
    }

    private RecordingHost Download()
    {
        var host = new RecordingHost();
        // A config path that does not exist yields the defaults, so this loads
        // WallPaper.Download.Bing. If the plug-in is not found, GetPlugin returns null and the
        // next line fails with NullReferenceException.
        IPlugin plugin = new PluginManager().GetPlugin(Config.LoadFromFile("no-such-config.xml").PluginFileName);
        Assert.True(plugin.Init(host));
        plugin.StartDownload(store);
        return host;
    }

    private byte[] AddImage()
    {
        // The fixed seed gives the same 3000 bytes on every run. The stub turns the name Owl_Cove
        // into the title "Owl Cove" and the file time into the startdate.
        byte[] bytes = new byte[3000];
        new Random(7).NextBytes(bytes);
        string file = Path.Combine(images, "Owl_Cove.jpg");
        File.WriteAllBytes(file, bytes);
        File.SetLastWriteTime(file, new DateTime(2026, 12, 18));
        return bytes;
    }

    [Fact]
    public void DownloadsTodaysImage()
    {
        byte[] bytes = AddImage();

        RecordingHost host = Download();

        // The stub serves the file at Owl_Cove_1920x1200.jpg, and the plug-in is expected to save
        // it under that same name in the store folder.
        string file = Path.Combine(store, "Owl_Cove_1920x1200.jpg");
        Assert.Equal(bytes, File.ReadAllBytes(file));
        Assert.Equal("begin", host.Calls[0]);
        Assert.Contains("info Owl Cove 20261218", host.Calls);
        Assert.Contains("preview " + file, host.Calls);
        Assert.Equal("end " + file, host.Calls[host.Calls.Count - 1]);
    }

    [Fact]
    public void SameImageAgainIsNotDownloaded()
    {
        AddImage();
        Download();
        string file = Path.Combine(store, "Owl_Cove_1920x1200.jpg");
        DateTime written = new DateTime(2020, 1, 1);
        // Backdating the file lets the test see whether a later download rewrote it.
        File.SetLastWriteTime(file, written);

        RecordingHost host = Download();
        // Two more downloads on a pool thread must finish within ten seconds.
        Assert.True(Task.Run(() => { Download(); Download(); }).Wait(10000));

        Assert.Contains("progress 图片已存在，无须更新", host.Calls);
        Assert.Equal(written, File.GetLastWriteTime(file));
    }

    [Fact]
    public void EmptyArchiveEndsWithNoFile()
    {
        // No image was added, so the archive has no image element; the plug-in must report this
        // and end with an empty result path.
        RecordingHost host = Download();

        Assert.Contains("progress 未找到今日图片的壁纸信息", host.Calls);
        Assert.Equal("end ", host.Calls[host.Calls.Count - 1]);
    }
}
