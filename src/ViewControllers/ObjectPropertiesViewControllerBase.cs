/*
 * Abstract base for the per-shape property panes, deciding when a subclass's bindings are created
 * and removed. Subclasses make their bindings in InitBindingsImpl and add each removal to
 * cleanupOnDrawingChange. The Drawing setter and ViewDidLoad call InitBindings only when both a
 * drawing and a loaded view exist. RemoveDrawingBindings runs the collected removals before a new
 * drawing is stored.
 */
using System;
using Foundation;
using AppKit;
using VectorEditor.Core;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Drawing;
using CoreGraphics;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Core.Services.UserSettings;
using VectorEditor.Core.DataExport;
using VectorEditor.Core.Drawing.Toolkit;
using VectorEditor.Core.Events;

namespace VectorEditor.Mac.ViewControllers
{
    public abstract partial class ObjectPropertiesViewControllerBase : NSViewController
    {
        private DrawingViewModel drawing;
        /// <summary>
        /// Stops ViewDidLoad from binding again when the setter has already bound.
        /// </summary>
        private bool bindingsHaveBeenInitialized;

        protected DataBindingManager dataBindingManager;
        /// <summary>
        /// Subclasses append to this with +=. It is cleared after each invocation so that removals
        /// for an old drawing never run twice.
        /// </summary>
        protected Action cleanupOnDrawingChange;

        /// <summary>
        /// Called only with a non-null Drawing and a loaded view, so outlets are connected.
        /// </summary>
        protected abstract void InitBindingsImpl();
        public DrawingViewModel Drawing
        {
            get => this.drawing;
            set
            {
                // Remove existing bindings
                if (this.drawing != null)
                {
                    // Removal runs before the swap, so the old drawing's bindings are removed.
                    this.RemoveDrawingBindings();
                }

                this.drawing = value;

                // Before the view loads the outlets are null, so binding waits for ViewDidLoad. A
                // null drawing has nothing to bind.
                if (this.ViewLoaded && this.drawing != null)
                {
                    this.InitBindings();
                    this.ForceBindingUpdates();
                }
            }
        }

        #region Init
        public ObjectPropertiesViewControllerBase(IntPtr handle) : base(handle)
        {
            this.Initialize();
        }
        [Export("initWithCoder:")]
        public ObjectPropertiesViewControllerBase(NSCoder coder) : base(coder)
        {
            this.Initialize();
        }

        private void Initialize()
        {
            this.bindingsHaveBeenInitialized = false;
            this.dataBindingManager = new DataBindingManager();
        }
        #endregion

        /// <summary>
        /// Binds a drawing that was assigned before the view loaded.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Initialize bindings if necessary
            if (this.drawing != null && !this.bindingsHaveBeenInitialized)
            {
                this.InitBindings();
                this.ForceBindingUpdates();
            }
        }

        #region Bindings
        private void InitBindings()
        {
            this.InitBindingsImpl();
            this.bindingsHaveBeenInitialized = true;
        }

        private void ForceBindingUpdates()
        {

        }

        private void RemoveDrawingBindings()
        {
            // Run global drawing cleanup
            this.cleanupOnDrawingChange?.Invoke();
            // Without clearing, the next drawing change would invoke the old removals again along
            // with the new ones.
            this.cleanupOnDrawingChange = null;

            // Update state
            this.bindingsHaveBeenInitialized = false;
        }
        #endregion
    }
}
