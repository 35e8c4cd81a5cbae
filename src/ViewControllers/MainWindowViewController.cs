/*
 * Runs the main drawing window. It owns a MainWindowViewModel and forwards keyboard, mouse and
 * text input to it. Whenever the view model's ActiveDrawing changes, it rebinds the tool buttons,
 * selection fields, zoom controls, status text and trial-count label. SetDrawing is the hub: it
 * detaches the previous drawing through the cleanupOnDrawingChange delegate chain, registers new
 * bindings with one shared DataBindingManager, and hands the drawing to the two right-panel
 * controllers taken from the embed segue. Bindings that need the window controller wait until
 * View.Window exists, which windowDrawingBindingsInitialized tracks. The first main window shown
 * in the process also runs the EULA, quickstart, nag and update-check sequence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;
using Foundation;
using AppKit;
using CoreGraphics;
using VectorEditor.Core.Document;
using VectorEditor.Core.Drawing;
using VectorEditor.Core.Drawing.Tools;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.Views;
using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.DataBinding;
using static VectorEditor.Mac.DataBinding.ValueConverters;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("MainWindowViewController")]
    public partial class MainWindowViewController : NSViewController
    {
        /// <summary>
        /// Name of the storyboard from which each auxiliary window below is instantiated.
        /// </summary>
        public const string MainStoryboardName = "Main";

        /// <summary>
        /// Storyboard identifiers passed to InstantiateControllerWithIdentifier; each must match a
        /// Storyboard ID in the Main storyboard, and the casts after instantiation assume the
        /// matching controller types.
        /// </summary>
        private const string ExportDrawingWindowControllerIdentifier = "ExportDrawingWindowController";
        private const string AboutWindowControllerIdentifier = "AboutWindowController";
        private const string EulaWindowControllerIdentifier = "EulaWindowController";
        private const string ActivateWindowControllerIdentifier = "ActivateWindowController";
        private const string ActivationNagWindowControllerIdentifier = "ActivationNagWindowController";
        private const string QuickstartWindowControllerIdentifier = "QuickstartWindowController";
        private const string CheckForUpdatesWindowControllerIdentifier = "CheckForUpdatesWindowController";
        private const string PluginWindowControllerIdentifier = "PluginWindowController";

        #region Private members
        /// <summary>
        /// Static, so it is shared by all main windows: the first-launch sequence in ViewDidAppear
        /// runs only for the first window shown in the process.
        /// </summary>
        private static bool firstMainWindowHasBeenShown;

        /// <summary>
        /// Created in Initialize and never replaced; every input handler and menu action goes
        /// through it, and its ActiveDrawing is the drawing currently bound to the UI.
        /// </summary>
        private MainWindowViewModel viewModel;
        /// <summary>
        /// The drawing whose handlers and bindings are currently attached, kept so SetDrawing can
        /// detach them when ActiveDrawing changes. This field only refers to the drawing, so it is
        /// not disposed here.
        /// </summary>
        private DrawingViewModel oldDrawingViewModel;	// DO NOT DISPOSE

        /// <summary>
        /// Created in ViewDidLoad and disposed in WindowWillClose; every binding in this controller
        /// is registered with it.
        /// </summary>
        private DataBindingManager dataBindingManager;
        private NormalModeRightPanelViewController normalModeRightPanelViewController;
        private ProgramModePanelViewController programModePanelViewController;
        private EditEquationViewController equationEditPopoverViewController;

        /// <summary>
        /// Set by the embed segue; UpdateViewForDrawingMode switches its selected tab between the
        /// two panels.
        /// </summary>
        private NSTabViewController rightPanelTabViewController;
        private NSTabViewItem normalModeTabItem;
        private NSTabViewItem programModeTabItem;

        /// <summary>
        /// Design-time constants of the two split-view constraints, recorded in ViewDidLoad so that
        /// leaving program mode can restore the values that entering it set to zero.
        /// </summary>
        private Dictionary<NSLayoutConstraint, nfloat> constraintOriginalConstants;

        /// <summary>
        /// True once the trial-count bindings, which need View.Window's controller, exist for the
        /// current drawing; RemoveDrawingBindings clears it so the next drawing gets them again.
        /// </summary>
        private bool windowDrawingBindingsInitialized;
        /// <summary>
        /// Delegate chain run once in WindowWillClose; it disposes bindings that live as long as
        /// the window, such as the quick-color collection binding.
        /// </summary>
        private Action cleanupOnClose;
        /// <summary>
        /// Delegate chain of removal actions for the current drawing's bindings; both
        /// InitDrawingBindings methods append to it, and RemoveDrawingBindings runs it and resets
        /// it to null.
        /// </summary>
        private Action cleanupOnDrawingChange;

        /// <summary>
        /// Formats the trial object count for a one-way label binding, so ConvertBack is never
        /// needed and throws. For example, 3 becomes "3 objects remaining in trial version."
        /// </summary>
        private class IntToObjectsRemainingStringConverter : IValueConverter
        {
            public object Convert(object arg)
            {
                // The unboxing cast requires the bound value to be an int; any other type throws
                // InvalidCastException.
                var i = (int)arg;
                return $"{i} objects remaining in trial version.";
            }

            public object ConvertBack(object arg)
            {
                throw new NotSupportedException();
            }
        }

        private IntToObjectsRemainingStringConverter intToObjectsRemainingStringConverter;

        #endregion Private members

        public override NSObject RepresentedObject
        {
            get { return base.RepresentedObject; }
            set { base.RepresentedObject = value; }
        }

        public MainWindowViewModel ViewModel { get { return viewModel; } }

        public NormalModeRightPanelViewController NormalModeRightPanelViewController
        {
            get { return normalModeRightPanelViewController; }
            // Assigning also hands the panel the current ActiveDrawing, so the panel is populated
            // as soon as the embed segue sets it.
            set
            {
                normalModeRightPanelViewController = value;
                normalModeRightPanelViewController.Drawing = viewModel.ActiveDrawing;
            }
        }

        public ProgramModePanelViewController ProgramModePanelViewController
        {
            get { return programModePanelViewController; }
            // As with the normal-mode panel, assignment pushes the active drawing into the panel;
            // viewModel already exists because Initialize runs in the constructor.
            set
            {
                programModePanelViewController = value;
                programModePanelViewController.Drawing = viewModel.ActiveDrawing;
            }
        }

        #region Constructors

        // Called when created from unmanaged code
        public MainWindowViewController(IntPtr handle) : base(handle)
        {
            // Runs Initialize before any view or outlet is loaded, so viewModel exists before
            // ViewDidLoad and before any segue.
            Initialize();
        }

        // Shared initialization code
        private void Initialize()
        {
            this.windowDrawingBindingsInitialized = false;
            this.intToObjectsRemainingStringConverter = new IntToObjectsRemainingStringConverter();
            this.viewModel = new MainWindowViewModel();
            // The view model calls this delegate to get export settings and awaits the Task that
            // this controller completes when the export window closes.
            this.viewModel.ShowExportDrawingWindow = ShowExportDrawingWindow;
            // Only ActiveDrawing changes are acted on; they rebind the whole UI through
            // SetDrawing.
            this.viewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// The returned Task stays pending until the export window closes; the TaskCompletionSource
        /// bridges that close event to the awaiting caller.
        /// </summary>
        private Task<ExportSettings> ShowExportDrawingWindow()
        {
            var result = new TaskCompletionSource<ExportSettings>();

            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(ExportDrawingWindowControllerIdentifier);
            var exportDrawingViewController = (ExportDrawingViewController)windowController.ContentViewController;
            // The export view model closes the window through the supplied callback, which in turn
            // fires the WillClose handler below.
            var vm = new ExportDrawingViewModel(this.viewModel.ActiveDrawing, () => windowController.Close());
            exportDrawingViewController.ViewModel = vm;
            // As a child window it stays above the main window and is closed by CloseChildWindows
            // when the main window closes.
            View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
            // Completes the task with the export view model's last-used settings, then calls
            // RemoveDrawingState on that view model and unhides all objects in the active drawing.
            windowController.Window.WillClose += (_, __) =>
            {
                result.SetResult(vm.LastUsedSettings);
                vm.RemoveDrawingState();
                this.viewModel.ActiveDrawing.UnhideAll();
            };
            windowController.ShowWindow(this);

            return result.Task;
        }

        /// <summary>
        /// Bound to the standard About selector, so the About menu item opens this storyboard
        /// window as a child of the main window.
        /// </summary>
        [Export("orderFrontStandardAboutPanel:")]
        private void ShowAboutWindow(NSObject sender)
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(AboutWindowControllerIdentifier);
            View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
            windowController.ShowWindow(this);
        }

        /// <summary>
        /// Presented as a sheet attached to the main window; its completion handler does nothing.
        /// </summary>
        private void ShowEulaSheet()
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(EulaWindowControllerIdentifier);
            View.Window.BeginSheet(windowController.Window, (nint code) => { });
        }

        /// <summary>
        /// Callable from outside this controller; the activation window is attached as a child
        /// window like the other auxiliary windows.
        /// </summary>
        public void ShowActivateWindow()
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(ActivateWindowControllerIdentifier);
            var viewController = (ActivationViewController)windowController.ContentViewController;
            View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
            windowController.ShowWindow(this);
        }

        private void ShowQuickstartWindow()
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(QuickstartWindowControllerIdentifier);
            View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
            windowController.ShowWindow(this);
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MainWindowViewModel.ActiveDrawing):
                    SetDrawing(viewModel.ActiveDrawing);
                    break;
            }
        }

        /// <summary>
        /// Asks the active drawing to redraw through its InvalidateViewCallback; the
        /// null-conditional calls make this do nothing when there is no drawing or no callback.
        /// </summary>
        public void RenderActiveDrawing()
        {
            viewModel.ActiveDrawing?.InvalidateViewCallback?.Invoke();
        }
        #endregion Constructors

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // The manager must exist before InitWindowBindings and SetDrawing run, because both
            // register bindings with it.
            dataBindingManager = new DataBindingManager();
            InitWindowBindings();
            // Binds the drawing the view model already has; if View.Window is still null here, the
            // trial-count bindings are deferred to ViewDidAppear.
            SetDrawing(viewModel.ActiveDrawing);
            // Making the drawing view first responder lets key events reach it without a click.
            DrawingView.BecomeFirstResponder();
            // Needs the connected constraint outlets, and must run before any mode switch sets
            // their constants to zero.
            NoteOriginalUIConstraints();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Runs on every appearance, not only the first, clamping the window to the main
            // screen.
            ResizeWindowForScreenResolution();

            // Completes the window-level bindings that SetDrawing could not create while the view
            // had no window.
            if (!windowDrawingBindingsInitialized)
            {
                InitDrawingBindingsInWindow();
            }

            if (!firstMainWindowHasBeenShown)
            {
                // Both settings are read once up front; the nag decision below uses these
                // snapshots even if the EULA sheet or quickstart window changes the settings.
                var eulaAgreed = GlobalServices.Settings.EulaAgreed;
                var showingQuickstart = GlobalServices.Settings.ShowQuickstart;

                if (!eulaAgreed)
                {
                    ShowEulaSheet();
                }

                if (GlobalServices.Settings.ShowQuickstart)
                {
                    ShowQuickstartWindow();
                }

                // Registered copies go straight to the update check. Unregistered copies get the
                // nag sheet only when neither the EULA sheet nor the quickstart window is shown
                // this time, and the update check then runs when the sheet ends. In every other
                // unregistered case no update check happens on this launch.
                if (GlobalServices.LicenseManager.IsRegistered)
                {
                    MaybeCheckForUpdates();
                }
                else if (eulaAgreed && !showingQuickstart)
                {
                    ShowNagSheet(MaybeCheckForUpdates);
                }

                // Started without awaiting; the plugins menu is filled in later, once loading
                // finishes.
                InitializePluginsMenu();
            }

            // Set after the first appearance, so later windows and re-appearances skip the
            // sequence above.
            firstMainWindowHasBeenShown = true;
        }

        /// <summary>
        /// Being async void, ViewDidAppear cannot observe its completion or its exceptions; the
        /// menu is loaded only after plugin initialization finishes.
        /// </summary>
        private async void InitializePluginsMenu()
        {
            await (AppDelegate.ApplicationViewModel.InitializePluginsAsync());
            ((AppDelegate)NSApplication.SharedApplication.Delegate).LoadInitialPluginsMenu();
        }

        public void DidBecomeMain()
        {
            // Delegates to the normal-mode panel's SetSharedControlsTarget; the panel must already
            // have been set by the embed segue.
            this.normalModeRightPanelViewController.SetSharedControlsTarget();
        }

        public void DidResignMain()
        {
            // Resets the view model's key state when the window stops being main, since key-up
            // events after this point go to another window.
            viewModel?.ResetKeyState();
        }

        public void DidResignKey()
        {
            // Same reset when the window loses key status.
            viewModel?.ResetKeyState();
        }

        public void WindowWillClose()
        {
            if (viewModel?.ActiveDrawing != null)
            {
                // Detaches the drawing's bindings and handlers before the manager they use is
                // disposed below.
                RemoveDrawingBindings(viewModel.ActiveDrawing);
            }

            // Closes the export, plugin, update and other child windows so none outlive the main
            // window.
            CloseChildWindows();
            cleanupOnClose?.Invoke();
            // Disposed last, after every removal callback that uses it has run.
            dataBindingManager.Dispose();
        }

        public void ReplaceDrawing(DrawingViewModel drawing)
        {
            // Closes the current tab and opens the given drawing in its place, then resets
            // held-key state.
            viewModel.CloseTab(viewModel.ActiveDrawing);
            viewModel.NewDrawing(drawing);
            viewModel.ResetKeyState();
            // Needed because the new drawing may be in a different mode than the one the panels
            // currently show.
            UpdateViewForDrawingMode();
        }

        /// <summary>
        /// For a document-backed window, the name and dirty flag come from the NSDocument.
        /// Otherwise the drawing's Dirty flag is used. For example, an unregistered copy with
        /// unsaved changes to "a" gives "UNACTIVATED - Evbevel [* a]".
        /// </summary>
        public string GetWindowTitleForDocumentName(string displayName)
        {
            // Null when the window is not backed by an NSDocument.
            var doc = NSDocumentController.SharedDocumentController.DocumentForWindow(View.Window);
            // Callers passing null or empty, such as the Dirty handler, get the document's own
            // display name.
            if(String.IsNullOrEmpty(displayName))
            {
                displayName = doc?.DisplayName;
            }
            bool isDirty = doc != null ? doc.IsDocumentEdited : viewModel.ActiveDrawing.Dirty;
            string unregisteredString = $"{(GlobalServices.LicenseManager.IsRegistered ? "" : "UNACTIVATED - ")}";
            string dirtyAndFilename = $"{(isDirty ? "* " : "")}{displayName}";
            return $"{unregisteredString}Evbevel [{dirtyAndFilename}]";
        }

        public bool HandleKeyDown(NSKey key)
        {
            // Global keyboard state is updated before the view model sees the key; the return
            // value is the view model's, telling the caller whether the key was handled.
            var k = Conversions.Key(key);
            GlobalServices.KeyboardState.KeyDown(k);
            return viewModel.KeyDown(k);
        }

        public bool HandleKeyUp(NSKey key)
        {
            var k = Conversions.Key(key);
            GlobalServices.KeyboardState.KeyUp(k);
            return viewModel.KeyUp(k);
        }

        public void HandleInsertText(NSString s)
        {
            // Text input goes only to the view model, not to the global keyboard state.
            viewModel.TextInput((string)s);
        }

        public void HandleMouseMoved(NSEvent theEvent)
        {
            // Mouse movement is handled by the drawing view itself, not by the view model.
            DrawingView.HandleMouseMoved(theEvent);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Presses are forwarded after base handling as Left, Right or Middle; any button
            // reported through OtherMouseDown is treated as Middle.
            base.MouseDown(theEvent);
            viewModel.MouseDown(MouseButton.Left);
        }

        public override void RightMouseDown(NSEvent theEvent)
        {
            base.RightMouseDown(theEvent);
            viewModel.MouseDown(MouseButton.Right);
        }

        public override void OtherMouseDown(NSEvent theEvent)
        {
            base.OtherMouseDown(theEvent);
            viewModel.MouseDown(MouseButton.Middle);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            // Releases follow the same mapping as presses, so each button's down and up reach the
            // view model as a pair.
            base.MouseUp(theEvent);
            viewModel.MouseUp(MouseButton.Left);
        }

        public override void RightMouseUp(NSEvent theEvent)
        {
            base.RightMouseUp(theEvent);
            viewModel.MouseUp(MouseButton.Right);
        }

        public override void OtherMouseUp(NSEvent theEvent)
        {
            base.OtherMouseUp(theEvent);
            viewModel.MouseUp(MouseButton.Middle);
        }

        private void CloseChildWindows()
        {
            if (View?.Window != null)
            {
                // The child list is copied first, because closing and removing children changes
                // ChildWindows during the loop.
                var children = new List<NSWindow>(View.Window.ChildWindows);
                foreach (var child in children)
                {
                    child.Close();
                    View.Window.RemoveChildWindow(child);
                }
            }
        }

        /// <summary>
        /// The window is clamped to the main screen's visible frame with a 10-point margin. For
        /// example, a window 900 high on a screen with a visible height of 800 becomes 780 high
        /// with its origin Y 10 above the visible frame's. An axis that already fits keeps its
        /// size and origin.
        /// </summary>
        private void ResizeWindowForScreenResolution()
        {
            CGRect screenFrame = NSScreen.MainScreen.VisibleFrame;
            CGRect windowFrame = View.Window.Frame;
            CGPoint windowOrigin = windowFrame.Location;

            // Height and width are checked independently.
            if(windowFrame.Height > screenFrame.Height)
            {
                windowFrame.Height = screenFrame.Height - 20;
                windowOrigin.Y = screenFrame.Y + 10;
            }
            if(windowFrame.Width > screenFrame.Width)
            {
                windowFrame.Width = screenFrame.Width - 20;
                windowOrigin.X = screenFrame.X + 10;
            }
            windowFrame.Location = windowOrigin;
            // Applies the frame and redisplays without animating.
            View.Window.SetFrame(windowFrame, true, false);
        }

        private void NoteOriginalUIConstraints()
        {
            // Called once from ViewDidLoad; the constants recorded here are the values
            // UpdateViewForDrawingMode restores.
            constraintOriginalConstants = new Dictionary<NSLayoutConstraint, nfloat>();
            constraintOriginalConstants.Add(cstr_splitViewToSuperviewBottom, cstr_splitViewToSuperviewBottom.Constant);
            constraintOriginalConstants.Add(cstr_splitViewToSuperviewLeading, cstr_splitViewToSuperviewLeading.Constant);
        }

        /// <summary>
        /// The order matters: detach the old drawing, point the view at the new one, bind it, force
        /// current values through the bindings, select the default tool, and update the panels.
        /// </summary>
        private void SetDrawing(DrawingViewModel drawing)
        {
            // On the first call nothing is bound yet, so there is nothing to detach.
            if(oldDrawingViewModel != null)
            {
                RemoveDrawingBindings(oldDrawingViewModel);
            }

            DrawingView.ViewModel = drawing;
            // Binds viewModel.ActiveDrawing rather than the parameter; both callers pass
            // ActiveDrawing, so they are the same drawing.
            InitDrawingBindings();
            // RemoveDrawingBindings cleared the flag, so the window bindings are recreated now if
            // a window exists; otherwise ViewDidAppear creates them.
            if (!windowDrawingBindingsInitialized)
            {
                if(this.View?.Window != null)
                {
                    InitDrawingBindingsInWindow();
                }
            }

            // Pushes current values into the newly bound controls; the Dirty touch also refreshes
            // the window title.
            ForceBindingUpdates();
            // Each newly bound drawing starts with the select-and-move tool.
            viewModel.ActiveDrawing.ToolManager.ActiveToolType = ToolType.SelectAndMove;
            // The panels are null until the embed segue has run; the segue then gives them the
            // drawing through the property setters.
            if (this.NormalModeRightPanelViewController != null)
            {
                this.NormalModeRightPanelViewController.Drawing = drawing;
            }
            if (this.ProgramModePanelViewController != null)
            {
                this.ProgramModePanelViewController.Drawing = drawing;
            }
            // Remembered so the next drawing change can detach from it.
            oldDrawingViewModel = drawing;
            // Subscribed last; RemoveDrawingBindings unsubscribes first, so a drawing holds at
            // most one subscription even when it is set twice.
            drawing.PropertyChanged += ActiveDrawing_PropertyChanged;
        }

        private void ActiveDrawing_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Dirty is handled: it rebuilds the window title so the dirty marker follows
            // edits, and it is skipped while the view has no window.
            switch (e.PropertyName)
            {
                case nameof(DrawingViewModel.Dirty):
                    if (this.View?.Window != null)
                    {
                        this.View.Window.Title = GetWindowTitleForDocumentName(null);
                    }

                    break;
            }
        }

        /// <summary>
        /// Bound once for the window's lifetime: the quick-color buttons follow
        /// viewModel.QuickColors across drawing changes and are released only when the window
        /// closes.
        /// </summary>
        private void InitWindowBindings()
        {
            // The binding calls AddQuickColorButton for each color and ClearQuickColorButtons to
            // reset the row.
            var quickColorsBinding = new CollectionBinding<SKColor>(dataBindingManager, viewModel, nameof(viewModel.QuickColors), AddQuickColorButton, ClearQuickColorButtons);
            cleanupOnClose += () => quickColorsBinding.Dispose();
        }

        /// <summary>
        /// Each swatch captures its own color: clicking applies it through SetFromQuickColor, and
        /// its context menu sets the selection's stroke or fill directly.
        /// </summary>
        private void AddQuickColorButton(SKColor color)
        {
            var colorSwatchButton = new ColorSwatchButton();
            colorSwatchButton.Color = (CGColor)ValueConverters.SKColorToCGColorConverter.Convert(color);
            colorSwatchButton.Activated += (sender, e) =>
            {
                viewModel.SetFromQuickColor(color);
            };
            var menu = new NSMenu();
            var lineColorItem = new NSMenuItem("Set line color (Shift+click)", (s, e) =>
            {
                // Reads viewModel.ActiveDrawing at click time, so the item acts on whichever
                // drawing is active then, not the one active when the button was made.
                viewModel.ActiveDrawing.SelectionManager.SelectionStrokeColor = color;
            });

            var fillColorItem = new NSMenuItem("Set fill color", (s, e) =>
            {
                viewModel.ActiveDrawing.SelectionManager.SelectionFillColor = color;
            });
            // Fully transparent colors get no menu image; the others get a 24×12 swatch drawn into
            // an offscreen NSImage.
            if (colorSwatchButton.Color.Alpha > 0)
            {
                var size = new CGSize(24, 12);
                var image = new NSImage(size);
                image.LockFocus();
                NSColor.FromCGColor(colorSwatchButton.Color).DrawSwatchInRect(new CGRect(CGPoint.Empty, size));
                image.UnlockFocus();
                // Both items share the same image instance.
                lineColorItem.Image = fillColorItem.Image = image;
            }
            menu.AddItem(lineColorItem);
            menu.AddItem(fillColorItem);
            colorSwatchButton.Menu = menu;
            quickColorsStackView.AddView(colorSwatchButton, NSStackViewGravity.Leading);
        }

        /// <summary>
        /// Passed to the collection binding as its reset callback; it removes every swatch from the
        /// stack view.
        /// </summary>
        private void ClearQuickColorButtons()
        {
            foreach (var view in quickColorsStackView.Views)
            {
                quickColorsStackView.RemoveView(view);
            }
        }

        /// <summary>
        /// Undoes what SetDrawing attached for this drawing and clears the window-bindings flag, so
        /// the bindings are rebuilt for the next drawing.
        /// </summary>
        private void RemoveDrawingBindings(DrawingViewModel drawing)
        {
            // Must run before the chain is set to null, because the removal actions hold the
            // drawing's binding handles.
            cleanupOnDrawingChange?.Invoke();

            drawing.PropertyChanged -= ActiveDrawing_PropertyChanged;
            // Matches the subscription added in InitDrawingBindings.
            drawing.ToolManager.PropertyChanged -= HandleToolManagerPropertyChanged;

            cleanupOnDrawingChange = null;
            this.windowDrawingBindingsInitialized = false;
        }

        /// <summary>
        /// Every binding made here targets the current ActiveDrawing and adds its removal to
        /// cleanupOnDrawingChange, which RemoveDrawingBindings runs on the next change.
        /// </summary>
        private void InitDrawingBindings()
        {
            // Tool types are compared by value to decide which radio button is on.
            var toolRadioButtonEquality = new Func<ToolType, ToolType, bool>((t1, t2) => t1 == t2);
            // A single group binding maps each tool button to a ToolType value of
            // ToolManager.ActiveToolType.
            var radioGroupBinding = new RadioButtonGroupBinding<ToolType>(dataBindingManager, viewModel.ActiveDrawing.ToolManager, nameof(ToolManager.ActiveToolType), toolRadioButtonEquality);
            radioGroupBinding.Bind(toolButtonSelectAndMove, ToolType.SelectAndMove);
            radioGroupBinding.Bind(toolButtonEditPaths, ToolType.EditPaths);

            radioGroupBinding.Bind(toolButtonPolyline, ToolType.Polyline);
            radioGroupBinding.Bind(toolButtonArc, ToolType.Arc);
            radioGroupBinding.Bind(toolButtonBezier, ToolType.Bezier);
            radioGroupBinding.Bind(toolButtonRect, ToolType.Rectangle);
            radioGroupBinding.Bind(toolButtonEllipse, ToolType.Ellipse);
            radioGroupBinding.Bind(toolButtonPolygon, ToolType.Polygon);
            radioGroupBinding.Bind(toolButtonText, ToolType.Text);

            radioGroupBinding.Bind(toolButtonArray, ToolType.RadialArray);
            radioGroupBinding.Bind(toolButtonCircularArray, ToolType.CircularArray);
            radioGroupBinding.Bind(toolButtonAutoLine, ToolType.AutoLine);

            radioGroupBinding.Bind(toolButtonEquation, ToolType.Equation);
            cleanupOnDrawingChange +=  () => radioGroupBinding.Dispose();
            // Opens or closes the equation popover when the active tool changes; unsubscribed in
            // RemoveDrawingBindings.
            viewModel.ActiveDrawing.ToolManager.PropertyChanged += HandleToolManagerPropertyChanged;

            var cursorBinding = new CursorBinding(dataBindingManager, viewModel.ActiveDrawing, nameof(DrawingViewModel.MouseCursorType));
            cleanupOnDrawingChange += () => cursorBinding.Dispose();

            // One-way, because the status help text is only displayed.
            var tipText_binding = dataBindingManager.Bind(viewModel.ActiveDrawing, nameof(DrawingViewModel.StatusHelpText),
                tipText, nameof(tipText.StringValue), DataBindingMode.OneWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(tipText_binding);

            // Two-way: editing the X field moves the selection, and moving the selection updates
            // the field.
            var selectionX_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.SelectionManager, nameof(SelectionManager.SelectionX),
                selectionXValue, nameof(selectionXValue.FloatValue), DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(selectionX_binding);

            var selectionY_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.SelectionManager, nameof(SelectionManager.SelectionY),
                selectionYValue, nameof(selectionYValue.FloatValue), DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(selectionY_binding);

            // The model stores rotation in radians and the converter shows and accepts degrees;
            // for example, π/2 radians appears as 90.
            var selectionAngle_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.SelectionManager, nameof(SelectionManager.SelectionRotation),
                selectionAngleValue, nameof(selectionAngleValue.FloatValue), DataBindingMode.TwoWay, ValueConverters.RadianToDegreeConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(selectionAngle_binding);

            // The zoom field and the stepper both bind two-way to Camera.Scale, so changing either
            // updates the other through the camera.
            var cameraZoom_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.Camera, nameof(Camera.Scale), this.zoomValue, nameof(zoomValue.FloatValue), DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(cameraZoom_binding);
            var cameraZoomStepper_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.Camera, nameof(Camera.Scale), this.zoomStepper, nameof(zoomStepper.FloatValue), DataBindingMode.TwoWay);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(cameraZoomStepper_binding);
        }

        private void InitDrawingBindingsInWindow()
        {
            // Needs View.Window, whose controller owns the trial-count label and box; the callers
            // only run this once a window exists.
            var mainWindowController = (MainWindowController)this.View.Window.WindowController;

            // The label text is produced by intToObjectsRemainingStringConverter.
            var numberObjectsRemaining_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.LicenseEnforcementInfo, nameof(LicenseEnforcementInfo.NumberObjectsRemaining),
                mainWindowController.TrialObjectCountLabel, nameof(mainWindowController.TrialObjectCountLabel.StringValue),
                DataBindingMode.OneWay, intToObjectsRemainingStringConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(numberObjectsRemaining_binding);

            // The box fill follows ObjectsRemainingDisplayColor, converted from SKColor to
            // NSColor.
            var numberObjectsRemainingBackground_binding = dataBindingManager.Bind(viewModel.ActiveDrawing.LicenseEnforcementInfo,
                nameof(LicenseEnforcementInfo.ObjectsRemainingDisplayColor), mainWindowController.TrialObjectCountBox, nameof(mainWindowController.TrialObjectCountBox.FillColor),
                DataBindingMode.OneWay, ValueConverters.SKColorToNSColorConverter);
            cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(numberObjectsRemainingBackground_binding);

            // Called after both bindings exist, so whatever change it raises reaches them.
            viewModel.ActiveDrawing.LicenseEnforcementInfo.TouchObjectsRemaining();

            this.windowDrawingBindingsInitialized = true;
        }

        private void HandleToolManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Keeps the equation popover in step with the tool: choosing Equation opens it through
            // the segue unless it is already open, and any other tool dismisses it.
            if (e.PropertyName == nameof(ToolManager.ActiveToolType))
            {
                if (viewModel.ActiveDrawing.ToolManager.ActiveToolType == ToolType.Equation)
                {
                    if (this.equationEditPopoverViewController == null)
                    {
                        // PrepareForSegue stores the popover controller, which makes the null
                        // checks here work on later tool changes.
                        this.PerformSegue(EquationEditPopoverSegueIdentifier, this);
                    }
                }
                else
                {
                    if (this.equationEditPopoverViewController != null)
                    {
                        this.DismissViewController(this.equationEditPopoverViewController);
                        this.equationEditPopoverViewController = null;
                    }
                }
            }
        }

        #region Segue handling
        private const string EquationEditPopoverSegueIdentifier = "EquationEditPopoverSegue";
        private const string EmbedRightPanelSegueIdentifier = "EmbedRightPanelSegue";

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);
            switch (segue.Identifier)
            {
                case EquationEditPopoverSegueIdentifier:
                    // Stored so HandleToolManagerPropertyChanged can dismiss the popover later.
                    this.equationEditPopoverViewController = (EditEquationViewController)segue.DestinationController;
                    this.equationEditPopoverViewController.Drawing = viewModel.ActiveDrawing;
                    // Cancel in the popover reaches the view model as a full Escape key press,
                    // down then up.
                    this.equationEditPopoverViewController.CancelOperationCallback = () =>
                    {
                        viewModel.KeyDown(Keys.Escape);
                        viewModel.KeyUp(Keys.Escape);
                    };
                    break;
                case EmbedRightPanelSegueIdentifier:
                    var tabViewController = (NSTabViewController)(segue.DestinationController);
                    // Relies on the storyboard tab order: index 0 is the program-mode panel and
                    // index 1 the normal-mode panel.
                    this.programModeTabItem = tabViewController.TabViewItems[0];
                    this.normalModeTabItem = tabViewController.TabViewItems[1];
                    this.rightPanelTabViewController = tabViewController;
                    // Assigning through the properties also passes the active drawing to each
                    // panel.
                    this.NormalModeRightPanelViewController = (NormalModeRightPanelViewController)(this.normalModeTabItem.ViewController);
                    this.ProgramModePanelViewController = (ProgramModePanelViewController)(this.programModeTabItem.ViewController);
                    break;

                default:
                    break;
            }
        }
        #endregion Segue handling

        public void PopulateMoveToLayerMenu(NSMenu menu)
        {
            // Rebuilt from scratch on each call; each item captures its layer and moves the
            // selection of whichever drawing is active when the item is clicked.
            menu.RemoveAllItems();

            foreach (var layer in viewModel.ActiveDrawing.Layers)
            {
                var layerMenuItem = new NSMenuItem(layer.Name, (sender, e) =>
                {
                    viewModel.ActiveDrawing.MoveSelectionToLayer(layer);
                });
                menu.AddItem(layerMenuItem);
            }
        }

        public void ExecutePlugin(PluginViewModel plugin)
        {
            // Runs a clone of the plugin in its own child window; if Clone throws, an error dialog
            // is shown and nothing starts.
            PluginViewModel pluginClone;
            try
            {
                pluginClone = plugin.Clone();
            }
            catch (Exception e)
            {
                GlobalServices.DialogOpener.ShowErrorDialog($"There was an error beginning plugin execution: {e.Message}");
                return;
            }
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController =
                (NSWindowController)storyboard.InstantiateControllerWithIdentifier(PluginWindowControllerIdentifier);
            var viewController = (PluginWindowViewController)windowController.ContentViewController;
            viewController.Drawing = viewModel.ActiveDrawing;
            viewController.Plugin = pluginClone;

            windowController.Window.Title = pluginClone.Name;

            // The plugin closes, shows and hides its window through these callbacks.
            pluginClone.CloseWindowCallback = () => windowController.Close();
            pluginClone.ShowWindowCallback = () => windowController.Window.OrderFront(null);
            pluginClone.HideWindowCallback = () => windowController.Window.OrderOut(null);

            // Layout is suppressed while StartPlugin runs and re-enabled only if it succeeds, just
            // before the window is shown.
            viewController.SuppressDoLayout = true;

            if(viewModel.ActiveDrawing.StartPlugin(pluginClone, viewController))
            {
                View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
                viewController.SuppressDoLayout = false;
                windowController.ShowWindow(this);
            }
            else
            {
                // On failure the plugin is stopped and its window closed without ever having been
                // shown.
                viewModel.ActiveDrawing.StopPlugin(pluginClone);
                windowController.Close();
            }
        }

        private void ForceBindingUpdates()
        {
            // Each line touches a bound source with its current value, so the newly made bindings
            // pick the value up wherever the setter or collection reports the change.
            viewModel.QuickColors.Move(0, 0);
            viewModel.ActiveDrawing.StatusHelpText = viewModel.ActiveDrawing.StatusHelpText;
            viewModel.ActiveDrawing.Camera.Scale = viewModel.ActiveDrawing.Camera.Scale;
            viewModel.ActiveDrawing.Dirty = viewModel.ActiveDrawing.Dirty;
        }

        private void ShowNagSheet(Action nagClosedCallback)
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(ActivationNagWindowControllerIdentifier);
            var viewController = (ActivationNagViewController)windowController.ContentViewController;
            // Shown as a sheet; the callback passed in runs when the sheet ends, whatever its
            // return code.
            View.Window.BeginSheet(windowController.Window, (nint code) => nagClosedCallback?.Invoke());
        }

        private void MaybeCheckForUpdates()
        {
            // First deletes every file in the data directory whose name starts with _update, then
            // checks for updates if the configured interval has passed.
            foreach(string file in Directory.EnumerateFiles(GlobalServices.ApplicationInfo.DataDir, "_update*"))
            {
                File.Delete(file);
            }

            // A value of zero or less turns automatic checks off.
            if (GlobalServices.Settings.DaysBetweenAutoUpdateCheck > 0)
            {
                DateTime lastCheckDateTime;
                // A missing or unreadable date counts as due. Days is the whole-day part of the
                // difference, so with an interval of 7 a check 6 days and 23 hours ago is skipped,
                // while one 7 days ago runs.
                if (!DateTime.TryParseExact(GlobalServices.Settings.LastUpdateCheck,
                    "yyyy/MM/dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out lastCheckDateTime) ||
                    DateTime.Now.Subtract(lastCheckDateTime).Days >= GlobalServices.Settings.DaysBetweenAutoUpdateCheck)
                {
                    // Recorded before the check starts, in the same invariant format that the
                    // parse above expects.
                    GlobalServices.Settings.LastUpdateCheck = DateTime.Now.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
                    CheckForUpdatesNow(true);
                }
            }
        }

        /// <summary>
        /// Hidden mode adds the window as a child without ordering it front and marks the
        /// controller StartedHidden; otherwise the window is made key and shown at once.
        /// </summary>
        private void CheckForUpdatesNow(bool startHidden)
        {
            var storyboard = NSStoryboard.FromName(MainStoryboardName, null);
            var windowController = (NSWindowController)storyboard.InstantiateControllerWithIdentifier(CheckForUpdatesWindowControllerIdentifier);
            var viewController = (CheckForUpdatesViewController)windowController.Window.ContentViewController;
            if (startHidden)
            {
                View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
                viewController.StartedHidden = true;
            }
            else
            {
                View.Window.AddChildWindow(windowController.Window, NSWindowOrderingMode.Above);
                windowController.Window.MakeKeyAndOrderFront(this);
            }
        }

#region Menu commands
        [Export("validateMenuItem:")]
        bool ValidateMenuItem(NSObject sender)
        {
            // AppKit calls this for menu items that target this controller, which tells them apart
            // by Tag, so the storyboard tags must match the MenuItem enum. Toggle and mode items
            // only get their titles updated and stay enabled; selection items follow the
            // SelectionManager's checks; unknown items are enabled.
            var menuItem = (NSMenuItem)sender;

            switch (menuItem.Tag)
            {
                case (int)MenuItem.EnableDisableAllSnapping:
                    // Any enabled snap flag counts, so the item reads "Disable all" unless every
                    // flag is off.
                    var allSnapping = (viewModel.ActiveDrawing.EnabledSnaps & SnapEnableMask.All) != 0;
                    menuItem.Title = $"{(allSnapping ? "Disable" : "Enable")} all";
                    break;
                case (int)MenuItem.EnableDisablePointSnapping:
                    var pointSnapping = (viewModel.ActiveDrawing.EnabledSnaps & SnapEnableMask.Point) != 0;
                    menuItem.Title = $"{(pointSnapping ? "Disable" : "Enable")} point snapping";
                    break;
                case (int)MenuItem.EnableDisableAlignmentSnapping:
                    var alignmentSnapping = (viewModel.ActiveDrawing.EnabledSnaps & SnapEnableMask.Alignment) != 0;
                    menuItem.Title = $"{(alignmentSnapping ? "Disable" : "Enable")} alignment snapping";
                    break;
                case (int)MenuItem.EnableDisablePathSnapping:
                    var pathNodeSnapping = (viewModel.ActiveDrawing.EnabledSnaps & SnapEnableMask.PathNode) != 0;
                    menuItem.Title = $"{(pathNodeSnapping ? "Disable" : "Enable")} path node alignment snapping";
                    break;
                case (int)MenuItem.ConvertDrawingToOppositeMode:
                    // The title names the mode the drawing would switch to, the opposite of its
                    // current one.
                    menuItem.Title = $"Convert Drawing to {(viewModel.ActiveDrawing.DrawingMode == DrawingMode.NormalMode ? "Program" : "Normal")} Mode";
                    break;

                case (int)MenuItem.Delete:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.Duplicate:
                case (int)MenuItem.DuplicateInPlace:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.ConvertStrokeToPaths:
                    return viewModel.ActiveDrawing.SelectionManager.CanConvertStrokeToPath;
                case (int)MenuItem.MergeObjectsUnion:
                    return viewModel.ActiveDrawing.SelectionManager.CanMergeSelection;
                case (int)MenuItem.ConvertShapesToPaths:
                    return viewModel.ActiveDrawing.SelectionManager.CanConvertToPaths;
                case (int)MenuItem.GroupObjects:
                case (int)MenuItem.GroupObjects_ContextMenu:
                    return viewModel.ActiveDrawing.SelectionManager.CanGroupSelection;
                case (int)MenuItem.UngroupObjects:
                case (int)MenuItem.UngroupObjects_ContextMenu:
                    return viewModel.ActiveDrawing.SelectionManager.CanUngroupSelection;
                case (int)MenuItem.CutObjects:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.BreakApartPaths:
                    return viewModel.ActiveDrawing.SelectionManager.CanBreakApartPaths;
                case (int)MenuItem.MoveObjectsUpLayer:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.MoveObjectsDownLayer:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.CopyObjects:
                    return viewModel.ActiveDrawing.SelectionManager.SelectionNonEmpty;
                case (int)MenuItem.JoinPathEndpoints:
                    return viewModel.ActiveDrawing.ToolManager.CanWeldSelectedEndpoints;
                case (int)MenuItem.OverwriteLastExport:
                    // The title names the file that would be overwritten; the item is enabled only
                    // when the drawing can overwrite it.
                    menuItem.Title = $"Overwrite {viewModel.ActiveDrawing.OverwriteLastSerializedFilename}";
                    return viewModel.ActiveDrawing.CanOverwriteLastSerialized;
                default:
                    break;
            }

            return true;
        }

        #region Edit menu
        /// <summary>
        /// Each edit command acts on whatever drawing is active at the time of the click;
        /// ValidateMenuItem has already disabled it when the selection is empty.
        /// </summary>
        [Export("delete:")]
        private void Delete(NSObject sender)
        {
            viewModel.ActiveDrawing.DeleteSelection();
        }

        /// <summary>
        /// Duplicate in place goes through the main view model rather than the drawing.
        /// </summary>
        [Export("DuplicateInPlace:")]
        private void DuplicateInPlace(NSObject sender)
        {
            viewModel.DuplicateInPlace();
        }

        [Export("selectAll:")]
        private void SelectAll(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.SelectAll();
        }

        [Export("deselectAll:")]
        private void DeselectAll(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.DeselectAll();
        }
        #endregion Edit Menu

        #region Drawing Menu
        /// <summary>
        /// The snapping toggles flip flags in the drawing's EnabledSnaps; ValidateMenuItem then
        /// shows the matching Enable or Disable title.
        /// </summary>
        [Export("ToggleAllSnapping:")]
        private void ToggleAllSnapping(NSObject sender)
        {
            viewModel.ActiveDrawing.ToggleAllSnapping();
        }

        [Export("TogglePointSnapping:")]
        private void TogglePointSnapping(NSObject sender)
        {
            viewModel.ActiveDrawing.ToggleSnapFlag(SnapEnableMask.Point);
        }

        [Export("ToggleAlignmentSnapping:")]
        private void ToggleAlignmentSnapping(NSObject sender)
        {
            viewModel.ActiveDrawing.ToggleSnapFlag(SnapEnableMask.Alignment);
        }

        [Export("TogglePathNodeAlignmentSnapping:")]
        private void TogglePathNodeAlignmentSnapping(NSObject sender)
        {
            viewModel.ActiveDrawing.ToggleSnapFlag(SnapEnableMask.PathNode);
        }

        [Export("SwitchDrawingMode:")]
        private void SwitchDrawingMode(NSObject sender)
        {
            // The drawing switches its own mode first; the view then swaps panels and hides or
            // shows the normal-mode controls to match.
            viewModel.ActiveDrawing.SwitchDrawingMode();
            UpdateViewForDrawingMode();
        }

        [Export("OverwriteLastExport:")]
        private void OverwriteLastExport(NSObject sender)
        {
            // Delegates to the view model; the menu item is enabled only when
            // CanOverwriteLastSerialized holds.
            viewModel.OverwriteLastSerialized();
        }

        private void UpdateViewForDrawingMode()
        {
            // Changes the UI only when the selected tab disagrees with the mode, so calling it
            // with no mode change does nothing. Entering program mode hides the quick colors,
            // bottom bar and tool buttons and sets both split-view constraints to zero; returning
            // restores the constants recorded in ViewDidLoad.
            var newMode = viewModel.ActiveDrawing.DrawingMode;
            // rightPanelTabViewController must already be set by the embed segue.
            if (newMode == DrawingMode.ProgramMode && rightPanelTabViewController.TabView.Selected == normalModeTabItem)
            {
                rightPanelTabViewController.TabView.Select(programModeTabItem);
                quickColorsStackView.Hidden = true;
                bottomBarView.Hidden = true;
                toolButtonsStackView.Hidden = true;
                cstr_splitViewToSuperviewBottom.Constant = 0;
                cstr_splitViewToSuperviewLeading.Constant = 0;
            }
            else if(newMode == DrawingMode.NormalMode && rightPanelTabViewController.TabView.Selected == programModeTabItem)
            {
                rightPanelTabViewController.TabView.Select(normalModeTabItem);
                quickColorsStackView.Hidden = false;
                bottomBarView.Hidden = false;
                toolButtonsStackView.Hidden = false;
                cstr_splitViewToSuperviewBottom.Constant = constraintOriginalConstants[cstr_splitViewToSuperviewBottom];
                cstr_splitViewToSuperviewLeading.Constant = constraintOriginalConstants[cstr_splitViewToSuperviewLeading];
            }
        }
        #endregion Drawing Menu

        #region Selection Menu
        /// <summary>
        /// Grouping and layer moves act on the active drawing's current selection; ValidateMenuItem
        /// disables them when the selection manager reports they cannot apply.
        /// </summary>
        [Export("GroupObjects:")]
        private void GroupObjects(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.GroupObjects();
        }

        [Export("UngroupObjects:")]
        private void UngroupObjects(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.UngroupObjects();
        }

        [Export("MoveObjectsUpLayer:")]
        private void MoveObjectsUpLayer(NSObject sender)
        {
            viewModel.ActiveDrawing.MoveSelectionUpLayer();
        }

        [Export("MoveObjectsDownLayer:")]
        private void MoveObjectsDownLayer(NSObject sender)
        {
            viewModel.ActiveDrawing.MoveSelectionDownLayer();
        }

        #region Paths submenu
        [Export("ConvertToPaths:")]
        private void ConvertToPaths(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.ConvertSelectionToPaths();
        }

        [Export("StrokeToPaths:")]
        private void StrokeToPaths(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.SelectedStrokeToPaths();
        }

        [Export("BreakApartPaths:")]
        private void BreakApartPaths(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.BreakApartSelectedPaths();
        }

        [Export("MergeObjectsUnion:")]
        private void MergeObjectsUnion(NSObject sender)
        {
            // Union, subtract and intersect map to the SkiaSharp path operations Union, Difference
            // and Intersect on the selected paths.
            viewModel.ActiveDrawing.SelectionManager.PathOperation(SKPathOp.Union);
        }

        [Export("MergeObjectsSubtract:")]
        private void MergeObjectsSubtract(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.PathOperation(SKPathOp.Difference);
        }

        [Export("MergeObjectsSubtractTopmost:")]
        private void MergeObjectsSubtractTopmost(NSObject sender)
        {
            // Subtract-topmost uses its own selection-manager routine instead of a single
            // SKPathOp.
            viewModel.ActiveDrawing.SelectionManager.SubtractTopmostFromAll();
        }

        [Export("MergeObjectsIntersect:")]
        private void MergeObjectsIntersect(NSObject sender)
        {
            viewModel.ActiveDrawing.SelectionManager.PathOperation(SKPathOp.Intersect);
        }

        [Export("JoinPathEndpoints:")]
        private void JoinPathEndpoints(NSObject sender)
        {
            viewModel.ActiveDrawing.JoinSelectedPathEndpoints();
        }
        #endregion Paths submenu
        #endregion Selection Menu

        #region View Menu
        /// <summary>
        /// View commands delegate the camera changes to the active drawing.
        /// </summary>
        [Export("ResetView:")]
        private void ResetView(NSObject sender)
        {
            viewModel.ActiveDrawing.ResetView();
        }

        [Export("ZoomToAll:")]
        private void ZoomToAll(NSObject sender)
        {
            viewModel.ActiveDrawing.ZoomToAll();
        }

        [Export("ZoomToSelection:")]
        private void ZoomToSelection(NSObject sender)
        {
            viewModel.ActiveDrawing.ZoomToSelection();
        }

        #endregion View Menu

        #region Help menu
        [Export("CheckForUpdates:")]
        private void CheckForUpdates(NSObject sender)
        {
            // A check started by the user shows its window at once, unlike the hidden automatic
            // check.
            CheckForUpdatesNow(false);
        }

        [Export("ShowQuickstartWindow:")]
        private void ShowQuickstartWindow(NSObject sender)
        {
            // Reopens the quickstart window whatever the ShowQuickstart setting says.
            ShowQuickstartWindow();
        }

        [Export("GoToUserGuide:")]
        private void GoToUserGuide(NSObject sender)
        {
            // Opens the user guide in the default browser through NSWorkspace.
            var url = new NSUrl("https://www.drawing-app.example/user-guide");
            NSWorkspace.SharedWorkspace.OpenUrl(url);
        }
        #endregion Help menu

        #endregion Menu commands
    }
}
