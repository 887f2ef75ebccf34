/*
 * Settings dialog that reads config.xml from the executable's folder into its controls and writes
 * it back when confirmed. On load it first checks whether Windows is version 6.1 or later, which
 * decides whether the keep-aspect and crop-to-fit modes can be chosen. It then asks PluginManager
 * for plugin types and fills the combo box with one PluginItem per type, and only after that
 * applies the saved config. Applying the config picks the combo entry whose type string matches,
 * so the combo must already be filled. OK builds a new Config from the controls, sets or clears
 * run-on-boot, saves the file and closes the dialog with a true result. Changing the selected
 * plugin shows that plugin's author, source links and description.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.IO;
using MissMaggie;
using System.Diagnostics;
using WallPaper.Download;

namespace WpfMissMaggie
{
    /// <summary>
    /// WindowConfig.xaml 的交互逻辑
    /// </summary>
    public partial class WindowConfig : WindowBase
    {
        private PluginManager pluginManager = new PluginManager();
        /// <summary>
        /// 程序集，类型
        /// </summary>
        private IList<Type> listPlugin;
        /// <summary>
        /// Set only in w_Loaded and read by LoadConfig, so the OS check has to run before the
        /// config is applied.
        /// </summary>
        private bool m_bWin7 = false;
        
        public WindowConfig()
        {
            InitializeComponent();
        }

        #region Private Functions
        private void w_Loaded(object sender, RoutedEventArgs e)
        {
            #region 判断OS版本

            // NT platform version 6.1 or higher passes, for example 6.1 or 10.0, while 6.0 fails
            // and leaves the flag false.
            if ((Environment.OSVersion.Platform == PlatformID.Win32NT) &&
                (Environment.OSVersion.Version >= new Version(6, 1)))
            {
                m_bWin7 = true;
            }

            if(m_bWin7)
            {
                radioButtonCropToFit.IsEnabled = true;
                radioButtonKeepAspect.IsEnabled = true;
            }
            else
            {
                radioButtonCropToFit.IsEnabled = false;
                radioButtonKeepAspect.IsEnabled = false;
            }

            #endregion

            // The same list is kept in listPlugin and used to build the combo entries.
            listPlugin = pluginManager.LoadPlugins();

            // Clearing first means the combo holds only entries built from this list.
            comboBoxPlugins.Items.Clear();
            RefreshComboBoxPlugins(listPlugin, comboBoxPlugins);

            // The config path is the executable's folder plus config.xml, and buttonOK_Click
            // rebuilds the same path when saving.
            string exeFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string configFile = Path.Combine(exeFolder, "config.xml");
            var config = Config.LoadFromFile(configFile);
            LoadConfig(config);
        }

        /// <summary>
        /// 加载配置
        /// </summary>
        /// <param name="config"></param>
        private void LoadConfig(Config config)
        {
            checkBoxAutoStart.IsChecked = config.AutoStart;
            checkBoxAutoDownload.IsChecked = config.AutoDownload;
            checkBoxAutoSetWallPaper.IsChecked = config.AutoSetWallPaper;
            checkBoxAutoQuit.IsChecked = config.AutoQuit;
            checkBoxAutoMinimize.IsChecked = config.AutoMinimize;
            textBoxStore.Text = config.StoreFolder;

            // Stretch shares its branch with default, so any unlisted mode value selects Stretch.
            // KeepAspect and CropToFit also fall back to Stretch before 6.1, where their buttons
            // are disabled.
            switch (config.Mode)
            {
                case Config.WallPaperMode.Stretch:
                default:
                    radioButtonStretch.IsChecked = true;
                    break;
                case Config.WallPaperMode.Center:
                    radioButtonCenter.IsChecked = true;
                    break;
                case Config.WallPaperMode.Tile:
                    radioButtonTile.IsChecked = true;
                    break;
                case Config.WallPaperMode.KeepAspect:
                    if(m_bWin7)
                    {
                        radioButtonKeepAspect.IsChecked = true;
                    }
                    else
                    {
                        radioButtonStretch.IsChecked = true;
                    }
                    break;
                case Config.WallPaperMode.CropToFit:
                    if(m_bWin7)
                    {
                        radioButtonCropToFit.IsChecked = true;
                    }
                    else
                    {
                        radioButtonStretch.IsChecked = true;
                    }
                    break;
            }
            // If no entry matches the stored name, the combo selection is left as it is.
            ChangeComboBoxSelectedItem(comboBoxPlugins, config.PluginFileName);
        }

        private Config SaveConfig()
        {
            var config = new Config();
            // Reading .Value requires each check box to hold true or false; a null state would
            // throw InvalidOperationException.
            config.AutoStart = checkBoxAutoStart.IsChecked.Value;
            config.AutoDownload = checkBoxAutoDownload.IsChecked.Value;
            config.AutoSetWallPaper = checkBoxAutoSetWallPaper.IsChecked.Value;
            config.AutoQuit = checkBoxAutoQuit.IsChecked.Value;
            config.AutoMinimize = checkBoxAutoMinimize.IsChecked.Value;
            config.StoreFolder = textBoxStore.Text;

            // The first checked radio button wins. If none is checked, Mode keeps the value from
            // the Config constructor.
            if (radioButtonStretch.IsChecked == true)
            {
                config.Mode = Config.WallPaperMode.Stretch;
            }
            else if (radioButtonCenter.IsChecked == true)
            {
                config.Mode = Config.WallPaperMode.Center;
            }
            else if (radioButtonTile.IsChecked == true)
            {
                config.Mode = Config.WallPaperMode.Tile;
            }
            else if (radioButtonKeepAspect.IsChecked == true)
            {
                config.Mode = Config.WallPaperMode.KeepAspect;
            }
            else if (radioButtonCropToFit.IsChecked == true)
            {
                config.Mode = Config.WallPaperMode.CropToFit;
            }

            // The stored value is the type's string form, the same form ChangeComboBoxSelectedItem
            // compares against on load. With no selection, PluginFileName keeps its constructor
            // value.
            var selItem = (PluginItem)comboBoxPlugins.SelectedItem;
            if (selItem != null)
            {
                config.PluginFileName = selItem.TypeName.ToString();
            }

            return config;
        }

        /// <summary>
        /// 根据类型名称改变下拉列表的当前项
        /// </summary>
        /// <param name="comboBoxPlugins"></param>
        /// <param name="typeName"></param>
        private void ChangeComboBoxSelectedItem(ComboBox comboBoxPlugins, string typeName)
        {
            // Linear scan of the combo entries: the first entry whose type string equals typeName
            // is selected, and the loop stops there.
            int nCount = comboBoxPlugins.Items.Count;
            for(int i=0; i < nCount; ++i)
            {
                PluginItem item = (PluginItem)comboBoxPlugins.Items[i];
                if(item.TypeName.ToString() == typeName)
                {
                    comboBoxPlugins.SelectedIndex = i;
                    break;
                }
            }
        }

        private void RefreshComboBoxPlugins(IList<Type> listPlugin, ComboBox comboBoxPlugins)
        {
            foreach(Type type in listPlugin)
            {
                IPluginBase pluginBase = pluginManager.GetPluginBase(type);
                // The display text is the name followed by the version in parentheses, for example
                // name "Foo" and version "1.0" give "Foo(1.0)".
                comboBoxPlugins.Items.Add(new PluginItem(pluginBase.GetName() + "(" + pluginBase.GetVersion() + ")",
                    type));
            }
        }
        #endregion

        #region Private Class

        /// <summary>
        /// Pairs an entry's display text with its plugin Type. ToString returns DisplayName, so
        /// that text is what the combo box shows.
        /// </summary>
        private class PluginItem
        {
            public string DisplayName;
            public Type TypeName;

            public PluginItem(string displayName, Type typeName)
            {
                this.DisplayName = displayName;
                this.TypeName = typeName;
            }

            public override string ToString()
            {
                return DisplayName;
            }
        }

        #endregion

        #region Button Events

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            var versionInfo = Process.GetCurrentProcess().MainModule.FileVersionInfo;
            string exeFile = Process.GetCurrentProcess().MainModule.FileName;

            // The config is built from the controls before anything is written, so both the boot
            // setting and the file use the same values.
            var conf = SaveConfig();

            //注册表添加或移除开启启动
            if(conf.AutoStart)
            {
                // Both branches pass the product name and executable path, and only the flag
                // differs.
                RunOnBoot.Set(true, versionInfo.ProductName, exeFile);
            }
            else
            {
                RunOnBoot.Set(false, versionInfo.ProductName, exeFile);
            }

            string exeFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
           
            string configFile = Path.Combine(exeFolder, "config.xml");
            Config.SaveToFile(conf, configFile);

            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void buttonStore_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.SelectedPath = textBoxStore.Text;
            var ret = folderBrowserDialog.ShowDialog();
            if(ret == System.Windows.Forms.DialogResult.OK)
            {
                textBoxStore.Text = folderBrowserDialog.SelectedPath;
            }
        }
        #endregion

        #region 下拉列表

        private void comboBoxPlugins_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also fires when LoadConfig sets SelectedIndex, so the author, source and description
            // fields fill in as soon as the saved plugin is selected.
            var type = ((PluginItem)comboBoxPlugins.SelectedItem).TypeName;
            var pluginBase = pluginManager.GetPluginBase(type);

            linkLabelAuthor.Inlines.Clear();
            linkLabelAuthor.Inlines.Add(pluginBase.GetAuthorName());
            // The Uri constructor needs an absolute URI string, and the RequestNavigate handlers
            // below read AbsoluteUri from it.
            linkLabelAuthor.NavigateUri = new Uri(pluginBase.GetAuthorHomePage());

            linkLabelSource.Inlines.Clear();
            linkLabelSource.Inlines.Add(pluginBase.GetImageSource());
            linkLabelSource.NavigateUri = new Uri(pluginBase.GetImageSourceURL());

            textBoxDescription.Content = pluginBase.GetDescription();
        }

        private void linkLabelSource_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Same handling as the author link: the URI is started as a process and the event is
            // marked handled.
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void linkLabelAuthor_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        #endregion
    }
}
