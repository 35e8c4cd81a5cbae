/*
 * Drives an export dialog by binding its controls to an ExportDrawingViewModel through a
 * DataBindingManager. Assigning ViewModel creates the bindings, and each binding adds its own
 * removal to a shared cleanup delegate; several properties are then re-set so the controls show
 * current values. The format pop-up's menu items and the converter's type-to-item map are filled
 * together, which lets the pop-up selection bind to the view model's format. When the view is
 * about to disappear, the tab handler is unhooked, the bindings are removed and the manager is
 * disposed. The buttons hand cancel and export to the view model.
 */
using System;
using AppKit;
using Foundation;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Mac.Views;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.ViewControllers {
    using DataBinding = VectorEditor.Mac.DataBinding.DataBinding;
    
	[Register ("ExportDrawingViewController")]
    public class ExportDrawingViewController : NSViewController {

		#region Private variables

		/// <summary>
		/// Set only through ViewModel, whose setter also builds the bindings.
		/// </summary>
		private ExportDrawingViewModel viewModel;
        /// <summary>
        /// Created in Initialize and disposed in ViewWillDisappear.
        /// </summary>
        private DataBindingManager dataBindingManager;
        /// <summary>
        /// Gains one removal action per binding in InitBindings and is run in ViewWillDisappear.
        /// </summary>
        private Action cleanupOnDisappear;
        /// <summary>
        /// Holds the pairing of format values and pop-up menu items; AddExportType and
        /// ClearExportTypes keep it matching the menu.
        /// </summary>
        private ExportFormatTypeToMenuItemConverter exportFormatTypeToMenuItemConverter;

		#endregion

		#region Public variables

		public ExportDrawingViewModel ViewModel {
            get { return viewModel;  }
            // InitBindings reads the outlets, so they must already be connected when a view model
            // is assigned. Assigning again binds again and appends another set of cleanup actions.
            set {
                viewModel = value;
                InitBindings();
                // Runs after InitBindings so the re-set values reach controls that are already
                // bound.
                ForceBindingUpdates();
            }
        }

        /// <summary>
        /// Hides the base View with the typed ExportDrawingView; the cast throws if the loaded view
        /// is of another type.
        /// </summary>
        public new ExportDrawingView View {
            get { return (ExportDrawingView)base.View; }
        }

		#endregion

		#region Constructors

		// Called when created from unmanaged code
		public ExportDrawingViewController(IntPtr handle) : base(handle) {
            Initialize();
		}

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ExportDrawingViewController(NSCoder coder) : base(coder) {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ExportDrawingViewController() : base("ExportDrawingView", NSBundle.MainBundle) {
            Initialize();
        }

        void Initialize()
        {
            // Created in every constructor path, so the manager and converter exist before
            // ViewDidLoad or a ViewModel assignment uses them.
            dataBindingManager = new DataBindingManager();
            exportFormatTypeToMenuItemConverter = new ExportFormatTypeToMenuItemConverter();
    	}

		#endregion

        #region Public methods

		public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            //Add export types to popup button
            AddExportType(ExportDrawingViewModel.ExportFormatType.Png);
            // Menu order follows the calls: PNG first, then PDF.
            AddExportType(ExportDrawingViewModel.ExportFormatType.Pdf);

            // The watermark note stays visible only for unregistered copies.
            if (GlobalServices.LicenseManager.IsRegistered)
            {
                watermarkNoteLabel.Hidden = true;
            }
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();    
            // Unhooked here because InitBindings hooks it on each view model assignment.
            exportModeTabView.DidSelect -= ExportModeTabView_DidSelect;
            // Bindings are removed one by one before the manager is disposed. The null-conditional
            // call covers a view that disappears before any view model was set.
            cleanupOnDisappear?.Invoke();
            dataBindingManager.Dispose();
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Populate the popup button menu
        /// </summary>
        /// <param name="type"></param>
        void AddExportType(ExportDrawingViewModel.ExportFormatType type)
        {
            string title = "";
            // Any type other than Pdf is titled PNG.
            if (type == ExportDrawingViewModel.ExportFormatType.Pdf)
            {
                title = "PDF";
            }
            else
            {
                title = "PNG";
            }

            NSMenuItem newItem = new NSMenuItem(title);
            // Items are appended, so calling this again without ClearExportTypes adds duplicate
            // menu entries.
            exportFormatPopUpButton.Menu.AddItem(newItem);

            // Registers the item so the two-way format binding can turn a menu selection into a
            // format value and back.
            exportFormatTypeToMenuItemConverter.Add(type, newItem);
        }

        void ClearExportTypes()
        {
            // Menu and converter are cleared together so no mapping points at a removed item.
            exportFormatPopUpButton.Menu.RemoveAllItems();
            exportFormatTypeToMenuItemConverter.Clear();
        }

        void InitBindings()
        {
            //Output image width
            DataBinding outputWidth_binding = dataBindingManager.Bind(viewModel, "OutputImageWidth", outputSizeWidthTextField, "IntValue", DataBindingMode.TwoWay);
            // Each lambda captures its own binding, so running the delegate removes exactly the
            // bindings made here.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(outputWidth_binding); };

            //Output image height
            DataBinding outputHeight_binding = dataBindingManager.Bind(viewModel, "OutputImageHeight", outputSizeHeightTextField, "IntValue", DataBindingMode.TwoWay);
            // Width and height bind separately, both as integers through IntValue.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(outputHeight_binding); };


            //Outside padding amount for entire drawing
            DataBinding drawingPadding_binding = dataBindingManager.Bind(viewModel, "OutsidePadding", drawingOutsidePaddingTextField, "IntValue", DataBindingMode.TwoWay);
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(drawingPadding_binding); };

            //Outside padding toggle for entire drawing
            DataBinding drawingUsePadding_binding = dataBindingManager.Bind(
                viewModel, 
                "ApplyOutsidePadding", 
                drawingOutsidePaddingCheckbox, 
                "State",
                DataBindingMode.TwoWay, 
                ValueConverters.BooleanToButtonStateConverter
            );
            // BooleanToButtonStateConverter turns the bool property into the checkbox's State and
            // back.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(drawingUsePadding_binding); };

    
            //Outside padding amount for current view
            DataBinding currentViewPadding_binding = dataBindingManager.Bind(viewModel, "OutsidePadding", currentViewOutsidePaddingTextField, "IntValue", DataBindingMode.TwoWay);
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(currentViewPadding_binding); };

            //Outside padding toggle for current view
            DataBinding currentViewUsePadding_binding = dataBindingManager.Bind(
                viewModel, 
                "ApplyOutsidePadding", 
                currentViewOutsidePaddingCheckbox, 
                "State",
                DataBindingMode.TwoWay, 
                ValueConverters.BooleanToButtonStateConverter
            );
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(currentViewUsePadding_binding); };

            //Selected objects only
            DataBinding selectedOnly_binding = dataBindingManager.Bind(viewModel, "SelectedObjectsOnly", selectedObjectsOnlyCheckbox, "State", DataBindingMode.TwoWay, ValueConverters.BooleanToButtonStateConverter);
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(selectedOnly_binding); };

            //Select region
            DataBinding selectedRegion_binding = dataBindingManager.Bind(viewModel, "SelectedRegionString", selectRegionLabel, "StringValue", DataBindingMode.OneWay);
            // One-way, so the label only displays the view model's region text.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(selectedRegion_binding); };

  
            //Preview Image in the bottom left corner
            DataBinding previewImage_binding = dataBindingManager.Bind(viewModel, "PreviewImage", previewImageView, "Image", DataBindingMode.OneWay, ValueConverters.SKImageToNSImageConverter);
            // Also one-way; the converter turns the view model's SkiaSharp image into an NSImage
            // for the image view.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(previewImage_binding); };

            //Popup button for export format
            DataBinding formatPopUpButton_binding = dataBindingManager.Bind(viewModel, "ExportFormat", exportFormatPopUpButton, "SelectedItem", DataBindingMode.TwoWay, exportFormatTypeToMenuItemConverter);
            // Two-way through the format converter, which knows only the items AddExportType
            // registered in ViewDidLoad.
            cleanupOnDisappear += () => { dataBindingManager.RemoveBinding(formatPopUpButton_binding); };

            //Setup tabview export mode switch
            exportModeTabView.DidSelect += ExportModeTabView_DidSelect;
		}

        /// <summary>
        /// Occurs when user changes the tabview in the export options
        /// </summary>
        void ExportModeTabView_DidSelect(object sender, NSTabViewItemEventArgs e)
        {
            // Matching lower-cased labels makes case irrelevant: "Current View" becomes "current
            // view" and selects CurrentView. Any unmatched label, including an empty one, selects
            // Drawing.
            switch (e.Item.Label.ToLowerInvariant())
            {
                case "current view":
                    // No binding covers the tab view, so this handler is what keeps ExportMode in
                    // step with the selected tab.
                    viewModel.ExportMode = ExportDrawingViewModel.ExportModeType.CurrentView;
                    break;

                case "select region":
                    viewModel.ExportMode = ExportDrawingViewModel.ExportModeType.Region;
                    break;

                default:
                    viewModel.ExportMode = ExportDrawingViewModel.ExportModeType.Drawing;
                    break;
            }
        }

        /// <summary>
        /// Some user interface elements do not correctly update using non-MVVM bindings.
        /// "Select Region" in particular is problematic.
        /// This method changes all bound values to a value of itself, which pokes the property changed events to update the UI.
        /// </summary>
        void ForceBindingUpdates()
        {
            viewModel.OutputImageWidth = viewModel.OutputImageWidth;
            viewModel.OutsidePadding = viewModel.OutsidePadding;
            viewModel.ApplyOutsidePadding = viewModel.ApplyOutsidePadding;
            viewModel.SelectedObjectsOnly = viewModel.SelectedObjectsOnly;
        }

        [Action("CancelButtonClick:")]
        void CancelButtonClick(NSButton sender) {
            // Cancel and export are handled entirely by the view model's methods.
            viewModel.Cancel();
        }

        [Action("ExportButtonClick:")]
        void ExportButtonClick(NSButton sender) {
            viewModel.Export();
        }
    #endregion

        #region Outlets

        [Outlet]
        NSButton closeAfterExportCheckbox { get; set; }

        [Outlet]
        NSButton currentViewOutsidePaddingCheckbox { get; set; }

        [Outlet]
        NSTextField currentViewOutsidePaddingTextField { get; set; }

        [Outlet]
        NSButton drawingOutsidePaddingCheckbox { get; set; }

        [Outlet]
        NSTextField drawingOutsidePaddingTextField { get; set; }

        [Outlet]
        NSPopUpButton exportFormatPopUpButton { get; set; }

        [Outlet]
        NSTabView exportModeTabView { get; set; }

        [Outlet]
        NSTextField outputSizeHeightTextField { get; set; }

        [Outlet]
        NSTextField outputSizeWidthTextField { get; set; }

        [Outlet]
        NSImageView previewImageView { get; set; }

        [Outlet]
        NSButton selectedObjectsOnlyCheckbox { get; set; }

        [Outlet]
        NSTextField selectRegionLabel { get; set; }

        [Outlet]
        NSTextField watermarkNoteLabel { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference; the null checks let a second
        /// call skip outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (exportModeTabView != null) {
                exportModeTabView.Dispose();
                exportModeTabView = null;
            }

            if (previewImageView != null) {
                previewImageView.Dispose();
                previewImageView = null;
            }

            if (drawingOutsidePaddingCheckbox != null) {
                drawingOutsidePaddingCheckbox.Dispose();
                drawingOutsidePaddingCheckbox = null;
            }

            if (drawingOutsidePaddingTextField != null) {
                drawingOutsidePaddingTextField.Dispose();
                drawingOutsidePaddingTextField = null;
            }

            if (currentViewOutsidePaddingCheckbox != null) {
                currentViewOutsidePaddingCheckbox.Dispose();
                currentViewOutsidePaddingCheckbox = null;
            }

            if (currentViewOutsidePaddingTextField != null) {
                currentViewOutsidePaddingTextField.Dispose();
                currentViewOutsidePaddingTextField = null;
            }

            if (selectRegionLabel != null) {
                selectRegionLabel.Dispose();
                selectRegionLabel = null;
            }

            if (outputSizeWidthTextField != null) {
                outputSizeWidthTextField.Dispose();
                outputSizeWidthTextField = null;
            }

            if (outputSizeHeightTextField != null) {
                outputSizeHeightTextField.Dispose();
                outputSizeHeightTextField = null;
            }

            if (watermarkNoteLabel != null) {
                watermarkNoteLabel.Dispose();
                watermarkNoteLabel = null;
            }

            if (selectedObjectsOnlyCheckbox != null) {
                selectedObjectsOnlyCheckbox.Dispose();
                selectedObjectsOnlyCheckbox = null;
            }

            if (closeAfterExportCheckbox != null) {
                closeAfterExportCheckbox.Dispose();
                closeAfterExportCheckbox = null;
            }

            if (exportFormatPopUpButton != null) {
                exportFormatPopUpButton.Dispose();
                exportFormatPopUpButton = null;
            }
        }

        #endregion
    }
}
