/*
 * Sets up and drives the macOS application. The constructor first hooks crash handlers for both
 * managed and Objective-C exceptions. It then fills GlobalServices with the Mac implementations,
 * loads settings and may run the app headless from command-line arguments and quit before any
 * window appears. Menu actions arrive through exported selectors and are forwarded to the view
 * model or controller of the active main window. The shared ApplicationViewModel's plugin
 * collection is mirrored into the Plugins submenu through a plugin-to-item map that stays in step
 * with adds, removes and resets. Settings, and the prefab library if it was opened, are saved on
 * termination.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using VectorEditor.Core.Models;
using VectorEditor.Core.Service;
using VectorEditor.Core.Service.SelectionManager;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.ViewModels.Loaders;
using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.ViewControllers;
using static VectorEditor.Core.ViewModels.ApplicationViewModel;
using System.Collections.Specialized;
using System.Collections.Generic;

namespace VectorEditor.Mac
{
    /// <summary>
    /// Registered under the Objective-C name AppDelegate, so the Objective-C runtime and interface
    /// files can refer to the class by that name.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Tag values of menu items. ValidateMenuItem switches on a sender's Tag, and
        /// AddPluginMenuItem looks up the Plugins menu with ItemWithTag, so each value has to equal
        /// the Tag set on its menu item.
        /// </summary>
        public const int MenuTag_DisableAllSnapping = 1;
        public const int MenuTag_DisablePointSnapping = 2;
        public const int MenuTag_DisableAlignmentSnapping = 3;
        public const int MenuTag_DisablePathNodeAlignmentSnapping = 4;
        public const int MenuTag_ActivateEvbevel = 5;
        public const int MenuTag_DuplicateInPlace = 6;
        public const int MenuTag_Delete = 7;
        public const int MenuTag_DeselectAll = 8;
        public const int MenuTag_ZoomToSelection = 9;
        public const int MenuTag_GroupSelection = 10;
        public const int MenuTag_UngroupSelection = 11;
        public const int MenuTag_MoveSelectionUp = 12;
        public const int MenuTag_MoveSelectionDown = 13;
        public const int MenuTag_ConvertToPath = 14;
        public const int MenuTag_StrokeToPath = 15;
        public const int MenuTag_BreakApartPaths = 16;
        public const int MenuTag_MergeObjects = 17;
        public const int MenuTag_JoinPathEndpoints = 18;
        public const int MenuTag_SwitchDrawingMode = 19;

        /// <summary>
        /// Tags for items that act on the drawing view.
        /// </summary>
        public const int MenuTag_DrawingView_Copy = 20;
        public const int MenuTag_DrawingView_Paste = 21;
        public const int MenuTag_DrawingView_SelectAll = 22;
        public const int MenuTag_DrawingView_DeselectAll = 23;
        public const int MenuTag_DrawingView_Group = 24;
        public const int MenuTag_DrawingView_Ungroup = 25;

        public const int MenuTag_OverwriteLastExport = 26;

        /// <summary>
        /// Tag of the top-level menu item whose submenu gets one item per plugin, appended in the
        /// order plugins arrive.
        /// </summary>
        public const int MenuTag_Plugins = 27;


        /// <summary>
        /// Identifiers passed to InstantiateControllerWithIdentifier on the Main storyboard; each
        /// must match a controller identifier defined there, or instantiation fails.
        /// </summary>
        private const string PrefabLibraryWindowControllerIdentifier = "PrefabLibraryWindowController";
        private const string SendCrashWindowControllerIdentifier = "SendCrashWindowController";
        private const string PreferencesWindowControllerIdentifier = "PreferencesWindowController";
        private const string PluginManagerWindowControllerIdentifier = "PluginManagerWindowController";

        /// <summary>
        /// Static and created once, so the exported menu handlers, the crash path and outside code
        /// reached through ApplicationViewModel all use the same application view model.
        /// </summary>
        private static ApplicationViewModel viewModel = new ApplicationViewModel();
        /// <summary>
        /// Clipboard of the drawing that was active at the last Copy. Paste hands it to whichever
        /// window is active then, so copying in one document and pasting in another reads the
        /// source drawing's clipboard. It stays null until the first copy.
        /// </summary>
        private SelectionManagerClipboard pasteFromClipboard;

        private NSWindowController prefabLibraryWindowController;
        private NSWindowController pluginManagerWindowController;

        /// <summary>
        /// Taken when the delegate is constructed and handed to the crash window together with the
        /// exception.
        /// </summary>
        private DateTime appStartTime;

        public static ApplicationViewModel ApplicationViewModel => viewModel;

        /// <summary>
        /// Makes LoadInitialPluginsMenu run its body once, so Plugins_CollectionChanged is not
        /// subscribed twice.
        /// </summary>
        private bool initialPluginMenuInitialized;
        /// <summary>
        /// Each plugin maps to its own menu item. AddPluginMenuItem checks this map to skip
        /// duplicates, and RemovePluginMenuItem uses it to find the item to take out of the menu.
        /// </summary>
        private Dictionary<PluginViewModel, NSMenuItem> pluginMenuItems;

        private static int numFixedPluginMenuItems = -1;

        public AppDelegate()
        {
            appStartTime = DateTime.Now;
            initialPluginMenuInitialized = false;
            pluginMenuItems = new Dictionary<PluginViewModel, NSMenuItem>();

            // The handlers are attached before any service is created, so exceptions during the
            // rest of startup can already reach the crash window.
            AppDomain.CurrentDomain.UnhandledException += HandleAnyUncaughtException;
            Runtime.MarshalObjectiveCException += Runtime_MarshalObjectiveCException;

            InitializeApplication();

            try
            {
                // The first process argument is the executable path, which TryRunningWithArgs
                // drops. A help request or headless run ends the app here. A parse exception
                // prints only its message to stderr and also terminates.
                TryRunningWithArgs(NSProcessInfo.ProcessInfo.Arguments);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                NSApplication.SharedApplication.Terminate(this);
            }
        }

        /// <summary>
        /// Only Exception instances open the crash window; any other thrown object is ignored.
        /// </summary>
        private void HandleAnyUncaughtException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                ShowSendCrashWindow(ex);
            }
        }

        /// <summary>
        /// Objective-C exceptions marshalled into managed code get the same crash window as managed
        /// ones.
        /// </summary>
        private void Runtime_MarshalObjectiveCException(object sender, MarshalObjectiveCExceptionEventArgs args)
        {
            if (args.Exception is NSException ex)
            {
                ShowSendCrashWindow(ex);
            }
        }

        /// <summary>
        /// Returns true only when the arguments were fully handled and termination was requested;
        /// false means normal GUI startup. For arguments [exe, a, b], justArgs becomes [a, b].
        /// </summary>
        private bool TryRunningWithArgs(string[] args)
        {
            var justArgs = new string[args.Length - 1];

            for (int i = 1; i < args.Length; i++)
            {
                justArgs[i - 1] = args[i];
            }

            var parsedArgs = viewModel.ParseArgs(justArgs, out string helpMessage);

            // Any parse result other than EvbevelArgs falls through to the GUI.
            if (parsedArgs is EvbevelArgs app)
            {
                // A non-empty helpMessage wins over ShouldShowHelp and ShouldUseArgs: it is
                // printed to stderr, while explicit help goes to stdout.
                if (!string.IsNullOrEmpty(helpMessage))
                {
                    Console.Error.WriteLine(helpMessage);
                    NSApplication.SharedApplication.Terminate(this);
                    return true;
                }
                else if (app.ShouldShowHelp)
                {
                    viewModel.ShowArgsHelp(Console.Out);
                    NSApplication.SharedApplication.Terminate(this);
                    return true;
                }

                // With ShouldUseArgs false, parsing succeeded but the GUI still starts.
                if (app.ShouldUseArgs)
                {
                    viewModel.RunWithArgs(app);
                    NSApplication.SharedApplication.Terminate(this);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Settings are saved first. The prefab library is serialized only if its window was
        /// opened, because its controller is created lazily by ShowPrefabLibrary.
        /// </summary>
        public override void WillTerminate(NSNotification notification)
        {
            SaveSettings();

            if (prefabLibraryWindowController != null)
            {
                ((PrefabLibraryViewController)prefabLibraryWindowController.ContentViewController).ViewModel?.Serialize();
            }
        }

        /// <summary>
        /// Runs each time the app becomes active. Nothing happens unless the key window hosts the
        /// activation view controller.
        /// </summary>
        public override void DidBecomeActive(NSNotification notification)
        {
            var keyWindow = NSApplication.SharedApplication.KeyWindow;

            if (keyWindow != null && keyWindow.ContentViewController is ActivationViewController)
            {
                ((ActivationViewController)keyWindow.ContentViewController)?.TryPasteKey();
            }
        }

        /// <summary>
        /// ApplicationInfo is assigned first because the directory steps at the end read it back
        /// from GlobalServices, and EnsureInstalledDataDirectories also needs FileOperator, which
        /// is set a few lines later.
        /// </summary>
        private void InitializeApplication()
        {
            GlobalServices.ApplicationInfo = GetApplicationInfo();
            GlobalServices.FontManager = new FontManager();
            GlobalServices.LatexExeRunner = new LatexExeRunner();
            GlobalServices.DialogOpener = new DialogOpener();
            GlobalServices.FileOperator = new FileOperator();
            GlobalServices.SystemClipboard = new SystemClipboard();
            // The factory lets other code build fresh Lua interfaces; one instance is created
            // right away for GlobalServices.LuaInterface.
            GlobalServices.LuaInterfaceFactory = () => new PlatformServices.LuaInterface();
            GlobalServices.LuaInterface = GlobalServices.LuaInterfaceFactory.Invoke();
            // Plugin UI requests are routed back into this delegate: redraw requests go to the
            // active drawing and dialogs to ShowPluginDialog.
            GlobalServices.LuaInterfaceUI = new PlatformServices.LuaInterfaceUI
            {
                RenderActiveDrawingCallback = ForceActiveDrawingReRender,
                OpenDialogCallback = ShowPluginDialog
            };

            GlobalServices.Crypto = new PlatformServices.Crypto();

            LoadSettings();

            InitializeResources();

            viewModel.InitializeLicenseService();

            // This will make tooltips show up faster
            NSUserDefaults.StandardUserDefaults.SetInt(500, "NSInitialToolTipDelay");

            // A portable installation keeps its data inside the bundle, so nothing is seeded.
            // Otherwise the bundled prefabs and plugins are copied into the user data folder, and
            // the plugin folder is created if seeding left none.
            if (!GlobalServices.ApplicationInfo.IsPortableInstallation)
            {
                EnsureInstalledDataDirectories();
                if (!System.IO.Directory.Exists(GlobalServices.ApplicationInfo.PluginDir))
                {
                    System.IO.Directory.CreateDirectory(GlobalServices.ApplicationInfo.PluginDir);
                }
            }
        }

        /// <summary>
        /// Adds items for the plugins already loaded and then subscribes to later changes. After
        /// the first call, repeat calls do nothing.
        /// </summary>
        public void LoadInitialPluginsMenu()
        {
            if (!initialPluginMenuInitialized)
            {
                foreach (var plugin in viewModel.Plugins)
                {
                    AddPluginMenuItem(plugin);
                }

                viewModel.Plugins.CollectionChanged += Plugins_CollectionChanged;

                initialPluginMenuInitialized = true;
            }
        }

        private void Plugins_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // On Reset the event supplies no old items, so every tracked item is removed. The map
            // is copied first because RemovePluginMenuItem deletes entries from it during the
            // loop.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                var curCopy = new Dictionary<PluginViewModel, NSMenuItem>(pluginMenuItems);
                foreach (var (key, value) in curCopy)
                {
                    RemovePluginMenuItem(key);
                }
            }
            else
            {
                // When an event supplies both lists, removals run before additions. A moved plugin
                // is therefore taken out and appended again at the end of the submenu.
                if (e.OldItems != null)
                {
                    foreach (PluginViewModel removeItem in e.OldItems)
                    {
                        RemovePluginMenuItem(removeItem);
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (PluginViewModel addItem in e.NewItems)
                    {
                        AddPluginMenuItem(addItem);
                    }
                }
            }
        }

        /// <summary>
        /// A plugin already in the map is ignored. New items are appended to the end of the Plugins
        /// submenu.
        /// </summary>
        private void AddPluginMenuItem(PluginViewModel plugin)
        {
            if (!pluginMenuItems.ContainsKey(plugin))
            {
                var topLevelPluginItem = NSApplication.SharedApplication.MainMenu.ItemWithTag(MenuTag_Plugins);
                var pluginSubmenu = topLevelPluginItem.Submenu;

                // The closure captures this plugin and runs it in whichever main window is active
                // when the item is chosen; with no main window, nothing happens.
                NSMenuItem newPluginMenuItem = new NSMenuItem(plugin.Name, (_, _) =>
                {
                    GetActiveMainWindowViewController()?.ExecutePlugin(plugin);
                });

                pluginSubmenu.AddItem(newPluginMenuItem);

                pluginMenuItems.Add(plugin, newPluginMenuItem);
            }
        }

        private void RemovePluginMenuItem(PluginViewModel plugin)
        {
            // The item is removed from whatever menu holds it, and then the map entry is dropped;
            // plugins without an item are ignored.
            if (pluginMenuItems.TryGetValue(plugin, out NSMenuItem item))
            {
                item.Menu.RemoveItem(item);
                pluginMenuItems.Remove(plugin);
            }
        }

        private void ForceActiveDrawingReRender()
        {
            // Reached through the Lua UI redraw callback. Any null link in this chain means
            // nothing is redrawn.
            GetActiveMainWindowViewController()?.ViewModel?.ActiveDrawing?.InvalidateViewCallback?.Invoke();
        }

        /// <summary>
        /// A plugin's dialog is an alert with its title and message; the button pressed (1000 for
        /// the first) is handed to the plugin's onClose.
        /// </summary>
        private void ShowPluginDialog(PluginDialogViewModel dialog, Action<object> onClose)
        {
            NSAlert alert = new NSAlert();
            alert.MessageText = dialog.Title;
            alert.InformativeText = dialog.Message;
            alert.AddButton(TranslationServer.Translate("OK"));

            // RunModal blocks until the alert closes; the response code is passed to the plugin as
            // a boxed long.
            onClose((long)alert.RunModal());
        }

        /// <summary>
        /// Builds the application paths and version from the main bundle. Each of the first three
        /// dot-separated parts of CFBundleShortVersionString is parsed as an int, so a version
        /// string with fewer than three parts, or with a non-numeric part, throws.
        /// </summary>
        private ApplicationInfo GetApplicationInfo()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

            ApplicationInfo appInfo = new ApplicationInfo();

            var version = ((string)(NSString)NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString")).Split('.');
            appInfo.MajorVersion = int.Parse(version[0]);
            appInfo.MinorVersion = int.Parse(version[1]);
            appInfo.SubminorVersion = int.Parse(version[2]);

            // The writability of the bundle's resource folder decides portability, and portability
            // decides where DataDir, and with it PluginDir, live.
            appInfo.IsPortableInstallation = IsResourceDirectoryWritable();
            appInfo.InstallationDir = System.IO.Path.GetDirectoryName(assembly.Location);
            appInfo.StaticResourceDir = NSBundle.MainBundle.ResourcePath;

            appInfo.LatexInstallationDir = System.IO.Path.Combine(appInfo.StaticResourceDir, "tex.install");

            // Portable data stays in the bundle's data folder. Otherwise it goes under the user's
            // Application Support folder for this bundle identifier, which GetUserAppSupportPath
            // creates when missing.
            appInfo.DataDir = appInfo.IsPortableInstallation
                ? System.IO.Path.Combine(appInfo.StaticResourceDir, "data")
                : System.IO.Path.Combine(GetUserAppSupportPath(), "data");
            appInfo.PluginDir = System.IO.Path.Combine(appInfo.DataDir, "plugins");
            appInfo.Bits = Environment.Is64BitProcess ? 64 : 32;
            appInfo.OS = ApplicationInfo.OperatingSystem.OSX;

            // A failure to create the plugin-input folder is swallowed so that startup continues.
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Path.Combine(appInfo.DataDir, "plugin-input")))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appInfo.DataDir, "plugin-input"));
                }
            }
            catch
            {

            }


            return appInfo;
        }

        /// <summary>
        /// Takes the first user-domain Application Support directory and appends the bundle
        /// identifier, creating that folder if needed. Throws when the system reports no such
        /// directory.
        /// </summary>
        private string GetUserAppSupportPath()
        {
            string[] directories = NSSearchPath.GetDirectories(NSSearchPathDirectory.ApplicationSupportDirectory,
                NSSearchPathDomain.User, true);

            if (directories.Length == 0)
            {
                throw new Exception("Can't find the application support directory.");
            }

            string path = System.IO.Path.Combine(directories[0], NSBundle.MainBundle.BundleIdentifier);

            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Each bundled folder is copied only when its destination is missing, so folders the user
        /// already has are left alone.
        /// </summary>
        private static void EnsureInstalledDataDirectories()
        {
            var folderNames = new string[] { "prefabs", "plugins" };
            ApplicationInfo appInfo = GlobalServices.ApplicationInfo;

            foreach (string folderName in folderNames)
            {
                string sourceFolderName = System.IO.Path.Combine(appInfo.StaticResourceDir, "data", folderName);
                string destFolderName = System.IO.Path.Combine(appInfo.DataDir, folderName);

                if (!System.IO.Directory.Exists(destFolderName))
                {
                    GlobalServices.FileOperator.RecursiveCopy(sourceFolderName, destFolderName);
                }
            }
        }

        private bool IsSandboxed()
        {
            // https://developer.apple.com/library/archive/qa/qa1888/_index.html
            return NSProcessInfo.ProcessInfo.Environment.ContainsKey(new NSString("APP_SANDBOX_CONTAINER_ID"));
        }

        /// <summary>
        /// Tests writability by creating and deleting an empty marker file in the resources folder.
        /// Any exception from either step counts as not writable.
        /// </summary>
        private bool IsResourceDirectoryWritable()
        {
            var filePath = System.IO.Path.Combine(NSBundle.MainBundle.ResourcePath, ".evbevel-perms");
            try
            {
                using (var stream = System.IO.File.Create(filePath)) { }
                System.IO.File.Delete(filePath);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void InitializeResources()
        {
            InitializeCursorResources();
        }

        /// <summary>
        /// Diagonal resize cursors are taken from the system HIServices cursor folders. In each
        /// folder, cursor.pdf gives the image and info.plist gives the hot spot. Each cursor is
        /// stored in AppResources under its Mac-side name, such as CursorResizeNESW.
        /// </summary>
        private void InitializeCursorResources()
        {
            Dictionary<string, string> cursorMacRef = new Dictionary<string, string>();

            cursorMacRef.Add("resizenortheastsouthwest", "CursorResizeNESW");
            cursorMacRef.Add("resizenorthwestsoutheast", "CursorResizeNWSE");

            foreach (var nsKey in cursorMacRef)
            {
                var cursorDir = "/System/Library/Frameworks/ApplicationServices.framework/Versions/A/Frameworks/HIServices.framework/Versions/A/Resources/cursors/" + nsKey.Key;
                var file = cursorDir + "/cursor.pdf";
                var metaFile = cursorDir + "/info.plist";

                var img = new NSImage(file);
                var meta = new NSDictionary(metaFile);

                // The hot spot is read as the hotx and hoty numbers from the cursor's info.plist.
                var xHot = (NSNumber)meta["hotx"];
                var yHot = (NSNumber)meta["hoty"];

                var cursor = new NSCursor(img, new CGPoint(xHot.NFloatValue, yHot.NFloatValue));
                AppResources.Add(nsKey.Value, cursor);
            }


            // The rotate cursor ships with the app, and its hot spot is the image centre: for a 32
            // by 32 image that is (16, 16).
            var rotateImg = new NSImage("Cursors/rotate.pdf");
            AppResources.Add("CursorRotate", new NSCursor(rotateImg, new CGPoint(rotateImg.Size.Width / 2, rotateImg.Size.Height / 2)));
        }

        /// <summary>
        /// AppKit calls this before showing menu items that target this object. Returning true
        /// leaves every item enabled; the only change is that the activate item is hidden once the
        /// license manager reports the app as registered.
        /// </summary>
        [Export("validateMenuItem:")]
        private bool ValidateMenuItem(NSObject sender)
        {
            NSMenuItem menuItemSender = (NSMenuItem)sender;

            switch (menuItemSender.Tag)
            {
                case MenuTag_ActivateEvbevel:
                    menuItemSender.Hidden = GlobalServices.LicenseManager.IsRegistered;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Export and import act on the active main window's view model and do nothing when there
        /// is none.
        /// </summary>
        [Export("ExportDocument:")]
        private void ExportDocument(NSObject sender)
        {
            GetActiveMainWindowViewModel()?.ExportDrawing();
        }

        [Export("ImportDocument:")]
        private void ImportDocument(NSObject sender)
        {
            GetActiveMainWindowViewModel()?.ImportToDrawing();
        }

        /// <summary>
        /// Runs for menus that have this object as their delegate: the menu that is opening is
        /// filled with the active window's move-to-layer entries.
        /// </summary>
        [Export("menuWillOpen:")]
        private void MenuWillOpen(NSObject sender)
        {
            GetActiveMainWindowViewController()?.PopulateMoveToLayerMenu((NSMenu)sender);
        }

        /// <summary>
        /// The source drawing's clipboard is remembered before copying, so a later paste can read
        /// from it even after another window becomes active.
        /// </summary>
        [Export("copy:")]
        private void Copy(NSObject sender)
        {
            MainWindowViewModel vm = GetActiveMainWindowViewModel();
            if (vm != null)
            {
                pasteFromClipboard = vm.ActiveDrawing.SelectionManager.Clipboard;
                vm.CopyObjects();
            }
        }

        [Export("paste:")]
        private void Paste(NSObject sender)
        {
            MainWindowViewModel vm = GetActiveMainWindowViewModel();
            if (vm != null)
            {
                vm.PasteObjects(pasteFromClipboard);
            }

        }

        [Export("ActivateEvbevel:")]
        private void ActivateEvbevel(NSObject sender)
        {
            GetActiveMainWindowViewController()?.ShowActivateWindow();
        }

        /// <summary>
        /// The prefab library window is built once and then reused. Its callbacks open a prefab
        /// file as an editable document, or build a prefab from the active window's selection.
        /// </summary>
        [Export("ShowPrefabLibrary:")]
        private void ShowPrefabLibrary(NSObject sender)
        {
            if (prefabLibraryWindowController == null)
            {
                NSStoryboard storyboard = NSStoryboard.FromName("Main", null);
                prefabLibraryWindowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(PrefabLibraryWindowControllerIdentifier);
                // A floating window level keeps the panel above the document windows.
                prefabLibraryWindowController.Window.Level = NSWindowLevel.Floating;
                PrefabLibraryViewModel prefabLib = new PrefabLibraryViewModel();
                prefabLib.EditPrefabCallback = (prefab) =>
                {
                    // The display flag is true, so the document is shown once it opens.
                    NSDocumentController.SharedDocumentController.OpenDocument(NSUrl.FromFilename(prefab.Path), true, out NSError error);
                };
                prefabLib.MakePrefabFromSelectionCallback = (prefabLib) =>
                {
                    GetActiveMainWindowViewModel()?.ActiveDrawing.SelectionManager.MakePrefabFromSelection(prefabLib);
                };

                ((PrefabLibraryViewController)prefabLibraryWindowController.ContentViewController).ViewModel = prefabLib;
            }

            prefabLibraryWindowController.ShowWindow(this);
        }

        /// <summary>
        /// A new preferences controller is instantiated on every call rather than reused.
        /// </summary>
        [Export("ShowPreferencesWindow:")]
        private void ShowPreferencesWindow(NSObject sender)
        {
            NSStoryboard storyboard = NSStoryboard.FromName("Main", null);
            NSWindowController preferencesWindowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(PreferencesWindowControllerIdentifier);
            preferencesWindowController.Window.Level = NSWindowLevel.Floating;
            preferencesWindowController.ShowWindow(this);
        }

        [Export("ReloadPlugins:")]
        private void ReloadPlugins(NSObject sender)
        {
            // The task is discarded. Newly loaded plugins reach the menu through
            // Plugins_CollectionChanged, once LoadInitialPluginsMenu has subscribed it.
            _ = viewModel.InitializePluginsAsync();
        }

        [Export("ShowPluginManagerWindow:")]
        private void ShowPluginManagerWindow(NSObject sender)
        {
            // Unlike the prefab library, the controller is dropped when its window closes, so the
            // next call builds a fresh one; while the window is open, a call only brings it to the
            // front.
            if (pluginManagerWindowController == null)
            {
                NSStoryboard storyboard = NSStoryboard.FromName("Main", null);
                pluginManagerWindowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(PluginManagerWindowControllerIdentifier);
                pluginManagerWindowController.Window.Level = NSWindowLevel.Floating;
                pluginManagerWindowController.ShowWindow(this);
                pluginManagerWindowController.Window.WillClose += (s, e) => { pluginManagerWindowController = null; };
            }
            else
            {
                pluginManagerWindowController.Window?.OrderFront(this);
            }
        }

        /// <summary>
        /// Records the active tool type, or "unknown" when there is no active drawing or tool
        /// manager. The crash window then runs modally, so this call blocks until that modal
        /// session ends.
        /// </summary>
        private void ShowSendCrashWindow(object exception)
        {
            var activeToolType = GetActiveMainWindowViewModel()?.ActiveDrawing?.ToolManager?.ActiveToolType.ToString() ?? "unknown";

            NSStoryboard storyboard = NSStoryboard.FromName("Main", null);
            NSWindowController sendCrashChildWindow = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(SendCrashWindowControllerIdentifier);
            ((SendCrashViewController)sendCrashChildWindow.ContentViewController).SetData(appStartTime, exception, activeToolType);
            sendCrashChildWindow.Window.Level = NSWindowLevel.Floating;
            NSApplication.SharedApplication.RunModalForWindow(sendCrashChildWindow.Window);
        }

        /// <summary>
        /// Looks only at the main window itself; GetActiveMainWindowViewController also searches
        /// parent windows.
        /// </summary>
        private static MainWindowViewModel GetActiveMainWindowViewModel()
        {
            return (NSApplication.SharedApplication.MainWindow?.ContentViewController as MainWindowViewController)?.ViewModel;
        }

        /// <summary>
        /// When the main window does not host a MainWindowViewController, for example a child
        /// window, its parent windows are walked upward until one does. Returns null if none is
        /// found.
        /// </summary>
        private static MainWindowViewController GetActiveMainWindowViewController()
        {
            var mainWindow = NSApplication.SharedApplication.MainWindow;
            if (mainWindow == null)
            {
                return null;
            }

            if (mainWindow.ContentViewController is MainWindowViewController)
            {
                return mainWindow.ContentViewController as MainWindowViewController;
            }

            for (var window = mainWindow; window != null && window.ParentWindow != null; window = window.ParentWindow)
            {
                if (window.ParentWindow.ContentViewController is MainWindowViewController)
                {
                    return window.ParentWindow.ContentViewController as MainWindowViewController;
                }
            }

            return null;
        }
    }
}
