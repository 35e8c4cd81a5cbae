/*
 * Shows the properties tab that matches the current selection's drawable type and sizes the
 * surrounding view to fit that tab. ViewDidLoad registers each tab item with the converter, keyed
 * by a drawable type or a special array case. The binding then maps the selection manager's
 * SelectionType through that converter to a tab item, which OnSelectionTypeChanged resizes for and
 * selects. Setting Drawing removes the old bindings and the ToolManager listener, binds the new
 * drawing once the view is loaded, and hands the drawing to every child tab controller.
 * ViewDidAppear records the original frame and tab bounds once, and ResizeForItem needs them
 * before it does anything.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;
using VectorEditor.Core;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.DataBinding;
using static VectorEditor.Mac.DataBinding.DrawableTypeToNSTabViewItemConverter;

namespace VectorEditor.Mac.ViewControllers
{
    public partial class ObjectPropertiesTabViewController : NSTabViewController
    {
        /// <summary>
        /// Storyboard bounds of each tab item's view, recorded once in ViewDidAppear. ResizeForItem
        /// uses a tab's height here to grow the container when that tab is taller than the original
        /// frame.
        /// </summary>
        private Dictionary<NSTabViewItem, CGRect> origBounds;
        /// <summary>
        /// Stays null until the first ViewDidAppear. While it is null, ResizeForItem changes
        /// nothing, and it also ensures the bounds are captured only once.
        /// </summary>
        private CGRect? origFrame;
        /// <summary>
        /// Turns a selection type into a tab item. Its entries are added in ViewDidLoad, and its
        /// SelectionManager is set only while a drawing is bound.
        /// </summary>
        private DrawableTypeToNSTabViewItemConverter drawableTypeToTabItemConverter;

        private DrawingViewModel drawing;
        /// <summary>
        /// Keeps ViewDidLoad from binding a second time when bindings already exist for the current
        /// drawing.
        /// </summary>
        private bool bindingsHaveBeenInitialized;

        private DataBindingManager dataBindingManager;
        /// <summary>
        /// Collects the removal of each binding made in InitBindings. RemoveDrawingBindings invokes
        /// it and then clears it.
        /// </summary>
        private Action cleanupOnDrawingChange;

        public DrawingViewModel Drawing
        {
            get => this.drawing;
            set
            {
                // Remove existing bindings
                if (this.drawing != null)
                {
                    // This must run before the field is overwritten, because RemoveDrawingBindings
                    // unsubscribes from the old drawing's ToolManager through this.Drawing.
                    this.RemoveDrawingBindings();
                }

                this.drawing = value;

                // Binding waits for ViewDidLoad when the view is not loaded yet, since the tab
                // items and converter entries do not exist before then. A null drawing has
                // nothing to bind.
                if (this.ViewLoaded && this.drawing != null)
                {
                    this.InitBindings();
                    // Re-fires the selection event so the tab for the current selection is chosen
                    // right away.
                    this.ForceBindingUpdates();
                }

                // Notify child controllers as well
                if (this.emptyObjPropertiesTab?.ViewController != null)
                    (this.emptyObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                // Every tab whose item and controller exist receives the same value, null
                // included, so each child also drops its bindings to the previous drawing.
                if (this.rectObjPropertiesTab?.ViewController != null)
                    (this.rectObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.ellipseObjPropertiesTab?.ViewController != null)
                    (this.ellipseObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.arcObjPropertiesTab?.ViewController != null)
                    (this.arcObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.pathObjPropertiesTab?.ViewController != null)
                    (this.pathObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.textObjPropertiesTab?.ViewController != null)
                    (this.textObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.polygonObjPropertiesTab?.ViewController != null)
                    (this.polygonObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.equationObjPropertiesTab?.ViewController != null)
                    (this.equationObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.arrayObjPropertiesTab?.ViewController != null)
                    (this.arrayObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
                if (this.circularArrayObjPropertiesTab?.ViewController != null)
                    (this.circularArrayObjPropertiesTab.ViewController as ObjectPropertiesViewControllerBase).Drawing = value;
            }
        }

        #region Init
        /// <summary>
        /// Both constructors run Initialize, so the dictionary, manager and converter exist however
        /// the controller is created.
        /// </summary>
        public ObjectPropertiesTabViewController(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        [Export("initWithCoder:")]
        public ObjectPropertiesTabViewController(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }
        /// <summary>
        /// Creates the shared state before any Drawing assignment or view load can touch it.
        /// </summary>
        private void Initialize()
        {
            this.origBounds = new Dictionary<NSTabViewItem, CGRect>();
            this.dataBindingManager = new DataBindingManager();
            this.drawableTypeToTabItemConverter = new DrawableTypeToNSTabViewItemConverter();
            this.bindingsHaveBeenInitialized = false;
        }
        #endregion

        #region Bindings
        /// <summary>
        /// Requires a non-null Drawing and the converter entries from ViewDidLoad. Each
        /// SelectionType change is converted to a tab item and delivered to OnSelectionTypeChanged.
        /// </summary>
        private void InitBindings()
        {
            // Configure type converter
            this.drawableTypeToTabItemConverter.SelectionManager = this.Drawing.SelectionManager;

            // Bind propery tab view
            var objectPropertiesTabView_binding = this.dataBindingManager.Bind(
                this.Drawing.SelectionManager,
                nameof(this.Drawing.SelectionManager.SelectionType),
                this.OnSelectionTypeChanged,
                this.drawableTypeToTabItemConverter
            );
            // The binding handle is captured so that cleanup removes exactly this binding.
            this.cleanupOnDrawingChange += () =>
            {
                this.dataBindingManager.RemoveBinding(objectPropertiesTabView_binding);
            };

            // Listen to ToolManager changes
            this.Drawing.ToolManager.PropertyChanged += this.ToolManager_PropertyChanged;

            this.bindingsHaveBeenInitialized = true;
        }

        /// <summary>
        /// The value is the converter's output, so it arrives as a tab item. Resizing happens
        /// before selection so the container height already fits the tab being shown.
        /// </summary>
        private void OnSelectionTypeChanged(object sender, object value)
        {
            var tabItem = (NSTabViewItem)value;
            this.ResizeForItem(tabItem);
            this.TabView.Select(tabItem);
        }

        /// <summary>
        /// Only ActiveTool changes are handled: they re-fire the selection event so the shown tab
        /// is recomputed. Every other property name is ignored.
        /// </summary>
        private void ToolManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.Drawing.ToolManager.ActiveTool):
                    this.ForceBindingUpdates();
                    break;
            }
        }

        /** Update window size for new tab item. */
        private void ResizeForItem(NSTabViewItem item)
        {
            // Filled by TryGetValue below when the item has recorded bounds.
            CGRect bounds;

            // The view whose height constraint is changed sits three levels above this view. If
            // any ancestor is missing, the chain yields null and nothing is resized.
            var superView = this.View?.Superview?.Superview?.Superview;
            if (superView != null && this.origFrame != null)
            {
                // Compute padding size
                nfloat padding = superView.Frame.Height - this.TabView.ContentRect.Height;

                // Determine new height
                nfloat height = (nfloat)this.origFrame?.Height + padding;
                // A null item, or a tab with no recorded bounds, keeps the original frame height
                // plus padding.
                if (item != null && this.origBounds.TryGetValue(item, out bounds))
                {
                    // The tab never shrinks below the original frame. For example, with an
                    // original height of 200, padding of 40 and a tab 320 high, the height is
                    // max(200, 320) + 40 = 360; a tab 150 high gives 200 + 40 = 240.
                    height = (nfloat)Math.Max((double)this.origFrame?.Height, bounds.Height) + padding;
                }

                // Find and update constraints
                foreach (var constraint in superView.Constraints)
                {
                    // Only the first height constraint whose first item is the superview itself is
                    // changed. If there is none, the height stays as it was.
                    if (constraint.FirstAttribute == NSLayoutAttribute.Height && constraint.FirstItem == superView)
                    {
                        constraint.Constant = height;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Has to run while this.drawing still refers to the old drawing. Clearing the converter's
        /// SelectionManager detaches it from that drawing.
        /// </summary>
        private void RemoveDrawingBindings()
        {
            // Run global drawing cleanup
            this.cleanupOnDrawingChange?.Invoke();
            this.cleanupOnDrawingChange = null;

            // Update state
            this.bindingsHaveBeenInitialized = false;
            this.drawableTypeToTabItemConverter.SelectionManager = null;

            // Stop listening to ToolManager changes
            this.Drawing.ToolManager.PropertyChanged -= this.ToolManager_PropertyChanged;
        }

        /**
         * As controls are properly bound by first binding and then updated to the current value, some values might not be updated. This
         * method fires only the specific events, which will correctly update the related controls.
         * 
         * This is currently a temporary solution until all these dependencies are redone in a cleaner way (with e.g. key-value change
         * notificaitons).
         */
        private void ForceBindingUpdates()
        {
            // Fire selection changed event

            // Set dirty back to false
            bool origDirty = this.drawing.Dirty;
            // Firing the event can set the Dirty flag, so the saved value is restored to keep a
            // mere refresh from marking the drawing as modified.
            this.drawing.SelectionManager.ManuallyFireSelectionChangedEvent();
            this.drawing.Dirty = origDirty;
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The null key sends an empty selection to the empty tab, and the AddSpecial calls
            // cover the two array cases. These entries must exist before InitBindings, which is
            // why binding waits for this method.
            this.drawableTypeToTabItemConverter.Add(null, this.emptyObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Rect), this.rectObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Ellipse), this.ellipseObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Path), this.pathObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Arc), this.arcObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Polygon), this.polygonObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Text), this.textObjPropertiesTab);
            this.drawableTypeToTabItemConverter.Add(typeof(Equation), this.equationObjPropertiesTab);
            this.drawableTypeToTabItemConverter.AddSpecial(Special.GridArray, this.arrayObjPropertiesTab);
            this.drawableTypeToTabItemConverter.AddSpecial(Special.CircularArray, this.circularArrayObjPropertiesTab);

            // Covers a Drawing that was assigned before the view loaded, when the setter could not
            // bind.
            if (this.drawing != null && !this.bindingsHaveBeenInitialized)
            {
                this.InitBindings();
                this.ForceBindingUpdates();
            }
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Save original bounds (until this point all subviews should've been initialized with .storyboard bounds)
            if (this.origFrame == null)
            {
                this.origFrame = this.View.Frame;
                foreach (var item in this.TabViewItems)
                {
                    // Add would throw on a duplicate key. The origFrame check ensures this loop
                    // runs only once.
                    this.origBounds.Add(item, item.View.Bounds);
                }

                // Selection changes that came before this point found origFrame null and did
                // nothing, so the tab that is already selected is sized here.
                this.ResizeForItem(this.TabView.Selected);
            }
        }
    }
}
