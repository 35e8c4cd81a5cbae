using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VectorEditor.Core.Service;
using VectorEditor.Core.Support;

namespace VectorEditor.Core.ViewModels
{
    /// <summary>
    /// A plugin of the Plugins menu. Each run works on a clone with its own Lua state and window.
    /// </summary>
    public abstract class PluginViewModel
    {
        public string Name { get; protected set; } = "";
        public string Author { get; protected set; } = "";
        public string Description { get; protected set; } = "";
        public string Folder { get; protected set; }

        public Action CloseWindowCallback { get; set; }
        public Action ShowWindowCallback { get; set; }
        public Action HideWindowCallback { get; set; }

        /// <summary>Receives what the plugin prints.</summary>
        public Action<string> EchoCallback { get; set; }

        /// <summary>The platform's window the plugin builds its controls in, while it runs.</summary>
        public object Window { get; internal set; }

        public abstract PluginViewModel Clone();
        public abstract void Reload();
        public abstract bool ShouldSetupUI();
        public abstract void SetupUI();
        internal abstract void Start(DrawingViewModel drawing, object window);
        internal abstract void Stop();
    }

    /// <summary>
    /// A plugin written in Lua: a folder with main.lua, which sets a table `plugin` with name,
    /// author and description and the function setupUI that builds its window.
    /// </summary>
    public class PluginActionLuaViewModel : PluginViewModel
    {
        private AbstractLuaInterface lua;
        private DrawingViewModel drawing;

        private PluginActionLuaViewModel(string folder)
        {
            Folder = folder;
            EntryPointFile = new PluginEntryFile(System.IO.Path.Combine(folder, PluginEntryFile.FileName));
        }

        public PluginEntryFile EntryPointFile { get; }

        /// <summary>The plugin in the folder, its name and so on read from its table; null when the folder has no main.lua.</summary>
        public static PluginActionLuaViewModel Load(string folder, ApplicationViewModel appVm)
        {
            var plugin = new PluginActionLuaViewModel(folder) { AppVm = appVm };
            if (!File.Exists(plugin.EntryPointFile.Path))
            {
                return null;
            }
            var lua = GlobalServices.LuaInterfaceFactory();
            try
            {
                lua.Execute(plugin, appVm);
                plugin.ReadInfo(lua);
            }
            finally
            {
                lua.Close();
            }
            return plugin;
        }

        private ApplicationViewModel AppVm { get; set; }

        private void ReadInfo(AbstractLuaInterface lua)
        {
            Name = lua.ReadTableValue("plugin", "name", System.IO.Path.GetFileName(Folder));
            Author = lua.ReadTableValue("plugin", "author", "");
            Description = lua.ReadTableValue("plugin", "description", "");
        }

        public override PluginViewModel Clone()
        {
            return new PluginActionLuaViewModel(Folder) { Name = Name, Author = Author, Description = Description, AppVm = AppVm };
        }

        internal override void Start(DrawingViewModel drawing, object window)
        {
            this.drawing = drawing;
            Window = window;
            Reload();
            ShouldSetupUI();
            SetupUI();
        }

        /// <summary>Runs main.lua again in a fresh state, on the plugin's drawing.</summary>
        public override void Reload()
        {
            lua?.Close();
            lua = GlobalServices.LuaInterfaceFactory();
            lua.UseDrawing(drawing.Drawing);
            lua.Execute(this, AppVm);
            ReadInfo(lua);
        }

        /// <summary>True unless the plugin's shouldSetupUI function says otherwise.</summary>
        public override bool ShouldSetupUI()
        {
            return !(lua.CallTableFunction("plugin", "shouldSetupUI") is bool b) || b;
        }

        public override void SetupUI()
        {
            lua.CallTableFunction("plugin", "setupUI");
            GlobalServices.LuaInterfaceUI.WindowShow(Window);
        }

        internal override void Stop()
        {
            lua?.Close();
            lua = null;
            Window = null;
            drawing?.Invalidate();
        }
    }

    /// <summary>A dialog a plugin asks for.</summary>
    public class PluginDialogViewModel
    {
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
    }

    /// <summary>
    /// The plugin manager window: the installed plugins, adding one from a folder the person
    /// picks (copied into the plugin folder) and removing one.
    /// </summary>
    public class PluginManagerViewModel
    {
        public ApplicationViewModel ApplicationViewModel { get; set; }

        public IEnumerable<PluginViewModel> PluginList => ApplicationViewModel?.Plugins ?? Enumerable.Empty<PluginViewModel>();

        public void AddNewPlugin()
        {
            var folder = GlobalServices.DialogOpener.ShowChooseDirectoryDialog("", "");
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }
            if (!File.Exists(System.IO.Path.Combine(folder, PluginEntryFile.FileName)))
            {
                GlobalServices.DialogOpener.ShowErrorDialog($"The folder has no {PluginEntryFile.FileName}, so it is no plugin.");
                return;
            }
            var dest = System.IO.Path.Combine(GlobalServices.ApplicationInfo.PluginDir, System.IO.Path.GetFileName(folder.TrimEnd(System.IO.Path.DirectorySeparatorChar)));
            if (Directory.Exists(dest))
            {
                GlobalServices.DialogOpener.ShowErrorDialog("A plugin with that folder name is installed already.");
                return;
            }
            GlobalServices.FileOperator.RecursiveCopy(folder, dest);
            ApplicationViewModel.LoadPlugins();
        }

        public void RemovePlugin(PluginViewModel plugin)
        {
            if (plugin?.Folder != null && Directory.Exists(plugin.Folder))
            {
                Directory.Delete(plugin.Folder, true);
            }
            ApplicationViewModel.LoadPlugins();
        }
    }
}
