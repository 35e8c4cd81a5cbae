/*
 * Runs the right-hand panel of normal mode. It binds stroke width, dash style, stroke and fill
 * colors, copy/paste style availability and the layer list to the current DrawingViewModel. Button
 * clicks go to that drawing's selection, align, arrange, distribute and layer commands. Each
 * binding made in InitBindings adds its own removal to cleanupOnDrawingChange, so a new Drawing
 * first tears down the old one's bindings. Binding happens when Drawing is set on a loaded view or
 * in ViewDidLoad, whichever comes later. ForceBindingUpdates then nudges each source so the
 * controls show the new drawing.
 */
using System;
using System.ComponentModel;

using Foundation;
using AppKit;

using VectorEditor.Core.Drawing;

using VectorEditor.Mac.Views;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Core.ViewModels;

using static VectorEditor.Mac.DataBinding.ValueConverters;

using SkiaSharp;

namespace VectorEditor.Mac.ViewControllers {
    [Register("NormalModeRightPanelViewController")]
    public partial class NormalModeRightPanelViewController : NSViewController {
        #region Computed Properties

        /// <summary>
        /// Hides the base View with the panel's own view type; the cast throws if the loaded view
        /// is any other type.
        /// </summary>
        public new NormalModeRightPanelView View {
            get { return (NormalModeRightPanelView) base.View; }
        }

        private DrawingViewModel drawing = null;
        /// <summary>
        /// There is no equality check: assigning the same bound drawing again removes and rebuilds
        /// all of its bindings.
        /// </summary>
        public DrawingViewModel Drawing {
            get { return this.drawing; }
            // Old bindings must be removed before the field changes, because the cleanup actions
            // captured the old drawing's objects. There are none until they were made.
            set {
                if (this.drawing != null && this.bindingsHaveBeenInitialized) {
                    this.RemoveDrawingBindings();
                }

                this.drawing = value;

                // Before the view loads, the outlets are null; ViewDidLoad binds later instead. A
                // null drawing has nothing to bind.
                if (this.ViewLoaded && this.drawing != null) {
                    this.InitBindings();
                    this.ForceBindingUpdates();
                }

                // Once the segue has created the properties tab, every assignment is passed on to
                // it, including null.
                if (this.objPropertiesTabVC != null) {
                    this.objPropertiesTabVC.Drawing = value;
                }
            }
        }

        #endregion

        #region Instance Variables

        private DataBindingManager dataBindingManager;
        /// <summary>
        /// A multicast delegate with one removal step per binding, appended in InitBindings;
        /// RemoveDrawingBindings runs it once and then clears it.
        /// </summary>
        private Action cleanupOnDrawingChange;
        /// <summary>
        /// True from the end of InitBindings until RemoveDrawingBindings. It stops ViewDidLoad
        /// binding a second time and stops the setter removing bindings that were never made.
        /// </summary>
        private bool bindingsHaveBeenInitialized;
        /// <summary>
        /// Maps each dash style to its pop-up menu item; AddDashStyle fills it and ClearDashStyles
        /// empties it.
        /// </summary>
        private DashStyleToNSMenuItemConverter dashStyleMenuItemConverter;
        /// <summary>
        /// Maps each layer view model to its outline row; recreated in every InitBindings and
        /// filled by AddLayer.
        /// </summary>
        private LayerViewModelToRowIndexConverter layerViewModelToRowIndexConverter;
        /// <summary>
        /// Set by ShowColorPanel; it chooses whether colorPickerAction writes the stroke color or
        /// the fill color.
        /// </summary>
        private bool pickingLineColor;

        /// <summary>
        /// Set in PrepareForSegue; the Drawing setter keeps it in step afterwards.
        /// </summary>
        private ObjectPropertiesTabViewController objPropertiesTabVC;

        #endregion


        #region Constructors

        public NormalModeRightPanelViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }

        [Export("initWithCoder:")]
        public NormalModeRightPanelViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        public NormalModeRightPanelViewController() : base("NormalModeRightPanelView", NSBundle.MainBundle)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            // This manager lives as long as the controller; bindings are removed from it one at a
            // time rather than by disposing it.
            this.dataBindingManager = new DataBindingManager();
            this.bindingsHaveBeenInitialized = false;
            this.dashStyleMenuItemConverter = new DashStyleToNSMenuItemConverter();
        }

        #endregion

        #region Public Methods

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Covers a Drawing assigned before the view loaded, when the setter skipped binding
            // because the outlets were still null.
            if (this.drawing != null && !this.bindingsHaveBeenInitialized)
            {
                this.InitBindings();
                this.ForceBindingUpdates();
            }
        }

        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // The embedded tab controller gets the current drawing now; later drawings reach it
            // through the Drawing setter.
            if (segue.DestinationController is ObjectPropertiesTabViewController) {
                this.objPropertiesTabVC = segue.DestinationController as ObjectPropertiesTabViewController;
                this.objPropertiesTabVC.Drawing = this.Drawing;
            }
        }

        /// <summary>
        /// Points the app-wide color panel's target and action back at this controller without
        /// opening the panel or changing pickingLineColor.
        /// </summary>
        public void SetSharedControlsTarget()
        {
            NSColorPanel colorPanel = NSColorPanel.SharedColorPanel;
            colorPanel.SetTarget(this);
            colorPanel.SetAction(new ObjCRuntime.Selector("colorPickerAction:"));
        }

        #endregion

        #region Private Methods

        private void RemoveDrawingBindings()
        {
            // Runs first, while the old layers are still in the data source, so each one's
            // PropertyChanged handler can be detached.
            this.ClearLayers();

            this.cleanupOnDrawingChange?.Invoke();
            // Cleared so the next InitBindings starts a new chain; otherwise old removals would
            // run a second time.
            this.cleanupOnDrawingChange = null;

            this.bindingsHaveBeenInitialized = false;
        }

        private void InitBindings()
        {
            // LineWidthTextField
            DataBinding.DataBinding lineWidthTextField_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "SelectionStrokeWidth", this.lineWidthTextField, "StringValue", DataBindingMode.TwoWay, ValueConverters.FloatToStringConverter);

            // Each closure captures its own binding object, so it removes exactly the binding made
            // for this drawing.
            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(lineWidthTextField_binding);
            };

            // LineWidthStepper
            DataBinding.DataBinding lineWidthStepper_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "SelectionStrokeWidth", this.lineWidthStepper, "FloatValue", DataBindingMode.TwoWay);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(lineWidthStepper_binding);
            };

            // DashStyles Bindings
            var dashStyleBinding = new CollectionBinding<DashStyleType>(this.dataBindingManager, this.Drawing.MainWindowVM, "DashStyles", this.AddDashStyle, this.ClearDashStyles);

            // The collection binding was given AddDashStyle and ClearDashStyles as its add and
            // clear callbacks; disposing it stops that sync.
            this.cleanupOnDrawingChange += () => {
                dashStyleBinding.Dispose();
            };

            // DashingStylePopUp
            DataBinding.DataBinding dashingStylePopUp_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "SelectionDashStyleType", this.dashingStylePopUp, "SelectedItem", DataBindingMode.TwoWay, this.dashStyleMenuItemConverter);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(dashingStylePopUp_binding);
            };

            // CopyStyleButton
            DataBinding.DataBinding copyStyleButton_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "ExactlyOneSelectedObject", this.copyStyleButton, "Enabled", DataBindingMode.OneWay);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(copyStyleButton_binding);
            };

            // PasteStyleButton
            DataBinding.DataBinding pasteStyleButton_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "CanPasteStyle", this.pasteStyleButton, "Enabled", DataBindingMode.OneWay);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(pasteStyleButton_binding);
            };

            // ColorSwatchButtons
            DataBinding.DataBinding lineColorButton_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "SelectionStrokeColor", this.lineColorButton, "Color", DataBindingMode.OneWay, ValueConverters.SKColorToCGColorConverter);

            // The swatch bindings are one-way; edits come back through the color panel and
            // colorPickerAction, not through the binding.
            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(lineColorButton_binding);
            };

            DataBinding.DataBinding fillColorButton_binding = this.dataBindingManager.Bind(this.Drawing.SelectionManager, "SelectionFillColor", this.fillColorButton, "Color", DataBindingMode.OneWay, ValueConverters.SKColorToCGColorConverter);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(fillColorButton_binding);
            };

            // LayersOutlineView
            this.layerViewModelToRowIndexConverter = new LayerViewModelToRowIndexConverter();

            // A new data source and delegate are set on every InitBindings; RemoveDrawingBindings
            // has already detached the previous layers.
            var dataSource = new LayersOutlineViewDataSource();
            this.layersOutlineView.DataSource = dataSource;

            this.layersOutlineView.Delegate = new LayersOutlineViewDelegate();

            var layersBinding = new CollectionBinding<LayerViewModel>(this.dataBindingManager, this.Drawing, "Layers", this.AddLayer, this.ClearLayers);

            this.cleanupOnDrawingChange += () => {
                layersBinding.Dispose();
            };

            DataBinding.DataBinding layersOutlineView_binding = this.dataBindingManager.Bind(this.Drawing, "ActiveLayer", this.layersOutlineView, "SelectedRow", DataBindingMode.TwoWay, this.layerViewModelToRowIndexConverter);

            this.cleanupOnDrawingChange += () => {
                this.dataBindingManager.RemoveBinding(layersOutlineView_binding);
            };

            // Finalize
            this.bindingsHaveBeenInitialized = true;
        }

        private void AddDashStyle(DashStyleType dashStyle)
        {
            // The title is empty; the item shows only the dash image.
            var dashStyleMenuItem = new NSMenuItem("");
            dashStyleMenuItem.Image = (NSImage) ValueConverters.DashStyleTypeToNSImageConverter.Convert(dashStyle);

            this.dashingStylePopUp.Menu.AddItem(dashStyleMenuItem);

            // Registering the item lets the two-way pop-up binding convert between the selected
            // menu item and the dash style.
            this.dashStyleMenuItemConverter.Add(dashStyle, dashStyleMenuItem);
        }

        private void ClearDashStyles()
        {
            this.dashingStylePopUp.Menu.RemoveAllItems();

            this.dashStyleMenuItemConverter.Clear();
        }

        private void AddLayer(LayerViewModel layer)
        {
            LayerViewModelNativeWrapper nativeLayer = ((LayersOutlineViewDataSource) this.layersOutlineView.DataSource).AddLayer(layer);
            layer.PropertyChanged += this.Layer_PropertyChanged;

            // Reloading first lets GetChildIndex find the new wrapper; its index is then stored
            // for the ActiveLayer-to-row conversion.
            this.layersOutlineView.ReloadData();

            this.layerViewModelToRowIndexConverter.Add(layer, (int) this.layersOutlineView.GetChildIndex(nativeLayer));
        }

        private void ClearLayers()
        {
            var dataSource = (LayersOutlineViewDataSource) this.layersOutlineView.DataSource;
            // Handlers must be detached before ClearLayers drops the wrappers, because after that
            // the view models are no longer reachable here.
            foreach (LayerViewModelNativeWrapper nativeLayer in dataSource.Layers) {
                nativeLayer.ViewModel.PropertyChanged -= this.Layer_PropertyChanged;
            }

            dataSource.ClearLayers();
            this.layersOutlineView.ReloadData();

            this.layerViewModelToRowIndexConverter.Clear();
        }

        private void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility changes reach the outline delegate; all other layer property changes
            // are ignored here.
            if (e.PropertyName == "Visible") {
                var layerDelegate = (LayersOutlineViewDelegate) this.layersOutlineView.Delegate;
                var dataSource = (LayersOutlineViewDataSource) this.layersOutlineView.DataSource;

                layerDelegate.VisibilityDidChangeForLayer(dataSource.GetNativeLayer((LayerViewModel) sender));
            }
        }
        
        // Force bindings to refresh visual representation to guarantee that UI is representative of Drawing.
        private void ForceBindingUpdates()
        {
            // Example: if the drawing was clean (false) and one of the self-assignments below
            // marks it dirty, the last line sets it back to false.
            bool wasDirty = this.Drawing.Dirty;

            // DashStyles
            this.Drawing.MainWindowVM.DashStyles.Move(0, 0);

            // Layers
            this.Drawing.Layers.Move(0, 0);
            // Reassigned after the Layers nudge, so the row-index converter already holds every
            // layer when ActiveLayer is converted to a selected row.
            this.Drawing.ActiveLayer = this.Drawing.ActiveLayer;

            // SelectionManager
            this.Drawing.SelectionManager.ManuallyFireSelectionChangedEvent();

            // Zoom Menu
            this.Drawing.Camera.Scale = this.Drawing.Camera.Scale;

            // Restore Drawing's Dirty property in case it changed while we were refreshing
            this.Drawing.Dirty = wasDirty;
        }

        private void ShowColorPanel(ColorSwatchButton sender)
        {
            // Example: clicking the fill swatch sets this to false, so the next colorPickerAction
            // writes SelectionFillColor.
            this.pickingLineColor = sender == this.lineColorButton;

            NSColorPanel colorPanel = NSColorPanel.SharedColorPanel;
            // The panel opens on the swatch's current color.
            colorPanel.Color = NSColor.FromCGColor(sender.Color);
            colorPanel.SetTarget(this);
            colorPanel.SetAction(new ObjCRuntime.Selector("colorPickerAction:"));
            colorPanel.ShowsAlpha = true;
            colorPanel.OrderFront(this);
        }

        #endregion

        #region Actions

        [Export("colorPickerAction:")]
        private void colorPickerAction(NSColorPanel panel)
        {
            // Converts the panel's CGColor back to an SKColor with the same converter the swatch
            // bindings use.
            SKColor newColor = (SKColor) ValueConverters.SKColorToCGColorConverter.ConvertBack(panel.Color.CGColor);
            
            if (this.pickingLineColor) {
                this.Drawing.SelectionManager.SelectionStrokeColor = newColor;
            } else {
                this.Drawing.SelectionManager.SelectionFillColor = newColor;
            }
        }

        partial void AddLayerButtonClick(NSButton sender)
        {
            this.Drawing.AddLayer();
        }

        partial void AlignBottomButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.Bottom);
        }

        partial void AlignHorizontalCenterButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.HorizontalCenter);
        }

        partial void AlignLeftButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.Left);
        }

        partial void AlignRightButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.Right);
        }

        partial void AlignTopButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.Top);
        }

        partial void AlignVerticalCenterButtonClick(FlatImageButton sender)
        {
            this.Drawing.AlignSelection(AlignType.VerticalCenter);
        }

        partial void BringToTopButtonClick(FlatImageButton sender)
        {
            this.Drawing.ArrangeSelection(ArrangeAction.BringToTop);
        }

        partial void CopyStyleButtonClick(NSButton sender)
        {
            this.Drawing.SelectionManager.CopyObjectStyle();
        }

        partial void DistributeHorizontallyButtonClick(FlatImageButton sender)
        {
            this.Drawing.DistributeSelection(DistributeAction.Horizontal);
        }

        partial void DistributeVerticallyButtonClick(FlatImageButton sender)
        {
            this.Drawing.DistributeSelection(DistributeAction.Vertical);
        }

        partial void FillColorButtonClick(ColorSwatchButton sender)
        {
            this.ShowColorPanel(sender);
        }

        partial void FlipHorizontallyButtonClick(FlatImageButton sender)
        {
            this.Drawing.SelectionManager.MirrorSelection(true);
        }

        partial void FlipVerticallyButtonClick(FlatImageButton sender)
        {
            this.Drawing.SelectionManager.MirrorSelection(false);
        }

        partial void LineColorButtonClick(ColorSwatchButton sender)
        {
            this.ShowColorPanel(sender);
        }

        partial void LowerButtonClick(FlatImageButton sender)
        {
            this.Drawing.ArrangeSelection(ArrangeAction.MoveBackward);
        }

        partial void MoveLayerDownButtonClick(NSButton sender)
        {
            // With no row selected, SelectedRow is -1 and ItemAtRow returns null, so the null
            // check skips the move.
            var layer = (LayerViewModelNativeWrapper) this.layersOutlineView.ItemAtRow(this.layersOutlineView.SelectedRow);

            if (layer != null) {
                this.Drawing.MoveLayerDown(layer.ViewModel);
            }
        }

        partial void MoveLayerUpButtonClick(NSButton sender)
        {
            var layer = (LayerViewModelNativeWrapper) this.layersOutlineView.ItemAtRow(this.layersOutlineView.SelectedRow);

            if (layer != null) {
                this.Drawing.MoveLayerUp(layer.ViewModel);
            }
        }

        partial void PasteStyleButtonClick(NSButton sender)
        {
            this.Drawing.SelectionManager.PasteStyleToObjects();
        }

        partial void RaiseButtonClick(FlatImageButton sender)
        {
            this.Drawing.ArrangeSelection(ArrangeAction.MoveForward);
        }

        partial void RecenterAlignButtonClick(NSButton sender)
        {
            this.Drawing.RepeatLastAlignOperation();
        }

        partial void RemoveLayerButtonClick(NSButton sender)
        {
            // Removes the drawing's active layer, which the two-way ActiveLayer binding keeps
            // matched to the outline's selected row.
            this.Drawing.RemoveActiveLayer();
        }

        partial void Rotate90CCWButtonClick(FlatImageButton sender)
        {
            // -90 here and +90 in Rotate90CWButton are the only angles this panel sends.
            this.Drawing.SelectionManager.RotateSelection(-90.0f);
        }

        partial void Rotate90CWButton(FlatImageButton sender)
        {
            this.Drawing.SelectionManager.RotateSelection(90.0f);
        }

        partial void SendToBottomButtonClick(FlatImageButton sender)
        {
            this.Drawing.ArrangeSelection(ArrangeAction.SendToBack);
        }

        #endregion
    }
}
