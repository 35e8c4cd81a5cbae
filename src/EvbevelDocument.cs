/*
 * Holds one DrawingViewModel and ties it to Cocoa's document machinery: storyboard window
 * creation, reading and writing the native format or SVG through the model's streams, and the undo
 * manager. Each UndoDescription change registers one self-inverse undo action, CoreUndo. CoreUndo
 * calls the model's UndoLast or RedoLast and re-registers itself, so the model keeps the history
 * and the undo manager only drives it. Undo, redo and group-close notifications refresh window
 * titles. destinationUrl is set only around base read and save calls, so the serializer gets the
 * file path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

using VectorEditor.Core.Input;
using VectorEditor.Core.Serialization;
using VectorEditor.Core.ViewModels;
using VectorEditor.Mac.DataBinding;
using VectorEditor.Mac.PlatformServices;

namespace VectorEditor.Mac
{
    [Register ("EvbevelDocument")]
    public class EvbevelDocument : NSDocument
    {
        /// <summary>
        /// These are the only two type names that SaveToUrl, GetAsData and ReadFromData accept; any
        /// other type fails with error code 512 or 256.
        /// </summary>
        public const string EvbevelUTI = "com.evbevel.document";
        public const string SVGUTI = "public.svg-image";

        DataBindingManager dataBindingManager;
        DrawingViewModel viewModel;
        /// <summary>
        /// This is true only while CoreUndo runs. It keeps the UndoDescription changes raised by
        /// UndoLast and RedoLast from registering another undo step.
        /// </summary>
        bool suppressUndoRegister = false;
        /// <summary>
        /// This accumulates handlers that remove bindings to the current viewModel; it runs when
        /// the model is replaced or the document closes.
        /// </summary>
        Action cleanupOnDrawingChange;
        /// <summary>
        /// These are the tokens returned by AddObserver, and they are required to remove the
        /// observers later.
        /// </summary>
        List<NSObject> undoMgrObservers;

        /// <summary>
        /// This is non-null only during a native-format SaveToUrl or during ReadFromUrl.
        /// </summary>
        NSUrl destinationUrl = null;

        NSWindowController CurrentWindowController {
            // Returns null for zero or several controllers, so RevertToContentsOfUrl then skips
            // updating the window.
            get { return WindowControllers.Length == 1 ? WindowControllers [0] : null; }
        }

        public EvbevelDocument (IntPtr handle) : base (handle)
        {
            Initialize();
        }

        /// <summary>
        /// Close has normally emptied the list already, so this only matters if the document is
        /// collected without closing.
        /// </summary>
        ~EvbevelDocument()
        {
            NSNotificationCenter.DefaultCenter.RemoveObservers (undoMgrObservers);
            undoMgrObservers.Clear();
        }

        private void Initialize()
        {
            suppressUndoRegister = false;
            dataBindingManager = new DataBindingManager();

            undoMgrObservers = new List<NSObject>();
            // Each observer is filtered to this document's UndoManager as sender, so other
            // documents' undo activity is ignored.
            undoMgrObservers.Add (
                NSNotificationCenter.DefaultCenter.AddObserver (
                    NSUndoManager.DidUndoChangeNotification,
                    HandleUndoMgrAction,
                    UndoManager

                )
            );
            undoMgrObservers.Add (
                NSNotificationCenter.DefaultCenter.AddObserver (
                    NSUndoManager.DidRedoChangeNotification,
                    HandleUndoMgrAction,
                    UndoManager
                )
            );
            undoMgrObservers.Add (
                NSNotificationCenter.DefaultCenter.AddObserver (
                    NSUndoManager.DidCloseUndoGroupNotification,
                    HandleUndoMgrAction,
                    UndoManager
                )
            );
        }

        [Export("autosavesInPlace")]
        public static bool AutosaveInPlace()
        {
            return false;
        }

        #region Construction

        public override void WindowControllerDidLoadNib (NSWindowController windowController)
        {
            base.WindowControllerDidLoadNib (windowController);
        }

        public override void MakeWindowControllers()
        {
            var windowController = AppKit.NSStoryboard.FromName ("Main", null).InstantiateControllerWithIdentifier ("MainWindowController") as ViewControllers.MainWindowController;
            var drawingViewController = windowController.ContentViewController as ViewControllers.MainWindowViewController;

            // A new document adopts the drawing the view controller already created. A document
            // read from disk already has viewModel, so that model replaces the controller's
            // drawing.
            if (viewModel == null) {
                SetViewModel (drawingViewController.ViewModel.ActiveDrawing);
            }
            else {
                drawingViewController.ReplaceDrawing (viewModel);
            }
            AddWindowController (windowController);
        }

        public override void Close()
        {
            // The bindings are removed before dataBindingManager is disposed.
            if (cleanupOnDrawingChange != null) cleanupOnDrawingChange();

            dataBindingManager.Dispose();
            // The observers' handlers hold this document, so they go with its window.
            NSNotificationCenter.DefaultCenter.RemoveObservers (undoMgrObservers);
            undoMgrObservers.Clear();
            base.Close();
        }

        public override bool RevertToContentsOfUrl (NSUrl url, string typeName, out NSError outError)
        {
            bool reverted = base.RevertToContentsOfUrl (url, typeName, out outError);
            // The base revert re-reads the file through ReadFromData, which replaces viewModel, so
            // the window is pointed at the new model.
            if (reverted && CurrentWindowController != null) {
                (CurrentWindowController.ContentViewController as ViewControllers.MainWindowViewController).ReplaceDrawing (viewModel);
            }
            return reverted;
        }

        public override bool SaveToUrl (NSUrl url, string typeName, NSSaveOperationType saveOperation, out NSError outError)
        {
            switch (typeName) {
                case EvbevelUTI:
                    destinationUrl = url;
                    // destinationUrl lives only for this call, so GetAsData can pass the target
                    // path to the serializer.
                    var b = base.SaveToUrl (url, typeName, saveOperation, out outError);
                    destinationUrl = null;
                    return b;
                case SVGUTI:
                    // SVG is always written as a SaveTo copy, whatever operation was requested, so
                    // the document keeps its own URL and type.
                    return base.SaveToUrl (url, typeName, NSSaveOperationType.SaveTo, out outError);
                default:
                    outError = new NSError (NSError.CocoaErrorDomain, 512);
                    return false;
            }
        }

        public override bool ReadFromUrl (NSUrl url, string typeName, out NSError outError)
        {
            destinationUrl = url;

            bool b = base.ReadFromUrl (url, typeName, out outError);
            destinationUrl = null;

            return b;
        }

        public override NSData GetAsData (string typeName, out NSError outError)
        {
            try {
                SupportedFileFormats format = SupportedFileFormats.Evbevel;

                switch (typeName) {
                    case EvbevelUTI:
                        format = SupportedFileFormats.Evbevel;
                        break;
                    case SVGUTI:
                        format = SupportedFileFormats.SVG;
                        break;
                    default:
                        outError = new NSError (NSError.CocoaErrorDomain, 512);
                        return null;
                }

                using (MemoryStream ms = new MemoryStream())
                using (StreamWriter sw = new StreamWriter (ms)) {
                    // The path is percent-decoded, and it is an empty string whenever no
                    // destinationUrl is set, such as during SVG export.
                    string path = ((NSString)(destinationUrl?.Path ?? "")).CreateStringByRemovingPercentEncoding();

                    viewModel.SaveToStream (path, sw, format);
                    // Flushing pushes the writer's buffered characters into ms before the stream
                    // is rewound and copied.
                    sw.Flush();

                    ms.Position = 0;
                    outError = null;
                    return NSData.FromStream (ms);
                }
            }
            catch (Exception ex) {
                Console.Out.WriteLine (ex);
                outError = new NSError (NSError.CocoaErrorDomain, 512);
                return null;
            }
        }

        public override bool ReadFromData (NSData data, string typeName, out NSError outError)
        {
            try {
                SupportedFileFormats format = SupportedFileFormats.Evbevel;
                switch (typeName) {
                    case EvbevelUTI:
                        format = SupportedFileFormats.Evbevel;
                        break;
                    case SVGUTI:
                        format = SupportedFileFormats.SVG;
                        break;
                    default:
                        outError = new NSError (NSError.CocoaErrorDomain, 256);
                        return false;
                }

                using (Stream s = data.AsStream())
                using (StreamReader sr = new StreamReader (s)) {
                    string path = ((NSString)(destinationUrl?.Path ?? "")).CreateStringByRemovingPercentEncoding();

                    // SetViewModel drops the old model's bindings before binding the loaded one.
                    SetViewModel (DrawingViewModel.LoadFromStream (path, sr, format));

                    if (format == SupportedFileFormats.SVG) {
                        // Save As changes the documents file type but its no longer the underlying SVG since we updated the viewmodel
                        FileUrl = null;
                        FileType = EvbevelUTI;
                    }                    
                    
                    outError = null;
                    return true;
                }
            }
            catch (Exception ex) {
                Console.Out.WriteLine (ex);
                outError = new NSError (NSError.CocoaErrorDomain, 256);
                return false;
            }
        }

        void SetViewModel (DrawingViewModel drawing)
        {
            // Cleanup runs only when an earlier model exists, and is then reset so the new model's
            // bindings start a fresh chain.
            if (viewModel != null) {
                if (cleanupOnDrawingChange != null) cleanupOnDrawingChange();
                cleanupOnDrawingChange = null;
            }

            viewModel = drawing;
            InitializeBindings();
        }

        /// <summary>
        /// The removal of this binding is appended to cleanupOnDrawingChange, so SetViewModel and
        /// Close can unbind it.
        /// </summary>
        void InitializeBindings()
        {
            // viewmodel.UndoDescription -> undomanager.actionname
            DataBinding.DataBinding undoDesc_binding = dataBindingManager.Bind (
                                              viewModel, "UndoDescription",
                                              HandleUndoDescriptionChange
                                          );

            cleanupOnDrawingChange += delegate() {
                dataBindingManager.RemoveBinding (undoDesc_binding);
            };
        }

        /// <summary>
        /// Each UndoDescription change counts as one undoable step; for example, a model reporting
        /// "Move" becomes a menu item reading "Undo Move".
        /// </summary>
        void HandleUndoDescriptionChange (object sender, object value)
        {
            NSUndoManager undoMgr = UndoManager;
            if (undoMgr != null && !suppressUndoRegister) {
                string desc = (string)value;

                // We want to register a symmetrical undo (so undo and redo work the same)
                undoMgr.RegisterUndo (this, CoreUndo);

                undoMgr.SetActionName (desc);
            }
        }

        /// <summary>
        /// Registering during an undo records a redo step, and registering during a redo records an
        /// undo step, so this one handler serves both directions. Trace: an edit registers
        /// CoreUndo; Undo runs UndoLast and registers redo; Redo runs RedoLast and registers undo
        /// again.
        /// </summary>
        void CoreUndo (NSObject obj)
        {
            // Set before the model call, because UndoLast and RedoLast change UndoDescription and
            // would otherwise register a fresh undo.
            suppressUndoRegister = true;
            NSUndoManager undoMgr = UndoManager;
            if (undoMgr.IsUndoing) {
                undoMgr.RegisterUndo (this, CoreUndo);	// redo("undo")
                viewModel.UndoLast();
            }
            else if (undoMgr.IsRedoing) {
                undoMgr.RegisterUndo (this, CoreUndo); // undo("redo")
                viewModel.RedoLast();
            }
            suppressUndoRegister = false;
        }

        void HandleUndoMgrAction (NSNotification obj)
        {
            // Undo changes affect the edited state, so every window's title is resynchronized.
            foreach (NSWindowController wc in WindowControllers)
                wc.SynchronizeWindowTitleWithDocumentName();
        }
        #endregion
    }
}
