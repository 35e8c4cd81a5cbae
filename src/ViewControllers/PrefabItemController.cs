/*
 * Controller for one cell of the prefab grid. Setting its view model hands the prefab's object to
 * the drawing view. Selection switches the background between the selected-control colour and
 * clear. The cell's context menu forwards edit, duplicate and delete to the library view model,
 * which it reaches through the prefab's category. Each menu item it validates is enabled only when
 * a prefab is set and that prefab allows editing.
 */
using System;
using AppKit;
using Foundation;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.Views;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("PrefabItemController")]
    public class PrefabItemController : NSCollectionViewItem
    {
        /// <summary>
        /// Computed once from the bundle identifier. The category delegate writes it as both the
        /// pasteboard type and that type's value.
        /// </summary>
        public static readonly string NSPasteboardTypeID = NSBundle.MainBundle.BundleIdentifier + ".PrefabData"; //Define the pasteboard type id

        private PrefabViewModel viewModel;
        public PrefabViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;

                // A null value leaves the drawing view showing the previous prefab.
                if (viewModel != null)
                {
                    drawingView.ViewModel = viewModel.PrefabObj;
                }
            }
        }

        /// <summary>
        /// This represents the background to highlight the cell upon selection.
        /// </summary>
        public NSColor BackgroundColor
        {
            get => backgroundBox.FillColor;
            set { backgroundBox.FillColor = value; }
        }

        /// <summary>
        /// Overridden so that the background highlight follows selection: the system
        /// selected-control colour when selected, and clear otherwise.
        /// </summary>
        public override bool Selected
        {
            get => base.Selected;
            set
            {
                base.Selected = value;

                if (value)
                {
                    BackgroundColor = NSColor.SelectedControl;
                }
                else
                {
                    BackgroundColor = NSColor.Clear;
                }
            }
        }

        /// <summary>
        /// Hides the base View with a typed one; the cast requires the nib's view to be a
        /// PrefabItem.
        /// </summary>
        public new PrefabItem View => (PrefabItem)base.View;

        public NSMenu Menu => View.Menu;
        public NSMenuItem EditPrefabMenuItem => editPrefabMenuItem;
        public NSMenuItem DuplicatePrefabMenuItem => duplicatePrefabMenuItem;
        public NSMenuItem DeletePrefabMenuItem => deletePrefabMenuItem;

        public PrefabItemController(IntPtr handle) : base(handle) { Initialize(); }
        [Export("initWithCoder:")]
        public PrefabItemController(NSCoder coder) : base(coder) { Initialize(); }

        /// <summary>
        /// Loads the "PrefabItem" nib from the main bundle.
        /// </summary>
        public PrefabItemController() : base(nibName: "PrefabItem", bundle: NSBundle.MainBundle) { Initialize(); }
        public PrefabItemController(string nibName, NSBundle nibBundle) : base(nibName, nibBundle) { Initialize(); }

        private void Initialize()
        {
        }

        #region OUTLETS

        [Outlet]
        private NSBox backgroundBox { get; set; }

        [Outlet]
        private NSMenuItem deletePrefabMenuItem { get; set; }

        [Outlet]
        private SimpleDrawingView drawingView { get; set; }

        [Outlet]
        private NSMenuItem duplicatePrefabMenuItem { get; set; }

        [Outlet]
        private NSMenuItem editPrefabMenuItem { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears its reference.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (backgroundBox != null)
            {
                backgroundBox.Dispose();
                backgroundBox = null;
            }

            if (deletePrefabMenuItem != null)
            {
                deletePrefabMenuItem.Dispose();
                deletePrefabMenuItem = null;
            }

            if (drawingView != null)
            {
                drawingView.Dispose();
                drawingView = null;
            }

            if (duplicatePrefabMenuItem != null)
            {
                duplicatePrefabMenuItem.Dispose();
                duplicatePrefabMenuItem = null;
            }

            if (editPrefabMenuItem != null)
            {
                editPrefabMenuItem.Dispose();
                editPrefabMenuItem = null;
            }
        }

        #endregion OUTLETS

        #region Menu Validation

        /// <summary>
        /// AppKit asks this for each menu item that targets this controller, and every item gets
        /// the same answer.
        /// </summary>
        [Export("validateMenuItem:")]
        private bool ValidateMenuItem(NSObject sender)
        {
            if (viewModel != null && viewModel.CanEdit)
            {
                return true;
            }

            return false;
        }

        [Action("deletePrefabMenuItemAction:")]
        private void deletePrefabMenuItemAction(NSMenuItem sender)
        {
            // Because of the null checks, clicking does nothing for a prefab that has no category
            // or no library.
            if (viewModel?.Category?.ParentLibraryViewModel != null)
            {
                viewModel.Category.ParentLibraryViewModel.DeletePrefab(viewModel);
            }
        }

        [Action("duplicatePrefabMenuItemAction:")]
        private void duplicatePrefabMenuItemAction(NSMenuItem sender)
        {
            if (viewModel?.Category?.ParentLibraryViewModel != null)
            {
                // The returned task is not awaited, so the handler returns at once.
                viewModel.Category.ParentLibraryViewModel.DuplicatePrefabAsync(viewModel);
            }
        }

        [Action("editPrefabMenuItemAction:")]
        private void editPrefabMenuItemAction(NSMenuItem sender)
        {
            if (viewModel?.Category?.ParentLibraryViewModel != null)
            {
                // Hands the prefab to the library's edit callback, which decides how editing
                // happens.
                viewModel.Category.ParentLibraryViewModel.EditPrefabCallback(viewModel);
            }
        }

        #endregion Menu Validation
    }
}
