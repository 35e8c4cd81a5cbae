/*
 * Drives the license activation form, which has a name field and five key fields that are typed in
 * or filled from the clipboard and then submitted to ActivationKeyWindowViewModel. Until one paste
 * succeeds, each edit of a key field first tries to paste a whole key from the clipboard;
 * otherwise the field is trimmed to five characters, uppercased and, when full, focus moves
 * onward. Activate creates a fresh cancellation source and starts TryRegisterAsync, which locks
 * the form while the view model works and then shows either an error dialog or the success tab.
 * Cancel signals that source and closes the window.
 */
using System;
using System.Threading;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using VectorEditor.Core.Service;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("ActivationViewController")]
    public class ActivationViewController : NSViewController
    {
        /// <summary>
        /// Replaced on every Activate click and null until the first one, which is why the cancel
        /// handler uses a null-conditional call.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Token of the _cts created by the latest Activate click, passed to RegisterAsync.
        /// </summary>
        CancellationToken _cancellationToken;
        ActivationKeyWindowViewModel _viewModel;
        /// <summary>
        /// Set to true by the first successful clipboard paste, after which edits no longer look at
        /// the clipboard.
        /// </summary>
        bool _pasteSucceededOnce;

        public ActivationViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ActivationViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        void Initialize()
        {
            // Both constructors run this, so the view model exists before outlets are connected
            // and before ViewDidLoad runs.
            _viewModel = new ActivationKeyWindowViewModel();
            _pasteSucceededOnce = false;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // All five key fields share one handler, which tells them apart through the
            // notification's object.
            registerKeyField1.Changed += KeyField_TextChanged;
            registerKeyField2.Changed += KeyField_TextChanged;
            registerKeyField3.Changed += KeyField_TextChanged;
            registerKeyField4.Changed += KeyField_TextChanged;
            registerKeyField5.Changed += KeyField_TextChanged;
        }

        /// <summary>
        /// Returns false when the clipboard has no text or the text is empty; otherwise it returns
        /// the regex result of the overload, which changes the fields only on a match.
        /// </summary>
        public bool TryPasteKey()
        {
            if (GlobalServices.SystemClipboard.ContainsText())
            {
                string toPaste = GlobalServices.SystemClipboard.GetText();
                if (!String.IsNullOrEmpty(toPaste))
                {
                    return TryPasteKey(toPaste);
                }
            }
            return false;
        }

        bool TryPasteKey(string toPaste)
        {
            // The register key will look something like this:
            // XXXXX-XXXXX-XXXXX-XXXXX-XXXXX
            // Expect the paste to contain the key somewhere inside as well
            // as leading or trailing whitespace.
            var match = Regex.Match(toPaste, @"([a-zA-Z0-9]{5})\s*-\s*([a-zA-Z0-9]{5})\s*-\s*([a-zA-Z0-9]{5})\s*-\s*([a-zA-Z0-9]{5})\s*-\s*([a-zA-Z0-9]{5})");
            // Example: "  ab1cd - EFGH2-ijk3l-MNOP4 -qrst5\n" matches, with groups 1 to 5 being
            // "ab1cd", "EFGH2", "ijk3l", "MNOP4" and "qrst5". The pattern is unanchored, so for
            // "abcdef-..." the first group is the last five characters, "bcdef".
            if (match.Success)
            {
                registerKeyField1.StringValue = match.Groups[1].Value;
                registerKeyField2.StringValue = match.Groups[2].Value;
                registerKeyField3.StringValue = match.Groups[3].Value;
                registerKeyField4.StringValue = match.Groups[4].Value;
                registerKeyField5.StringValue = match.Groups[5].Value;
                return true;
            }

            return false;
        }

        void KeyField_TextChanged(object sender, EventArgs e)
        {
            // The sender is the NSNotification, and the field that changed is its Object, which is
            // read further down.
            var obj = (NSNotification)sender;

            // Attempt pasting key from the clipboard as long as no paste
            // has succeeded yet.
            if (!_pasteSucceededOnce && TryPasteKey())
            {
                // The return skips the trim, uppercase and focus steps, so pasted segments keep
                // the case they had in the clipboard.
                _pasteSucceededOnce = true;
                return;
            }

            var textField = (NSTextField)obj.Object;

            // The length is read before trimming. Typing a fifth character gives 5 and moves
            // focus; a sixth character gives 6, is cut off, and focus stays in the field.
            int length = textField.StringValue.Length;
            if (length > 5)
            {
                textField.StringValue = textField.StringValue.Substring(0, 5);
            }

            // The text is uppercased on every edit, even when it is already uppercase.
            textField.StringValue = textField.StringValue.ToUpper();

            if (length == 5)
            {
                FocusNextKeyField(textField);
            }
        }

        /// <summary>
        /// Focus goes from field 1 to 2, 2 to 3, 3 to 4 and 4 to 5; for the fifth field, or any
        /// other field, nothing happens.
        /// </summary>
        void FocusNextKeyField(NSTextField textField)
        {
            if (textField == registerKeyField1)
            {
                registerKeyField2.BecomeFirstResponder();
            }
            else if (textField == registerKeyField2)
            {
                registerKeyField3.BecomeFirstResponder();
            }
            else if (textField == registerKeyField3)
            {
                registerKeyField4.BecomeFirstResponder();
            }
            else if (textField == registerKeyField4)
            {
                registerKeyField5.BecomeFirstResponder();
            }
        }

        /// <summary>
        /// Declared async void so the button action can start it without awaiting it. The segments
        /// are read before the form is locked.
        /// </summary>
        async void TryRegisterAsync()
        {
            var segments = new string[5] {
                registerKeyField1.StringValue,
                registerKeyField2.StringValue,
                registerKeyField3.StringValue,
                registerKeyField4.StringValue,
                registerKeyField5.StringValue
            };

            // The form is locked before the await and unlocked after it, whether registration
            // succeeds or fails.
            SetProcessingUI();

            await _viewModel.RegisterAsync(registerNameTextField.StringValue, segments, _cancellationToken);

            UnsetProcessingUI();

            // Don't show activation failure when the user closed the window.
            // The dialog will appear on the parent window after the sheet closes.
            if (!_viewModel.RegistrationSuccessful && !_cts.IsCancellationRequested)
            {
                GlobalServices.DialogOpener.ShowErrorDialog(
                    "Activation not successful. Please check to ensure your name and key are entered correctly. " +
                    "If you continue to receive this message, contact us at support@app.example.");
            }

            // On success the success tab is shown; on failure the enter-key tab stays, with its
            // fields editable again.
            if (_viewModel.RegistrationSuccessful)
            {
                SetSuccessUI();
            }
        }

        /// <summary>
        /// Disables Activate and locks the name and all five key fields, but leaves Cancel enabled
        /// so a running request can still be aborted.
        /// </summary>
        void SetProcessingUI()
        {
            registerActivateButton.Enabled = false;
            registerNameTextField.Editable = false;
            registerKeyField1.Editable = false;
            registerKeyField2.Editable = false;
            registerKeyField3.Editable = false;
            registerKeyField4.Editable = false;
            registerKeyField5.Editable = false;
            processingSpinner.StartAnimation(this);
        }

        void UnsetProcessingUI()
        {
            registerActivateButton.Enabled = true;
            registerNameTextField.Editable = true;
            registerKeyField1.Editable = true;
            registerKeyField2.Editable = true;
            registerKeyField3.Editable = true;
            registerKeyField4.Editable = true;
            registerKeyField5.Editable = true;
            processingSpinner.StopAnimation(this);
        }

        /// <summary>
        /// Shows the name and formatted key as the view model reports them, not the raw text of the
        /// fields.
        /// </summary>
        void SetSuccessUI()
        {
            successNameLabel.StringValue = _viewModel.NameString;
            successKeyLabel.StringValue = _viewModel.FormattedKeyString;
            mainTabView.Select(successTabViewItem);
        }

        [Outlet]
        NSTabViewItem enterKeyTabViewItem { get; set; }

        [Outlet]
        NSTabView mainTabView { get; set; }

        [Outlet]
        NSProgressIndicator processingSpinner { get; set; }

        [Outlet]
        NSButton registerActivateButton { get; set; }

        [Outlet]
        NSButton registerCancelButton { get; set; }

        [Outlet]
        NSTextField registerKeyField1 { get; set; }

        [Outlet]
        NSTextField registerKeyField2 { get; set; }

        [Outlet]
        NSTextField registerKeyField3 { get; set; }

        [Outlet]
        NSTextField registerKeyField4 { get; set; }

        [Outlet]
        NSTextField registerKeyField5 { get; set; }

        [Outlet]
        NSTextField registerNameTextField { get; set; }

        [Outlet]
        NSButton successExitButton { get; set; }

        [Outlet]
        NSTextField successKeyLabel { get; set; }

        [Outlet]
        NSTextField successNameLabel { get; set; }

        [Outlet]
        NSTabViewItem successTabViewItem { get; set; }

        [Action("registerActivateButtonClick:")]
        void registerActivateButtonClick(NSButton sender)
        {
            // Each click gets a new source, so Cancel signals only the latest registration;
            // earlier sources are not cancelled here.
            _cts = new CancellationTokenSource();
            _cancellationToken = _cts.Token;
            TryRegisterAsync();
        }

        [Action("registerCancelButtonClick:")]
        void registerCancelButtonClick(NSButton sender)
        {
            // Null-conditional because Cancel can be pressed before Activate was ever clicked.
            _cts?.Cancel();
            if (View.Window.IsSheet)
            {
                View.Window.SheetParent.EndSheet(View.Window);
            }
            View.Window.Close();
        }

        [Action("successExitButtonClick:")]
        void successExitButtonClick(NSButton sender)
        {
            // Terminates the whole application, not just this window.
            NSApplication.SharedApplication.Terminate(this);
        }

        /// <summary>
        /// Disposes each of the fifteen outlets that is set and clears its property, so repeated
        /// calls are harmless.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (enterKeyTabViewItem != null)
            {
                enterKeyTabViewItem.Dispose();
                enterKeyTabViewItem = null;
            }

            if (mainTabView != null)
            {
                mainTabView.Dispose();
                mainTabView = null;
            }

            if (registerKeyField1 != null)
            {
                registerKeyField1.Dispose();
                registerKeyField1 = null;
            }

            if (registerKeyField2 != null)
            {
                registerKeyField2.Dispose();
                registerKeyField2 = null;
            }

            if (registerKeyField3 != null)
            {
                registerKeyField3.Dispose();
                registerKeyField3 = null;
            }

            if (registerKeyField4 != null)
            {
                registerKeyField4.Dispose();
                registerKeyField4 = null;
            }

            if (registerKeyField5 != null)
            {
                registerKeyField5.Dispose();
                registerKeyField5 = null;
            }

            if (registerNameTextField != null)
            {
                registerNameTextField.Dispose();
                registerNameTextField = null;
            }

            if (successExitButton != null)
            {
                successExitButton.Dispose();
                successExitButton = null;
            }

            if (successKeyLabel != null)
            {
                successKeyLabel.Dispose();
                successKeyLabel = null;
            }

            if (successNameLabel != null)
            {
                successNameLabel.Dispose();
                successNameLabel = null;
            }

            if (successTabViewItem != null)
            {
                successTabViewItem.Dispose();
                successTabViewItem = null;
            }

            if (registerCancelButton != null)
            {
                registerCancelButton.Dispose();
                registerCancelButton = null;
            }

            if (registerActivateButton != null)
            {
                registerActivateButton.Dispose();
                registerActivateButton = null;
            }

            if (processingSpinner != null)
            {
                processingSpinner.Dispose();
                processingSpinner = null;
            }
        }
    }
}
