/*
 * Shows one prefab category as a grid of 60 by 60 cells and keeps the grid in step with the
 * category's view model. A CollectionBinding feeds the view model's Prefabs into the data source's
 * list through AddPrefab and ClearPrefabs, and each call is followed by a reload. Search never
 * removes entries; instead the delegate gives non-matching items zero size, so grid indices always
 * match positions in that list. The delegate also handles selection, dragging and file imports.
 * Selection flows through SelectedPrefabIndex to the view model and the SelectionChanged event.
 * Dragging places the prefab on the app's clipboard, and imports go to the parent library.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using VectorEditor.Core;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.Views;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("PrefabCategoryViewController")]
    public class PrefabCategoryViewController : NSViewController
    {
        /// <summary>
        /// Raised after every change to SelectedPrefabIndex, including clearing it to -1.
        /// </summary>
        public event Action SelectionChanged;

        private DataBindingManager dataBindingManager;
        /// <summary>
        /// Set once InitializeBindings has run. ViewDidLoad checks it before binding.
        /// </summary>
        private bool bindingsHaveBeenInitialized;

        private PrefabCategoryViewModel viewModel;
        public PrefabCategoryViewModel ViewModel
        {
            get => viewModel;
            // Before the view loads, the value is only stored and ViewDidLoad binds it later.
            // After the view loads, the value is bound straight away.
            set
            {
                viewModel = value;
                if (ViewLoaded)
                {
                    InitializeBindings();
                    ForceBindingUpdates();
                }
            }
        }

        private PrefabCategoryCollectionViewDataSource dataSource;

        private PrefabViewModel selectedPrefab;

        private int selectedPrefabIndex;

        /// <summary>
        /// A negative value means no selection. Any other value indexes DataSource.Prefabs and must
        /// be below its count. The chosen prefab, or null, is passed to the view model before
        /// listeners are notified.
        /// </summary>
        public int SelectedPrefabIndex
        {
            get => selectedPrefabIndex;
            set
            {
                selectedPrefabIndex = value;
                if (value >= 0)
                {
                    selectedPrefab = dataSource.Prefabs[value];
                }
                else
                {
                    selectedPrefab = null;
                }

                viewModel.SelectedPrefab = selectedPrefab;

                SelectionChanged?.Invoke();
            }
        }

        private string searchText;

        public string SearchText
        {
            get => searchText;
            // Reloading makes the delegate recompute every item size against the new text, which
            // is how filtering takes effect.
            set
            {
                searchText = value;

                collectionView.ReloadData();
            }
        }

        /// <summary>
        /// Passed to the data source when the view loads, and used by the delegate to import
        /// dropped files.
        /// </summary>
        public PrefabLibraryViewModel ParentLibraryViewModel { get; set; }

        public PrefabCategoryCollectionViewDataSource DataSource => dataSource;

        public PrefabCategoryViewController(IntPtr handle) : base(handle) { Initialize(); }
        [Export("initWithCoder:")]
        public PrefabCategoryViewController(NSCoder coder) : base(coder) { Initialize(); }
        private void Initialize()
        {
            dataBindingManager = new DataBindingManager();

            bindingsHaveBeenInitialized = false;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            //Initialize the collection view to use the prefab item for its cells.
            collectionView.RegisterClassForItem(typeof(PrefabItemController), "PrefabCell");

            //Initialize the CollectionView's layout
            NSCollectionViewFlowLayout layout = new NSCollectionViewFlowLayout()
            {
                ItemSize = new CGSize(60, 60),
                SectionInset = new NSEdgeInsets(10, 10, 10, 10),
                MinimumInteritemSpacing = 0,
                MinimumLineSpacing = 0,
            };
            collectionView.WantsLayer = true;
            collectionView.CollectionViewLayout = layout;

            //Initialize the View's delegate and datasource
            collectionView.Delegate = new PrefabCategoryCollectionViewDelegate(this);

            //Initialize the CollectionViewDataSource
            dataSource = new PrefabCategoryCollectionViewDataSource(collectionView, ParentLibraryViewModel);

            // Binding waits until this point when ViewModel was set before the view loaded,
            // because AddPrefab and ClearPrefabs need both the data source and the collection
            // view.
            if (!bindingsHaveBeenInitialized && viewModel != null)
            {
                InitializeBindings();

                ForceBindingUpdates();
            }
        }

        private void InitializeBindings()
        {
            new CollectionBinding<PrefabViewModel>(
                dataBindingManager,
                viewModel,
                nameof(viewModel.Prefabs),
                AddPrefab,
                ClearPrefabs);

            bindingsHaveBeenInitialized = true;
        }

        /// <summary>
        /// Appends to the end of the data source list and reloads the whole grid.
        /// </summary>
        private void AddPrefab(PrefabViewModel obj)
        {
            dataSource.Prefabs.Add(obj);
            collectionView.ReloadData();
        }

        private void ClearPrefabs()
        {
            dataSource.Prefabs.Clear();
            collectionView.ReloadData();
        }

        /// <summary>
        /// Moving the first item onto itself leaves the order unchanged but raises a change
        /// notification for the binding. Move would throw on an empty collection, which is why the
        /// count is checked.
        /// </summary>
        private void ForceBindingUpdates()
        {
            if (viewModel.Prefabs.Count > 0)
            {
                viewModel.Prefabs.Move(0, 0);
            }
        }

        #region OUTLETS

        [Outlet]
        NSCollectionView collectionView { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (collectionView != null)
            {
                collectionView.Dispose();
                collectionView = null;
            }
        }

        #endregion OUTLETS
    }

    /// <summary>
    /// Serves the grid from its own Prefabs list in a single section. The item count includes items
    /// hidden by search, because hiding is done through item size.
    /// </summary>
    [Register("PrefabCategoryCollectionViewDataSource")]
    public class PrefabCategoryCollectionViewDataSource : NSCollectionViewDataSource
    {
        private PrefabLibraryViewModel parentLibraryVM;

        public NSCollectionView ParentCollectionView { get; set; }

        public List<PrefabViewModel> Prefabs = new List<PrefabViewModel>();

        public PrefabCategoryCollectionViewDataSource(NSCollectionView parent, PrefabLibraryViewModel libraryVm)
        {
            ParentCollectionView = parent;
            // The data source registers itself on the collection view it is given.
            parent.DataSource = this;

            parentLibraryVM = libraryVm;
        }

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            // The cast relies on PrefabItemController having been registered for "PrefabCell" in
            // ViewDidLoad.
            PrefabItemController item = (PrefabItemController)collectionView.MakeItem("PrefabCell", indexPath);

            //Set the view model
            item.ViewModel = Prefabs[(int)indexPath.Item];

            //Set the tooltip
            item.View.ToolTip = item.ViewModel.FilenameWithoutExtension;

            return item;
        }

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return Prefabs.Count;
        }
    }

    /// <summary>
    /// Handles sizing, selection and dragging of grid items for the category view controller,
    /// reading prefabs from its data source by index.
    /// </summary>
    [Register("PrefabCategoryCollectionViewDelegate")]
    public class PrefabCategoryCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
    {
        public PrefabCategoryViewController ParentViewController { get; }

        public PrefabCategoryCollectionViewDelegate(PrefabCategoryViewController parent)
        {
            ParentViewController = parent;
        }

        /// <summary>
        /// Matching ignores case and finds the search text anywhere in the file name. With "tree",
        /// "PineTree" gets the layout's 60 by 60 size, while "Rock" gets 0 by 0 and disappears.
        /// Empty or null search text shows every item.
        /// </summary>
        public override CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath)
        {
            int index = (int)indexPath.Item;
            PrefabViewModel item = ParentViewController.DataSource.Prefabs[index];

            if (string.IsNullOrEmpty(ParentViewController.SearchText) || item.FilenameWithoutExtension.IndexOf(ParentViewController.SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ((NSCollectionViewFlowLayout)collectionViewLayout).ItemSize;
            }
            else
            {
                return new CGSize(0, 0);
            }
        }

        public override bool CanDragItems(NSCollectionView collectionView, NSIndexSet indexes, NSEvent evt)
        {
            return true;
        }

        /// <summary>
        /// The prefab itself travels through the app's clipboard service, and the cast requires
        /// that service to be the Mac SystemClipboard. The system pasteboard item carries only the
        /// type identifier, stored as both the type and the value.
        /// </summary>
        public override INSPasteboardWriting PasteboardWriterForItem(NSCollectionView collectionView, nuint index)
        {
            PrefabViewModel prefab = ParentViewController.DataSource.Prefabs[(int)index];

            //Put the prefab into the in-app pasteboard
            ((SystemClipboard)GlobalServices.SystemClipboard).SetPrefabDragData(prefab);

            //Do for the system clipboard as well
            // For now, only support the native file format.
            NSPasteboardItem nativeFormat = new NSPasteboardItem();
            nativeFormat.SetStringForType(PrefabItemController.NSPasteboardTypeID, PrefabItemController.NSPasteboardTypeID); //Set the primary data format
            return nativeFormat;
        }

        #region LifeTime Methods

        /// <summary>
        /// Only one index path is read from the set, so a multi-selection reports just one item.
        /// </summary>
        public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
        {
            int index = (int)indexPaths.ToArray<NSIndexPath>()[0].Item;

            ParentViewController.SelectedPrefabIndex = index;
        }

        /// <summary>
        /// Any deselection clears the selection index to -1.
        /// </summary>
        public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
        {
            ParentViewController.SelectedPrefabIndex = -1;
        }

        #endregion

        public void TryImportNewPrefabsFromFiles(string[] paths)
        {
            TryDropPathsHelperAsync(paths);
        }

        /// <summary>
        /// Async void, so callers return before the import finishes. A false result from the
        /// library shows one warning for the whole batch of files.
        /// </summary>
        private async void TryDropPathsHelperAsync(string[] paths)
        {
            if (!(await ParentViewController.ParentLibraryViewModel.FileDropAsync(paths)))
            {
                GlobalServices.DialogOpener.ShowWarningDialog("One or more files failed to import as prefabs.");
            }
        }
    }
}
