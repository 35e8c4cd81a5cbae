/*
 * Hosts the prefab library: category tabs, a search field, add, delete and refresh buttons, a
 * rename field and a trial counter. A DataBindingManager ties the controls to
 * PrefabLibraryViewModel and the license limits, with bindings built once, by ViewDidLoad or the
 * ViewModel setter, whichever runs last. A CollectionBinding rebuilds the tabs from
 * PrefabsByCategory, and a category-to-tab map keeps tab selection and SelectedCategory in step.
 * Each category change tears down and rebuilds the per-category bindings, and each prefab
 * selection change resizes the tab view and refreshes the rename field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using Foundation;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.Controls;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("PrefabLibraryViewController")]
    public class PrefabLibraryViewController : NSViewController
    {
        IntToPrefabsRemainingStringConverter intToPrefabsRemainingStringConverter;
        CategoryToNSTabViewItemConverter categoryToNSTabViewItemConverter;
        /// <summary>
        /// Owns every binding this controller makes; per-category bindings are also removed through
        /// it.
        /// </summary>
        DataBindingManager dataBindingManager;
        /// <summary>
        /// Multicast delegate that collects one removal per per-category binding; it is invoked and
        /// reset on each category change.
        /// </summary>
        Action cleanupOnCategoryChange;
        /// <summary>
        /// Guards InitializeBindings, which both ViewDidLoad and the ViewModel setter can reach and
        /// which adds event handlers that must not be added twice.
        /// </summary>
        bool bindingsHaveBeenInitialized;

        // We store a reference to the view model here for auto data binding
        PrefabLibraryViewModel viewModel;
        /// <summary>
        /// Assigning this moves the PropertyChanged handler to the new view model, builds the
        /// bindings if the view is already loaded, and starts a background reload on every
        /// assignment.
        /// </summary>
        public PrefabLibraryViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // The handler moves from an earlier view model to this one, so it is never added
                // twice.
                if (viewModel != null)
                {
                    viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                }
                viewModel = value;
                viewModel.PropertyChanged += ViewModel_PropertyChanged;

                // If the view is not loaded yet, ViewDidLoad does this step instead, once the
                // outlets exist.
                if (ViewLoaded && !bindingsHaveBeenInitialized)
                {
                    InitializeBindings();
                    ForceBindingUpdates();
                }

                viewModel.StartReloadInBackground();
            }
        }

        public PrefabLibraryViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public PrefabLibraryViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            dataBindingManager = new DataBindingManager();
            bindingsHaveBeenInitialized = false;
            intToPrefabsRemainingStringConverter = new IntToPrefabsRemainingStringConverter();
        }

        /// <summary>
        /// Bottom constant taken from the storyboard in ViewDidLoad and restored whenever the
        /// selected prefab can be edited.
        /// </summary>
        float origTabViewBottomConstraint;
        /// <summary>
        /// Bottom constant used while the rename field is hidden; it is applied at load because no
        /// prefab is selected yet.
        /// </summary>
        const float tabViewBottomConstraintForNonEditable = 48f;
        /// <summary>
        /// Top constant used for registered copies, where the trial counter label is hidden.
        /// </summary>
        const float tabViewTopConstraintForRegistered = 50f;

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Read before it is overwritten, so the storyboard value stays available for editable
            // prefabs.
            origTabViewBottomConstraint = (float)tabViewBottomConstraint.Constant;
            tabViewBottomConstraint.Constant = tabViewBottomConstraintForNonEditable;

            if (!bindingsHaveBeenInitialized && viewModel != null)
            {
                InitializeBindings();
                ForceBindingUpdates();
            }

            // Registration is checked only here, so a later change in license state does not move
            // the label or the constraint in this code.
            if (GlobalServices.LicenseManager.IsRegistered)
            {
                prefabsRemainingLabel.Hidden = true;
                tabViewTopConstraint.Constant = tabViewTopConstraintForRegistered;
            }
        }

        const string PrefabCategoryViewControllerIdentifier = "PrefabCategoryViewController";
        /// <summary>
        /// Each tab gets its own PrefabCategoryViewController from the "Main" storyboard, holding
        /// the category and this library's view model. The tab keeps that controller, so
        /// searchFieldAction can reach it later.
        /// </summary>
        NSTabViewItem CreateTabForCategory(PrefabCategoryViewModel catVm)
        {
            NSTabViewItem nsTab = new NSTabViewItem();
            var viewController = (PrefabCategoryViewController)NSStoryboard.FromName("Main", null).
                                 InstantiateControllerWithIdentifier(PrefabCategoryViewControllerIdentifier);
            viewController.ViewModel = catVm;
            viewController.ParentLibraryViewModel = viewModel;
            nsTab.View = viewController.View;
            nsTab.ViewController = viewController;
            nsTab.Label = catVm.CategoryName;

            return nsTab;
        }

        void InitializeBindings()
        {
            // The trial counter is bound to the global license limits view model, not to
            // viewModel.
            dataBindingManager.Bind(GlobalServices.LicenseManager.ApplicationLicenseLimits.ViewModel,
                                    "NumberPrefabsRemaining",
                                    prefabsRemainingLabel,
                                    "StringValue",
                                    DataBindingMode.OneWay,
                                    intToPrefabsRemainingStringConverter);

            dataBindingManager.Bind(GlobalServices.LicenseManager.ApplicationLicenseLimits.ViewModel,
                                    "PrefabsRemainingDisplayColor",
                                    prefabsRemainingLabel,
                                    "BackgroundColor",
                                    DataBindingMode.OneWay,
                                    ValueConverters.SKColorToNSColorConverter);

            // Example: IsReloading true gives Hidden false, so the progress bar shows only while a
            // reload runs.
            dataBindingManager.Bind(viewModel,
                                    "IsReloading",
                                    progressBar,
                                    "Hidden",
                                    DataBindingMode.OneWay,
                                    ValueConverters.InvertedBooleanConverter);

            // While IsProcessing is true, the refresh, search, add and delete controls are
            // disabled.
            dataBindingManager.Bind(viewModel,
                                    "IsProcessing",
                                    refreshButton,
                                    "Enabled",
                                    DataBindingMode.OneWay,
                                    ValueConverters.InvertedBooleanConverter);

            dataBindingManager.Bind(viewModel,
                                    "IsProcessing",
                                    searchField,
                                    "Enabled",
                                    DataBindingMode.OneWay,
                                    ValueConverters.InvertedBooleanConverter);

            dataBindingManager.Bind(viewModel,
                                    "IsProcessing",
                                    addPrefabButton,
                                    "Enabled",
                                    DataBindingMode.OneWay,
                                    ValueConverters.InvertedBooleanConverter);

            dataBindingManager.Bind(viewModel,
                                    "IsProcessing",
                                    deletePrefabButton,
                                    "Enabled",
                                    DataBindingMode.OneWay,
                                    ValueConverters.InvertedBooleanConverter);

            // handle reloads/changes to the Category collections
            categoryToNSTabViewItemConverter = new CategoryToNSTabViewItemConverter();
            {
                // The binding object is not stored. It calls AddCategory for each category and
                // ClearCategories on a reset.
                new CollectionBinding<PrefabCategoryViewModel>(dataBindingManager,
                                                               viewModel,
                                                               "PrefabsByCategory",
                                                               AddCategory,
                                                               ClearCategories);
            }

            // Maps the chosen tab back to its category and sets SelectedCategory, which reaches
            // HandleCategoryChange through ViewModel_PropertyChanged.
            prefabTabView.DidSelect += (sender, e) =>
            {
                if (viewModel != null)
                {
                    viewModel.SelectedCategory = (PrefabCategoryViewModel)categoryToNSTabViewItemConverter.ConvertBack(e.Item);
                }
            };

            // Each change in the rename field is written straight to the selected prefab.
            editPrefabNameTextField.Changed += EditPrefabNameTextField_Changed;

            bindingsHaveBeenInitialized = true;
        }

        /// <summary>
        /// Keeps the map and the tab view in step: every added tab has a category entry, and
        /// ClearCategories empties both together.
        /// </summary>
        void AddCategory(PrefabCategoryViewModel vm)
        {
            NSTabViewItem nsTab = CreateTabForCategory(vm);
            categoryToNSTabViewItemConverter.Add(vm, nsTab);
            prefabTabView.Add(nsTab);
        }

        void ClearCategories()
        {
            // Items is copied first, so removing tabs does not change the collection being
            // enumerated.
            foreach (NSTabViewItem item in new List<NSTabViewItem>(prefabTabView.Items))
            {
                prefabTabView.Remove(item);
            }
            categoryToNSTabViewItemConverter.Clear();
        }

        // Perform additional update of binding after initial load
        void ForceBindingUpdates()
        {
            // Called once the bindings exist, as is the self-assignment below, so that any
            // notifications these raise reach the new bindings.
            GlobalServices.LicenseManager.ApplicationLicenseLimits.TouchPrefabCount();
            if (viewModel.SelectedCategory != null)
            {
                // Assigning the value to itself changes no data; any effect comes only through the
                // property's setter.
                viewModel.SelectedCategory.SelectedPrefab = viewModel.SelectedCategory.SelectedPrefab;
            }
        }

        /// <summary>
        /// Old bindings are removed before new ones are made, so the delete button, rename label
        /// and rename field follow only the newly selected category.
        /// </summary>
        void HandleCategoryChange()
        {
            // At this point SelectedCategory is already the new value, so the handler is taken off
            // every category, the old one among them.
            foreach (var category in viewModel.PrefabsByCategory)
            {
                category.PropertyChanged -= SelectedCategory_PropertyChanged;
            }
            RemoveCategoryBindings();
            InitCategoryBindings();
            ForceCategoryBindingUpdate();
            // When SelectedCategory is null, the tab selection is left as it is and no category
            // carries the handler.
            if (viewModel?.SelectedCategory != null)
            {
                // Keeps the tab view on the category the view model chose, which also covers
                // selections made in the view model rather than by clicking a tab.
                prefabTabView.Select((NSTabViewItem)(categoryToNSTabViewItemConverter.Convert(viewModel.SelectedCategory)));
                viewModel.SelectedCategory.PropertyChanged += SelectedCategory_PropertyChanged;
            }
        }

        /// <summary>
        /// Binds CanEditSelectedPrefab of the current category to the delete button, the rename
        /// label and the rename field, and queues one removal for each in cleanupOnCategoryChange.
        /// </summary>
        void InitCategoryBindings()
        {
            if (viewModel == null || viewModel.SelectedCategory == null)
            {
                return;
            }

            // deletePrefabButton.Enabled is also bound to IsProcessing in InitializeBindings, so
            // two bindings write this same property.
            var deleteEnabled_binding = dataBindingManager.Bind(viewModel.SelectedCategory,
                                    "CanEditSelectedPrefab",
                                    deletePrefabButton,
                                    "Enabled",
                                    DataBindingMode.OneWay,
                                    conv: null);
            // Each lambda captures its own binding, so RemoveCategoryBindings removes exactly the
            // three bindings made here.
            cleanupOnCategoryChange += () =>
            {
                dataBindingManager.RemoveBinding(deleteEnabled_binding);
            };

            var editLabelVisible_binding = dataBindingManager.Bind(viewModel.SelectedCategory,
                                    "CanEditSelectedPrefab",
                                    editPrefabLabel,
                                    "Hidden",
                                    DataBindingMode.OneWay,
                                    conv: ValueConverters.InvertedBooleanConverter);
            cleanupOnCategoryChange += () =>
            {
                dataBindingManager.RemoveBinding(editLabelVisible_binding);
            };

            var editFieldVisible_binding = dataBindingManager.Bind(viewModel.SelectedCategory,
                                    "CanEditSelectedPrefab",
                                    editPrefabNameTextField,
                                    "Hidden",
                                    DataBindingMode.OneWay,
                                    conv: ValueConverters.InvertedBooleanConverter);
            cleanupOnCategoryChange += () =>
            {
                dataBindingManager.RemoveBinding(editFieldVisible_binding);
            };
        }

        /// <summary>
        /// Invoked and then reset to null, so the next category starts with an empty delegate and
        /// no removal runs twice.
        /// </summary>
        void RemoveCategoryBindings()
        {
            cleanupOnCategoryChange?.Invoke();
            cleanupOnCategoryChange = null;
        }

        void ForceCategoryBindingUpdate()
        {
            if (viewModel?.SelectedCategory != null)
            {
                viewModel.SelectedCategory.SelectedPrefab = viewModel.SelectedCategory.SelectedPrefab;
            }
        }

        /// <summary>
        /// Example: a selected prefab with CanEditSelectedPrefab true restores the storyboard
        /// bottom constant; no prefab or a non-editable prefab gives 48.
        /// </summary>
        void HandlePrefabSelectionChanged()
        {
            if (viewModel?.SelectedCategory?.SelectedPrefab == null)
            {
                tabViewBottomConstraint.Constant = tabViewBottomConstraintForNonEditable;
                return;
            }

            // canEdit is a nullable bool produced by the null-conditional chain, and null counts
            // as not editable.
            var canEdit = viewModel?.SelectedCategory?.CanEditSelectedPrefab;
            if (canEdit.HasValue && canEdit.Value)
            {
                tabViewBottomConstraint.Constant = origTabViewBottomConstraint;
            }
            else
            {
                tabViewBottomConstraint.Constant = tabViewBottomConstraintForNonEditable;
            }

            PrefabViewModel prefabVm = viewModel.SelectedCategory.SelectedPrefab;
            // Loads the name without its extension, which is the same property the rename handler
            // writes back.
            editPrefabNameTextField.StringValue = prefabVm.FilenameWithoutExtension;
        }

        void EditPrefabNameTextField_Changed(object sender, EventArgs e)
        {
            if (viewModel?.SelectedCategory?.SelectedPrefab == null)
            {
                return;
            }

            // Every change of the field's text renames the selected prefab in the view model.
            viewModel.SelectedCategory.SelectedPrefab.FilenameWithoutExtension = editPrefabNameTextField.StringValue;
        }

        /// <summary>
        /// Only SelectedCategory and ProcessingProgress are acted on; all other property names are
        /// ignored.
        /// </summary>
        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedCategory":
                    HandleCategoryChange();
                    break;
                case "ProcessingProgress":
                    // ProcessingProgress is a pair whose Item1 is the current value and Item2 the
                    // maximum, so (3, 10) puts the bar at 3 of 10. The ViewLoaded check is there
                    // because the outlet exists only after the view loads.
                    if (ViewLoaded)
                    {
                        progressBar.DoubleValue = viewModel.ProcessingProgress.Item1;
                        progressBar.MaxValue = viewModel.ProcessingProgress.Item2;
                    }
                    break;
            }
        }

        /// <summary>
        /// HandleCategoryChange attaches this handler only to the selected category.
        /// </summary>
        void SelectedCategory_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedPrefab":
                    HandlePrefabSelectionChanged();
                    break;
            }
        }

        [Outlet]
        FlatImageButton addPrefabButton { get; set; }

        [Outlet]
        NSButton deletePrefabButton { get; set; }

        [Outlet]
        NSTextField editPrefabLabel { get; set; }

        [Outlet]
        NSTextField editPrefabNameTextField { get; set; }

        [Outlet]
        NSTextField prefabsRemainingLabel { get; set; }

        [Outlet]
        NSTabView prefabTabView { get; set; }

        [Outlet]
        NSProgressIndicator progressBar { get; set; }

        [Outlet]
        NSButton refreshButton { get; set; }

        [Outlet]
        NSSearchField searchField { get; set; }

        [Outlet]
        NSLayoutConstraint tabViewBottomConstraint { get; set; }

        [Outlet]
        NSLayoutConstraint tabViewTopConstraint { get; set; }

        [Action("addPrefabButtonClick:")]
        void addPrefabButtonClick(NSButton sender)
        {
            viewModel.CreatePrefabFromDrawingSelection();
        }

        [Action("deletePrefabButtonClick:")]
        void deletePrefabButtonClick(NSButton sender)
        {
            // With no category selected there is nothing to delete.
            if (viewModel.SelectedCategory?.SelectedPrefab != null)
            {
                viewModel.DeletePrefab(viewModel.SelectedCategory.SelectedPrefab);
            }
        }

        [Action("refreshButtonClick:")]
        void refreshButtonClick(NSButton sender)
        {
            viewModel.StartReloadInBackground();
        }

        [Action("searchFieldAction:")]
        void searchFieldAction(NSSearchFieldCell sender)
        {
            // Finds the selected category's tab through the map and passes the search text only to
            // that tab's controller.
            var tabItem = (NSTabViewItem)categoryToNSTabViewItemConverter.Convert(viewModel.SelectedCategory);
            var viewController = (PrefabCategoryViewController)tabItem.ViewController;
            viewController.SearchText = searchField.StringValue;
        }

        /// <summary>
        /// Disposes each of the eleven outlets that is set and clears its property.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (addPrefabButton != null)
            {
                addPrefabButton.Dispose();
                addPrefabButton = null;
            }

            if (deletePrefabButton != null)
            {
                deletePrefabButton.Dispose();
                deletePrefabButton = null;
            }

            if (editPrefabLabel != null)
            {
                editPrefabLabel.Dispose();
                editPrefabLabel = null;
            }

            if (editPrefabNameTextField != null)
            {
                editPrefabNameTextField.Dispose();
                editPrefabNameTextField = null;
            }

            if (prefabsRemainingLabel != null)
            {
                prefabsRemainingLabel.Dispose();
                prefabsRemainingLabel = null;
            }

            if (prefabTabView != null)
            {
                prefabTabView.Dispose();
                prefabTabView = null;
            }

            if (progressBar != null)
            {
                progressBar.Dispose();
                progressBar = null;
            }

            if (refreshButton != null)
            {
                refreshButton.Dispose();
                refreshButton = null;
            }

            if (searchField != null)
            {
                searchField.Dispose();
                searchField = null;
            }

            if (tabViewBottomConstraint != null)
            {
                tabViewBottomConstraint.Dispose();
                tabViewBottomConstraint = null;
            }

            if (tabViewTopConstraint != null)
            {
                tabViewTopConstraint.Dispose();
                tabViewTopConstraint = null;
            }
        }

        #region Data Binding Converters

        /// <summary>
        /// Turns a count into text, so 3 becomes "3 prefabs remaining in trial version.".
        /// ConvertBack throws, so this converter suits only OneWay bindings.
        /// </summary>
        class IntToPrefabsRemainingStringConverter : IValueConverter
        {
            public object Convert(object arg)
            {
                int n = (int)arg;
                return $"{n} prefabs remaining in trial version.";
            }

            public object ConvertBack(object arg)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Used as a two-way map: Add and Clear maintain it, Convert gives a category's tab, and
        /// ConvertBack gives a tab's category.
        /// </summary>
        class CategoryToNSTabViewItemConverter : StatefulMappingConverter<PrefabCategoryViewModel, NSTabViewItem> { }

        #endregion
    }
}
