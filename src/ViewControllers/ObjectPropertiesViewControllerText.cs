/*
 * Binds the text-formatting controls of the properties panel two-way to text properties of
 * Drawing.SelectionManager: font family, size, bold, italic, underline, superscript and subscript.
 * The five style buttons go through a boolean-to-button-state converter. The font pop-up goes
 * through a converter that maps family names to menu items. When the view loads, the italic,
 * underline, superscript and subscript buttons receive rendered titles, and the font menu is
 * filled. The same loop registers each menu item in that converter, so the binding can select the
 * item for a family name and read a name back from a selection.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

using VectorEditor.Mac.DataBinding;
using VectorEditor.Mac.Controls;
using VectorEditor.Core;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.ViewControllers
{
	[Register ("ObjectPropertiesViewControllerText")]
	public partial class ObjectPropertiesViewControllerText : ObjectPropertiesViewControllerBase
	{
		#region Private Fields

		/// <summary>
		/// Mapping between font family names and the pop-up's menu items. It is filled by
		/// SetTextFontMenuContents and read by the pop-up binding, so both must share this one
		/// instance.
		/// </summary>
		FontFamilyNameToNSMenuItemConverter fontFamilyNameToNSMenuItemConverter;

		#endregion

		#region Constructors

		public ObjectPropertiesViewControllerText (IntPtr handle) : base (handle)
		{			
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ObjectPropertiesViewControllerText (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		/// <summary>
		/// Creates the converter here rather than later, so it exists before bindings or menu
		/// building refer to it.
		/// </summary>
		void Initialize ()
		{
			fontFamilyNameToNSMenuItemConverter = new FontFamilyNameToNSMenuItemConverter ();
		}

		#endregion

		#region Overridden Methods

		protected override void InitBindingsImpl ()
		{
			// SelectedItem is an NSMenuItem while the source holds a family name, so the converter
			// translates in both directions using the items registered in SetTextFontMenuContents.
			DataBinding.DataBinding textFontPopUpButton_binding = dataBindingManager.Bind (Drawing.SelectionManager, "SelectionTextFontFamily", 
				textFontPopUpButton, "SelectedItem", DataBindingMode.TwoWay, fontFamilyNameToNSMenuItemConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (textFontPopUpButton_binding);
			
			// The size text field and stepper both bind to SelectionTextSize through FloatValue,
			// so either control can change it.
			DataBinding.DataBinding textSizeTextField_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextSize", textSizeTextField, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (textSizeTextField_binding);
			
			DataBinding.DataBinding textSizeStepper_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextSize", textSizeStepper, "FloatValue", DataBindingMode.TwoWay);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (textSizeStepper_binding);
			
			// BooleanToButtonStateConverter turns the selection's true/false flag into the
			// button's State and back; the same pattern repeats for the other four style flags.
			DataBinding.DataBinding boldTextRadioButton_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextBold", 
				boldTextRadioButton, "State", DataBindingMode.TwoWay, 
				ValueConverters.BooleanToButtonStateConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (boldTextRadioButton_binding);
			
			DataBinding.DataBinding italicTextRadioButton_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextItalic", 
				italicTextRadioButton, "State", DataBindingMode.TwoWay, 
				ValueConverters.BooleanToButtonStateConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (italicTextRadioButton_binding);
			
			DataBinding.DataBinding underlineTextRadioButton_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextUnderline", 
				underlineTextRadioButton, "State", DataBindingMode.TwoWay, 
				ValueConverters.BooleanToButtonStateConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (underlineTextRadioButton_binding);
			
			DataBinding.DataBinding superscriptTextRadioButton_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextSuperscript", 
				superscriptTextRadioButton, "State", DataBindingMode.TwoWay, 
				ValueConverters.BooleanToButtonStateConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (superscriptTextRadioButton_binding);
			
			DataBinding.DataBinding subscriptTextRadioButton_binding = dataBindingManager.Bind (
				Drawing.SelectionManager, "SelectionTextSubscript", 
				subscriptTextRadioButton, "State", DataBindingMode.TwoWay, 
				ValueConverters.BooleanToButtonStateConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding (subscriptTextRadioButton_binding);
		}

		#endregion

		#region Overridden Methods
		
		/// <summary>
		/// Base setup runs first. Both helpers use outlets, which are connected by the time
		/// ViewDidLoad is called.
		/// </summary>
		public override void ViewDidLoad ()
		{
			base.ViewDidLoad ();
			
			StyleTextPropertiesButtons ();
			SetTextFontMenuContents ();
		}

		#endregion

		#region Private Methods
		
		/// <summary>
		/// Gives four style buttons attributed titles that preview their effect: italic "I",
		/// underlined "U", and "X2" with a smaller "2" for superscript and subscript.
		/// </summary>
		void StyleTextPropertiesButtons ()
		{
			NSRange twoCharacterTitleRange = new NSRange (0, 2);
			// On "X2", the range from 0 with length 2 covers both characters, while the range from
			// 1 with length 1 covers only the "2".
			NSRange regularItemRange = new NSRange (0, 1);
			NSRange subSuperItemRange = new NSRange (1, 1);

			nfloat defaultFontSize = NSFont.SmallSystemFontSize;
			// The "2" is drawn 4 points smaller than the other title text; for example, a small
			// system size of 11 gives 9.
			nfloat subSuperFontSize = defaultFontSize - 4;
			nfloat subSuperYOffset = 3;

			// The shared default paragraph style is immutable, so a mutable copy is taken before
			// its alignment is changed.
			NSMutableParagraphStyle centeredParagraph = (NSMutableParagraphStyle)NSParagraphStyle.DefaultParagraphStyle.MutableCopy ();
			centeredParagraph.Alignment = NSTextAlignment.Center;

			// Italic Text Button
			NSMutableAttributedString attributedItalicString = new NSMutableAttributedString ("I");
			NSFont italicFont = NSFontManager.SharedFontManager.ConvertFont (NSFont.SystemFontOfSize (defaultFontSize), NSFontTraitMask.Italic);
			
			// BeginEditing and EndEditing group the attribute changes into one batch.
			attributedItalicString.BeginEditing ();
			attributedItalicString.AddAttribute (NSStringAttributeKey.Font, italicFont, regularItemRange);
			attributedItalicString.AddAttribute (NSStringAttributeKey.ParagraphStyle, centeredParagraph, regularItemRange);
			attributedItalicString.EndEditing ();

			italicTextRadioButton.AttributedTitle = attributedItalicString;

			// Underline Text Button
			NSMutableAttributedString attributedUnderlineString = new NSMutableAttributedString ("U");
			
			attributedUnderlineString.BeginEditing ();
			attributedUnderlineString.AddAttribute (NSStringAttributeKey.Font, NSFont.SystemFontOfSize (defaultFontSize), regularItemRange);
			attributedUnderlineString.AddAttribute (NSStringAttributeKey.ParagraphStyle, centeredParagraph, regularItemRange);
			// The underline style is stored as an NSNumber holding the integer value of
			// NSUnderlineStyle.Single.
			attributedUnderlineString.AddAttribute (NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32 ((int)NSUnderlineStyle.Single), regularItemRange);
			attributedUnderlineString.EndEditing ();
			
			underlineTextRadioButton.AttributedTitle = attributedUnderlineString;

			// Superscript Text Button
			NSMutableAttributedString attributedSuperscriptString = new NSMutableAttributedString ("X2");

			attributedSuperscriptString.BeginEditing ();
			attributedSuperscriptString.AddAttribute (NSStringAttributeKey.Font, NSFont.SystemFontOfSize (defaultFontSize), twoCharacterTitleRange);
			attributedSuperscriptString.AddAttribute (NSStringAttributeKey.ParagraphStyle, centeredParagraph, twoCharacterTitleRange);
			// A baseline offset of 3 points raises the "2" above the "X".
			attributedSuperscriptString.AddAttribute (NSStringAttributeKey.BaselineOffset, NSNumber.FromNFloat (subSuperYOffset), subSuperItemRange);
			// Added after the full-range font, this font replaces it on the "2" only; in the
			// reverse order the full-range font would overwrite the smaller size.
			attributedSuperscriptString.AddAttribute (NSStringAttributeKey.Font, NSFont.SystemFontOfSize (subSuperFontSize), subSuperItemRange);
			attributedSuperscriptString.EndEditing ();

			superscriptTextRadioButton.AttributedTitle = attributedSuperscriptString;

			// Subscript Text Button
			NSMutableAttributedString attributedSubscriptString = new NSMutableAttributedString ("X2");
			
			attributedSubscriptString.BeginEditing ();
			attributedSubscriptString.AddAttribute (NSStringAttributeKey.Font, NSFont.SystemFontOfSize (defaultFontSize), twoCharacterTitleRange);
			attributedSubscriptString.AddAttribute (NSStringAttributeKey.ParagraphStyle, centeredParagraph, twoCharacterTitleRange);
			// Subscript gets the smaller font without a baseline offset, so unlike the superscript
			// title its "2" stays on the baseline.
			attributedSubscriptString.AddAttribute (NSStringAttributeKey.Font, NSFont.SystemFontOfSize (subSuperFontSize), subSuperItemRange);
			attributedSubscriptString.EndEditing ();
			
			subscriptTextRadioButton.AttributedTitle = attributedSubscriptString;
		}

		/// <summary>
		/// Adds one menu item per font face from GlobalServices.FontManager.FontFaces to the
		/// pop-up. Each title is drawn in its own face at the system font size, and each item is
		/// registered in the converter. When a face name equals the system font's family name, that
		/// item becomes the converter's default.
		/// </summary>
		void SetTextFontMenuContents ()
		{
			// The system font's family name is taken at size 12; it is compared against each face
			// name below to choose the default item.
			string defaultFamilyName = NSFont.SystemFontOfSize (12).FamilyName;

			// Clean up old binding data
			fontFamilyNameToNSMenuItemConverter.Clear ();

			// Build new list of fonts
			foreach (string fontName in GlobalServices.FontManager.FontFaces) {
				NSMenuItem item = new NSMenuItem ();
				NSMutableAttributedString attributedItemTitle = new NSMutableAttributedString (fontName);
				
				attributedItemTitle.BeginEditing ();
				// The range length is the string's length, so the face is applied to the whole
				// title.
				attributedItemTitle.AddAttribute (NSStringAttributeKey.Font, NSFont.FromFontName (fontName, NSFont.SystemFontSize), new NSRange (0, fontName.Length));
				attributedItemTitle.EndEditing ();
				
				item.AttributedTitle = attributedItemTitle;
				textFontPopUpButton.Menu.AddItem (item);

				// Add/update value used to synchronize item selection
				fontFamilyNameToNSMenuItemConverter.Add (fontName, item);

				// Set default item
				if (fontName == defaultFamilyName)
					fontFamilyNameToNSMenuItemConverter.Default = item;
			}
		}
		
		#endregion
	}
}
