/*
 * Runs a command-mode panel where the user types a Lua program, which is rerun against the current
 * drawing on each edit. ViewDidLoad styles the editor and line-number views and links their
 * scrolling. ViewDidAppear hooks the text-change handler and loads the drawing's stored commands;
 * ViewDidDisappear unhooks it. Each change renumbers the gutter and, only in command mode, saves
 * the text, resets the shared Lua interface, compiles, restores the drawing's checkpoint and
 * executes. A status box grows red with the error message on failure and shrinks to a thin green
 * strip on success.
 */
using System;
using System.Text;
using VectorEditor.Mac.Controls;
using AppKit;
using CoreGraphics;
using Foundation;
using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Service;
using VectorEditor.Core.Drawing;

namespace VectorEditor.Mac.ViewControllers {
    [Register ("ProgramModePanelViewController")]
    public class ProgramModePanelViewController : NSViewController {

        #region Private variables

        /// <summary>
        /// Stays null until Drawing is set; the handlers check for null before touching it.
        /// </summary>
        private DrawingViewModel drawing;
        const int FontSize = 12;
        /// <summary>
        /// Tried in order; the first font the system can create is used for both text views.
        /// </summary>
        static readonly string[] fontStack = new string[] {
            "DejaVu Sans Mono",
            "Consolas",
            "Menlo",
            "Courier New"
        };
        #endregion

        #region Public variables

        public DrawingViewModel Drawing {
            get { return drawing; }
            set {
                drawing = value;
            }
        }


        #endregion

        #region Constructor

        // Called when created from unmanaged code
        public ProgramModePanelViewController(IntPtr handle) : base(handle) {
            Initialize();
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ProgramModePanelViewController(NSCoder coder) : base(coder) {
            Initialize();
        }

        // Call to load from the XIB/NIB file
        public ProgramModePanelViewController() : base("ProgramModePanelView", NSBundle.MainBundle) {
            Initialize();
        }

        void Initialize() {
           
    	}

        #endregion

        #region Public methods

        public override void ViewDidLoad() {
            base.ViewDidLoad();

            StyleTextViews();

            //Synchronize the two text views' scrollbars
            lineNumScrollView.SynchronizedScrollView = programModeCommandsTextView.EnclosingScrollView;
            lineNumScrollView.ScrollingAllowed = false;

            // Numbers and status are set before any text arrives, so an empty editor shows "1" and
            // a thin green box.
            RefreshLineNumbers();
            ShowSuccess();
        }

        public override void ViewDidAppear() {
            base.ViewDidAppear();

            //Hook textview edit event because it's not done via bindings
            programModeCommandsTextView.TextDidChange += TextViewTextDidChange;

            if (drawing != null) {
                // Setting Value alone does not post a text-change notification. DidChangeText is
                // called so the handler runs once, renumbering and, in command mode, executing the
                // loaded program.
                programModeCommandsTextView.Value = drawing.CommandModeCommands;
                programModeCommandsTextView.DidChangeText();
            }
            
        }

        /// <summary>
        /// Pairs with the hook in ViewDidAppear, so each appearance adds exactly one handler.
        /// </summary>
        public override void ViewDidDisappear() {
            base.ViewDidDisappear();

            //Unhook textview edit event
            programModeCommandsTextView.TextDidChange -= TextViewTextDidChange;
        }


        #endregion

        #region Private methods
        /// <summary>
        /// Fix the stying on the various textviews
        /// </summary>
        void StyleTextViews() {
            lineNumbersTextView.Alignment = NSTextAlignment.Right;
            lineNumbersTextView.TextColor = NSColor.LightGray;

            foreach (var fontName in fontStack) {
                NSFont font = NSFont.FromFontName(fontName, FontSize);

                // If none of the fonts exists, both views keep their current font.
                if (font != null) {
                    programModeCommandsTextView.Font = font;
                    lineNumbersTextView.Font = font;
                    break;
                }
            }
        }

        void TextViewTextDidChange(object sender, EventArgs e) {
            RefreshLineNumbers();

            // Outside command mode only the line numbers update; the drawing's commands are left
            // untouched.
            if (drawing != null && drawing.DrawingMode == DrawingMode.CommandMode) {
                drawing.CommandModeCommands = programModeCommandsTextView.Value;

                TryExecuteImmediate();
            }
        }
        void TryExecuteImmediate() {
            // The interface is reset and bound to this drawing before each compile, so each run
            // starts from a freshly reset interface.
            ResetLuaState();

            AbstractLuaInterface.LuaExecutable compile = null;
            try {
                compile = GlobalServices.LuaInterface.LoadStringForExecution(drawing.CommandModeCommands);
            }
            catch (Exception ex) {
                // A compile error returns before the checkpoint is restored, so the drawing keeps
                // what the last successful run left.
                ShowFailure(ex.Message);
                return;
            }

            //Only checkpoint *after* the program has been compiled.
            drawing.RestoreCheckpoint(drawing.Drawing.CommandModeCheckpoint);

            try {
                GlobalServices.LuaInterface.ExecuteLuaExecutable(compile);
            }
            catch (Exception ex) {
                // Runtime errors may arrive wrapped; the inner exception's message is shown when
                // there is one.
                if (ex.InnerException == null) {
                    ShowFailure(ex.Message);
                }
                else {
                    ShowFailure(ex.InnerException.Message);
                }

                return;
            }

            ShowSuccess();
        }

        void ResetLuaState() 
        {
            // Reset runs first, and attaching the drawing and installing the aliases follow it, so
            // both are in place when the program runs.
            GlobalServices.LuaInterface.Reset();
            GlobalServices.LuaInterface.UseDrawing(drawing.Drawing);
            GlobalServices.LuaInterface.InstallImmediateModeAliases();
        }

        void ShowFailure(string message) 
        {
            statusLabel.StringValue = message;
            statusLabel.SizeToFit();

            // A height of 32 leaves room for the message; ShowSuccess sets it back to 3.
            statusBoxHeightConstraint.Constant = 32;
            // FromRgb takes components from 0 to 255, giving a light red here and a light green in
            // ShowSuccess.
            statusBox.FillColor = NSColor.FromRgb(255, 204, 204);
        }

        void ShowSuccess() {
            statusLabel.StringValue = "";

            statusBoxHeightConstraint.Constant = 3;
            statusBox.FillColor = NSColor.FromRgb(204, 255, 204);
        }

        void RefreshLineNumbers() {
            StringBuilder sb = new StringBuilder();
            string text = programModeCommandsTextView.String;

            // The first line always exists, so empty text still shows "1". Each newline adds the
            // next number, so "a\nb\n" gives 1, 2 and 3, counting the empty line after the last
            // newline.
            sb.AppendLine("1");

            int lineNum = 2;
            for (int i = 0 ; i < text.Length ; i++) {
                if (text[i] == '\n') {
                    sb.AppendLine($"{lineNum}");
                    lineNum++;
                }
            }

            lineNumbersTextView.Value = sb.ToString();

            // Resynchronizing after the gutter text changes keeps the numbers aligned with the
            // editor's scroll position.
            lineNumScrollView.Synchronize();
        }

        #endregion

        #region Outlets

        [Outlet]
        NSScrollView commandsScrollView { get; set; }

        [Outlet]
        NSTextView lineNumbersTextView { get; set; }

        [Outlet]
        SynchroScrollView lineNumScrollView { get; set; }

        [Outlet]
        NSTextView programModeCommandsTextView { get; set; }

        [Outlet]
        NSBox statusBox { get; set; }

        [Outlet]
        NSLayoutConstraint statusBoxHeightConstraint { get; set; }

        [Outlet]
        NSTextField statusLabel { get; set; }

        /// <summary>
        /// Disposes and clears each outlet; the null checks let it skip outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets() {
            if (commandsScrollView != null) {
                commandsScrollView.Dispose();
                commandsScrollView = null;
            }

            if (lineNumbersTextView != null) {
                lineNumbersTextView.Dispose();
                lineNumbersTextView = null;
            }

            if (lineNumScrollView != null) {
                lineNumScrollView.Dispose();
                lineNumScrollView = null;
            }

            if (programModeCommandsTextView != null) {
                programModeCommandsTextView.Dispose();
                programModeCommandsTextView = null;
            }

            if (statusLabel != null) {
                statusLabel.Dispose();
                statusLabel = null;
            }

            if (statusBox != null) {
                statusBox.Dispose();
                statusBox = null;
            }

            if (statusBoxHeightConstraint != null) {
                statusBoxHeightConstraint.Dispose();
                statusBoxHeightConstraint = null;
            }
        }

        #endregion
    }
}
