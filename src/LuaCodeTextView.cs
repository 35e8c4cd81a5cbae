using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;
using Foundation;
using SkiaSharp;
using VectorEditor.Core.Input;
using VectorEditor.Core.Service;
using VectorEditor.Core.UI;
using VectorEditor.Mac.PlatformServices;

namespace VectorEditor.Mac
{
	/// <summary>
	/// Lua script editor with syntax colouring, auto-indent on Enter and space-based Tab
	/// indentation.
	/// </summary>
	[Register ("LuaCodeTextView")]
	public class LuaCodeTextView : NSTextView
	{
		/// <summary>
		/// One indent level is two spaces. Tab inserts this string and never a tab character.
		/// </summary>
		private const string tabEquivalent = "  ";
		private LuaCodeHighlighter highlighter;
		private List<Tuple<NSRange, NSColor>> colorsToApply;
		private int currentSubstringColorOffset;

		public LuaCodeTextView (IntPtr handle) : base (handle)
		{
			Initialize();
		}

		private void Initialize() {
			highlighter = new LuaCodeHighlighter();
			colorsToApply = new List<Tuple<NSRange, NSColor>>();
			currentSubstringColorOffset = 0;

			Alignment = NSTextAlignment.Left;
			AutomaticLinkDetectionEnabled = false;
			AutomaticDataDetectionEnabled = false;
			AutomaticTextReplacementEnabled = false;
			AutomaticDashSubstitutionEnabled = false;
			AutomaticQuoteSubstitutionEnabled = false;
			AutomaticSpellingCorrectionEnabled = false;
			// No wrapping: the text container is unbounded, so long lines scroll horizontally.
			TextContainer.WidthTracksTextView = false;
			TextContainer.Size = new CGSize (nfloat.MaxValue, nfloat.MaxValue);

			// Colouring takes two steps. DidProcessEditing collects the colours for the edited
			// lines, and TextDidChange applies them as temporary attributes.
			TextDidChange += HandleTextDidChange;
			TextStorage.DidProcessEditing += TextStorage_DidProcessEditing;
		}

		public override void KeyDown (NSEvent theEvent) {
			// Only Enter and Tab are handled here. Every other key goes to the base text view.
			Keys key = Conversions.Key ((NSKey)theEvent.KeyCode);

			switch (key) {
				case Keys.Enter:
					HandleEnterKey();
					break;
				case Keys.Tab:
					// The Shift state comes from the global keyboard state, not from the event's
					// modifiers.
					HandleTabKey (GlobalServices.KeyboardState.IsKeyDown (Keys.ShiftKey));
					break;
				default:
					base.KeyDown (theEvent);
					break;
			}
		}

		private void HandleTabKey (bool shiftKeyDown) {
			// With no selection, Shift+Tab removes one level from the current line. At the start
			// of a line, Tab inserts two spaces at the caret; anywhere else it inserts them at the
			// start of the line.
			if (SelectedRange.Length == 0) {
				if (shiftKeyDown) {
					DecreaseCurrentLineIndent();
				}
				else if (CaretIsAtBeginningOfLine()) {
					InsertText (new NSString (tabEquivalent));
				}
				else {
					IncreaseCurrentLineIndent();
				}
			}
			else {
				if (shiftKeyDown) {
					DecreaseSelectedTextIndent();
				}
				else {
					IncreaseSelectedTextIndent();
				}
			}
		}

		private void HandleEnterKey() {
			// The newline goes in first, so that the "previous line" is the one the caret just
			// left.
			InsertText (new NSString ("\n"), SelectedRange);
			string previousLineText = GetPreviousLineText();

			// This will match any leading spaces at beginning of previous line to reproduce for inserted line
			Match m = new Regex ("^[ ]+", RegexOptions.Multiline).Match (previousLineText);
			
				// automatic indent next line same as above line's indent
			if (m.Success) {
				InsertText (new NSString (m.Value), SelectedRange);
			}
		}

		private string GetPreviousLineText() {
			NSRange currentLineRange = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
            
			// On the first line there is no previous line, so the result is empty and no indent is
			// added.
			if (currentLineRange.Location > 0) {
				var previousLineRange = ((NSString)TextStorage.MutableString).LineRangeForRange (new NSRange (currentLineRange.Location - 1, 0));
				return TextStorage.Substring (previousLineRange.Location, previousLineRange.Length).Value;
			}

			return "";
		}

		private bool CaretIsAtBeginningOfLine() {
			NSRange currentLineRange = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
			return currentLineRange.Location == SelectedRange.Location;
		}

		private void IncreaseSelectedTextIndent() {
			// The end of the text is no line start, so the line after a trailing newline is left
			// alone.
			Regex lineStart = new Regex ("^(?!\\z)", RegexOptions.Multiline);
			// Whole lines covering the selection are re-indented, even when they are only partly
			// selected.
			NSRange selectedLines = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
			var selectedText = TextStorage.Substring (selectedLines.Location, selectedLines.Length).Value;
			TextStorage.Replace (selectedLines, lineStart.Replace (selectedText, tabEquivalent));
			// Direct TextStorage edits do not raise the text-change notification. This call raises
			// it, so the colours are reapplied.
			DidChangeText();
		}

		private void IncreaseCurrentLineIndent() {
			NSRange selectedLines = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
			InsertText (new NSString (tabEquivalent), new NSRange (selectedLines.Location, 0));
		}

		private void DecreaseSelectedTextIndent() {
			// Removes at most one level from each line. Lines that do not start with two spaces
			// are left unchanged.
			Regex lineStart = new Regex (string.Format ("^{0}", tabEquivalent), RegexOptions.Multiline);
			NSRange selectedLines = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
			var selectedText = TextStorage.Substring (selectedLines.Location, selectedLines.Length).Value;
			TextStorage.Replace (selectedLines, lineStart.Replace (selectedText, ""));
			DidChangeText();
		}

		private void DecreaseCurrentLineIndent() {
			NSRange selectedLines = ((NSString)TextStorage.MutableString).LineRangeForRange (SelectedRange);
			NSRange indentRange = new NSRange (selectedLines.Location, tabEquivalent.Length);
			// Only removes text when the line really starts with two spaces. A single space or a
			// tab is left alone.
			if (indentRange.Location >= 0 && indentRange.Location + indentRange.Length <= TextStorage.Length && TextStorage.Substring (indentRange.Location, indentRange.Length).Value == tabEquivalent) {
				TextStorage.Replace (indentRange, "");
				DidChangeText();
			}
		}

		private void TextStorage_DidProcessEditing (object sender, NSTextStorageEventArgs e) {
			// NOTE: there is an issue with temporary attributes where they can revert to the NSTextView's foreground color when
			// moving or modififying the text, so we are having to reapply using HandleTextDidChange event

			// Need to reapply colors to entire line for any edited range
			NSRange lineRange = ((NSString)TextStorage.MutableString).LineRangeForRange (e.EditedRange);

			// Retrieve the string for only the line containing newly edited range
			NSAttributedString textToApply = TextStorage.Substring (lineRange.Location, lineRange.Length);

			// Only colours from the latest edit are kept. Earlier lines keep whatever temporary
			// attributes were already applied.
			colorsToApply.Clear();
			// The highlighter reports indexes relative to the line text. This offset turns them
			// into document positions.
			currentSubstringColorOffset = (int)lineRange.Location;
			TextStorage.BeginEditing();
			highlighter.Highlight (textToApply.Value, SetSubstringColor);
			TextStorage.EndEditing();
		}

		private void HandleTextDidChange (object sender, EventArgs e) {
			TextStorage.BeginEditing();

			// Apply colors after text change to make sure they stick
			foreach (var tuple in colorsToApply)
				LayoutManager.AddTemporaryAttribute (NSStringAttributeKey.ForegroundColor, tuple.Item2, tuple.Item1);

			TextStorage.EndEditing();
		}

		private void SetSubstringColor (SKColor color, int index, int length) {
			// Offset location based on the line that was edited since we are applying colors based the entire line's text
			NSRange colorRange = new NSRange (index + currentSubstringColorOffset, length);
			// The alpha of the SKColor is dropped, so every token colour is opaque.
			NSColor applyColor = NSColor.FromRgb (color.Red, color.Green, color.Blue);
			colorsToApply.Add (new Tuple<NSRange, NSColor> (colorRange, applyColor));
		}
	}
}
