/*
 * Runs a Lua plugin's entry file. Each Execute stores the plugin and the application view model,
 * replaces the Lua state, and installs the shared callbacks and interface. It then adds the
 * Mac-only dialog function and runs the plugin's entry file.
 */
using NLua;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.PlatformServices
{
    public partial class LuaInterface : AbstractLuaInterface
    {
        public override void Execute(PluginActionLuaViewModel plugin, ApplicationViewModel appVm)
        {
            this.plugin = plugin;
            this.appVm = appVm;

            // The state the constructor made is closed before the fresh one replaces it.
            if (luaState != null) luaState.Close();
            luaState = new Lua();
            SetGlobalCallback(luaState);
            LoadCommonInterface(luaState);
            RegisterCommonDelegates(luaState);
            RegisterMacDelegates(luaState);

            // Runs the script synchronously on the calling thread; errors raised by the script
            // come back to the caller.
            luaState.DoFile(plugin.EntryPointFile.Path);
        }

        private void RegisterMacDelegates(Lua luaState)
        {
            LoadMacInterface(luaState);


            // ShowDialog is looked up by reflection with instance and non-public binding flags and
            // exposed to scripts as _showDialog.
            luaState.RegisterFunction("_showDialog", this, GetType().GetMethod("ShowDialog", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
        }
    }
}
