/*
 * Checks that PluginManager finds the Bing plug-in among the dlls beside the running assembly,
 * that its self-description matches fixed values, and that an unknown name gives null.
 */
using System.Linq;
using MissMaggie;
using WallPaper.Download;
using Xunit;

public class PluginManagerTests
{
    [Fact]
    public void FindsBingAndItDescribesItself()
    {
        var manager = new PluginManager();

        // Assert.Single fails when no type, or more than one, has this name, and returns the
        // single match.
        var type = Assert.Single(manager.LoadPlugins(), t => t.ToString() == "WallPaper.Download.Bing");
        IPluginBase plugin = manager.GetPluginBase(type);

        Assert.Equal("微软必应(1.0.0.0)", plugin.GetName() + "(" + plugin.GetVersion() + ")");
        Assert.Equal("plugin-author", plugin.GetAuthorName());
        Assert.Equal("http://author.example/blog", plugin.GetAuthorHomePage());
        Assert.Equal("http://www.bing.com/", plugin.GetImageSource());
        Assert.Equal("http://www.bing.com", plugin.GetImageSourceURL());
        Assert.Equal("微软必应高清壁纸1920x1200", plugin.GetDescription());
    }

    [Fact]
    public void UnknownPluginIsNull()
    {
        Assert.Null(new PluginManager().GetPlugin("WallPaper.Download.NoSuchPlugin"));
    }
}
