/*
 * Holds the program's shared services as static properties. Those with public setters stay null
 * until the platform assigns them. Licensing, settings, input state and the web client are created
 * when the class is first used, and only the Core's own assembly can replace the license manager
 * or the settings.
 */
using System;
using VectorEditor.Core.Input;
using VectorEditor.Core.Models;
using VectorEditor.Core.Service.EvbevelWebApi;

namespace VectorEditor.Core.Service
{
    /// <summary>
    /// The services the Core uses. The platform registers its own at start; the rest the Core
    /// makes itself.
    /// </summary>
    public static class GlobalServices
    {
        public static ApplicationInfo ApplicationInfo { get; set; }
        public static IFontManager FontManager { get; set; }
        public static ILatexExeRunner LatexExeRunner { get; set; }
        public static IDialogOpener DialogOpener { get; set; }
        public static IFileOperator FileOperator { get; set; }
        public static ISystemClipboard SystemClipboard { get; set; }
        /// <summary>
        /// Makes new Lua interfaces, while LuaInterface holds the one in use.
        /// </summary>
        public static Func<AbstractLuaInterface> LuaInterfaceFactory { get; set; }
        public static AbstractLuaInterface LuaInterface { get; set; }
        public static ILuaInterfaceUI LuaInterfaceUI { get; set; }
        public static Crypto Crypto { get; set; }

        /// <summary>
        /// Internal setters let only the Core's assembly replace these; other assemblies only read
        /// them.
        /// </summary>
        public static LicenseManager LicenseManager { get; internal set; } = new LicenseManager();
        public static Services.UserSettings.UserSettings Settings { get; internal set; } = new Services.UserSettings.UserSettings();
        /// <summary>
        /// These are get-only, so each instance lives for the whole run.
        /// </summary>
        public static KeyboardState KeyboardState { get; } = new KeyboardState();
        public static MouseState MouseState { get; } = new MouseState();
        public static WebApiClient WebApi { get; } = new WebApiClient();
    }
}
