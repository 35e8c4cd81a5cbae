/*
 * Main window that keeps mouse-move events on and routes input to its MainWindowViewController.
 * Key presses update the global keyboard state and then go through InterpretKeyEvents. That call
 * comes back either as a standard key-binding selector, turned here into an immediate press and
 * release of one key, or as insertText, which replays the last pressed key before falling back to
 * text. Modifier keys send no key-down events, so FlagsChanged compares each modifier bit with the
 * previous flags to report presses and releases. KeyDown stores the key that InsertText later
 * reads.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;

using VectorEditor.Core.Service;
using VectorEditor.Core.Input;
using VectorEditor.Core;

using VectorEditor.Mac.PlatformServices;
using VectorEditor.Mac.ViewControllers;

using VectorEditor.Core.Rendering;

namespace VectorEditor.Mac.Views {
    [Register("MainWindowView")]
    public class MainWindowView : NSWindow {
        /// <summary>
        /// The getter always answers true, so mouse moves are delivered whatever value is set.
        /// </summary>
        public override bool AcceptsMouseMovedEvents {
            get { return true; }
            set { base.AcceptsMouseMovedEvents = value; }
        }

        public bool TextFieldHasKeyboardFocus {
            // While a text field is being edited, its field editor, an NSTextView, is first
            // responder, so this is true during text entry.
            get { return FirstResponder is NSTextView; }
        }

        // Constructors
        public MainWindowView(IntPtr handle) : base(handle) {
            Initialize();
        }

        [Export("initWithCoder:")]
        public MainWindowView(NSCoder coder) : base(coder) {
            Initialize();
        }

        private void Initialize() {
            // Starts with no modifiers held, so the first FlagsChanged reports each set bit as a
            // press.
            previousModifiers = 0;
        }

        // accepting mouse input
        public override bool AcceptsFirstResponder() {
            return true;
        }

        public override void MouseMoved(NSEvent theEvent) {
            base.MouseMoved(theEvent);
            var viewController = (MainWindowViewController)ContentViewController;
            viewController.HandleMouseMoved(theEvent);
        }

        public override void KeyUp(NSEvent theEvent) {
            var key = (NSKey)theEvent.KeyCode;
            // On release only the global state changes here; the controller already got its key-up
            // from KeyDownUp or InsertText at press time.
            GlobalServices.KeyboardState.KeyUp(Conversions.Key(key));
            base.KeyUp(theEvent);
        }

        public override void KeyDown(NSEvent theEvent) {
            var key = (NSKey)theEvent.KeyCode;
            GlobalServices.KeyboardState.KeyDown(Conversions.Key(key));
            // Remembered for InsertText, which receives only the characters and needs the key that
            // produced them.
            keyDownKey = key;

            // Interpret key events (see NSResponder.InterpretKeyEvents).
            // Maps to KeyBindings selectors (NSStandardKeyBindingResponding).

            InterpretKeyEvents(new NSEvent[] { theEvent });
        }

        // Maps to NSStandardKeyBindingResponding
        [Export("deleteBackward:")]
        void DeleteBackward(NSObject sender) {
            // Each binding selector becomes a synthetic press and release of one key through
            // KeyDownUp.
            KeyDownUp(NSKey.Delete);
        }

        [Export("deleteForward:")]
        void DeleteForward(NSObject sender) {
            KeyDownUp(NSKey.ForwardDelete);
        }

        [Export("moveLeft:")]
        void MoveLeft(NSObject sender) {
            KeyDownUp(NSKey.LeftArrow);
        }

        /// <summary>
        /// The selection-extending variants send the plain arrow key; Shift itself reaches the
        /// controller through FlagsChanged.
        /// </summary>
        [Export("moveLeftAndModifySelection:")]
        void MoveLeftAndModifySelection(NSObject sender) {
            KeyDownUp(NSKey.LeftArrow);
        }

        [Export("moveRight:")]
        void MoveRight(NSObject sender) {
            KeyDownUp(NSKey.RightArrow);
        }

        [Export("moveRightAndModifySelection:")]
        void MoveRightAndModifySelection(NSObject sender) {
            KeyDownUp(NSKey.RightArrow);
        }

        [Export("moveUp:")]
        void MoveUp(NSObject sender) {
            KeyDownUp(NSKey.UpArrow);
        }

        [Export("moveDown:")]
        void MoveDown(NSObject sender) {
            KeyDownUp(NSKey.DownArrow);
        }

        [Export("moveToBeginningOfLine:")]
        void MoveToBeginningOfLine(NSObject sender) {
            KeyDownUp(NSKey.Home);
        }

        [Export("moveToBeginningOfLineAndModifySelection:")]
        void MoveToBeginningOfLineAndModifySelection(NSObject sender) {
            KeyDownUp(NSKey.Home);
        }

        [Export("moveToEndOfLine:")]
        void MoveToEndOfLine(NSObject sender) {
            KeyDownUp(NSKey.End);
        }

        [Export("moveToEndOfLineAndModifySelection:")]
        void MoveToEndOfLineAndModifySelection(NSObject sender) {
            KeyDownUp(NSKey.End);
        }

        /// <summary>
        /// Document-wide moves reuse the line keys, so moveToEndOfDocument acts like End.
        /// </summary>
        [Export("moveToEndOfDocument:")]
        void MoveToEndOfDocument(NSObject sender) {
            KeyDownUp(NSKey.End);
        }

        [Export("scrollToBeginningOfDocument:")]
        void ScrollToBeginningOfDocument(NSObject sender) {
            KeyDownUp(NSKey.Home);
        }

        [Export("scrollToEndOfDocument:")]
        void ScrollToEndOfDocument(NSObject sender) {
            KeyDownUp(NSKey.End);
        }

        [Export("insertNewline:")]
        void InsertNewline(NSObject sender) {
            KeyDownUp(NSKey.Return);
        }

        [Export("insertTab:")]
        void InsertTab(NSObject sender) {
            KeyDownUp(NSKey.Tab);
        }

        [Export("scrollPageDown:")]
        void ScrollPageDown(NSObject sender) {
            KeyDownUp(NSKey.PageDown);
        }

        [Export("pageDown:")]
        void PageDown(NSObject sender) {
            KeyDownUp(NSKey.PageDown);
        }

        [Export("pageUp:")]
        void PageUp(NSObject sender) {
            KeyDownUp(NSKey.PageUp);
        }

        [Export("scrollPageUp:")]
        void ScrollPageUp(NSObject sender) {
            KeyDownUp(NSKey.PageUp);
        }

        [Export("cancelOperation:")]
        void CancelOperation(NSObject sender) {
            KeyDownUp(NSKey.Escape);
        }

        void KeyDownUp(NSKey key) {
            // The content controller must be a MainWindowViewController; the key goes down and up
            // at once because a binding selector brings no later release.
            var viewController = (MainWindowViewController)ContentViewController;
            viewController.HandleKeyDown(key);
            viewController.HandleKeyUp(key);
        }

        [Export("insertText:")]
        public void InsertText(NSString s) {
            var viewController = (MainWindowViewController)ContentViewController;

            // The down state is read before the synthetic key-up below, which may mark the key as
            // released.
            var keyWasDown = GlobalServices.KeyboardState.IsKeyDown(Conversions.Key(keyDownKey));

            // The non-short-circuit | makes both handlers run; the text is inserted only when
            // neither handler claims the key.
            if (!(viewController.HandleKeyDown(keyDownKey) | viewController.HandleKeyUp(keyDownKey))) {
                viewController.HandleInsertText(s);
            }

            // Restores the recorded down state, so the real KeyUp later still finds the key down.
            if (keyWasDown) {
                GlobalServices.KeyboardState.KeyDown(Conversions.Key(keyDownKey));
            }
        }

        #region // Processing Modifier Key Presses

        // Flags-style mapping between modifiers and Key enum.

        static readonly Dictionary<NSEventModifierMask, NSKey> modifierFlagMap
            = new Dictionary<NSEventModifierMask, NSKey>() {
                { NSEventModifierMask.ShiftKeyMask, NSKey.Shift },
                { NSEventModifierMask.ControlKeyMask, NSKey.Control },
                { NSEventModifierMask.CommandKeyMask, NSKey.Command },
                { NSEventModifierMask.AlternateKeyMask, NSKey.Option },
                { NSEventModifierMask.AlphaShiftKeyMask, NSKey.CapsLock }
            };

        /// <summary>
        /// Modifier flags from the last FlagsChanged; comparing against them shows which modifiers
        /// just changed.
        /// </summary>
        NSEventModifierMask previousModifiers;
        /// <summary>
        /// Last key seen by KeyDown; InsertText replays it.
        /// </summary>
        NSKey keyDownKey;

        public override void FlagsChanged(NSEvent theEvent) {
            base.FlagsChanged(theEvent);

            var viewController = (MainWindowViewController)ContentViewController;
            var currentModifiers = theEvent.ModifierFlags;

            foreach (var kvp in modifierFlagMap) {
                var mask = kvp.Key;
                var key = kvp.Value;

                // A bit set now but not before is a press, and the reverse is a release: with
                // Shift before and Shift plus Command now, only Command is reported down.
                if (!previousModifiers.HasFlag(mask) && currentModifiers.HasFlag(mask)) {
                    viewController.HandleKeyDown(key);
                } else if (previousModifiers.HasFlag(mask) && !currentModifiers.HasFlag(mask)) {
                    viewController.HandleKeyUp(key);
                }
            }

            // Stored after the loop so the next event is compared with this one.
            previousModifiers = currentModifiers;
        }

        #endregion
    }
}
