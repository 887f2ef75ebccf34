/*
 * Discovers plug-in types by loading every .dll in the application's base folder and keeping the
 * public, non-abstract classes that implement IPlugin. It then creates instances of them through
 * their public parameterless constructors. GetPlugin repeats the whole scan on each call and
 * matches the saved type name. GetPluginBase expects a type returned by LoadPlugins and casts the
 * new instance to IPluginBase.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using WallPaper.Download;

namespace MissMaggie
{
    /// <summary>
    /// 在程序所在文件夹的 dll 中查找下载插件（实现 IPlugin 的公开类）并创建其实例
    /// </summary>
    public class PluginManager
    {
        public IList<Type> LoadPlugins()
        {
            var list = new List<Type>();
            // Only the top level of the folder is searched. Load errors other than the two caught
            // below, such as FileLoadException, reach the caller.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (BadImageFormatException)
                {
                    // 不是 .NET 程序集
                    continue;
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // Some types failed to load and appear as nulls in the array, so the types
                    // that did load are still offered.
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                list.AddRange(types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract
                    && typeof(IPlugin).IsAssignableFrom(t)));
            }
            return list;
        }

        public IPluginBase GetPluginBase(Type type)
        {
            // Throws InvalidCastException when the type implements IPlugin but not IPluginBase.
            // Throws MissingMethodException when the type has no public parameterless constructor.
            return (IPluginBase)Activator.CreateInstance(type);
        }

        /// <summary>
        /// typeName 为 Type.ToString() 的结果（即设置中保存的 PluginFileName）；找不到时返回 null
        /// </summary>
        public IPlugin GetPlugin(string typeName)
        {
            // If two assemblies define the same full name, the type from the file listed first
            // wins.
            Type type = LoadPlugins().FirstOrDefault(t => t.ToString() == typeName);
            return type == null ? null : (IPlugin)Activator.CreateInstance(type);
        }
    }
}
