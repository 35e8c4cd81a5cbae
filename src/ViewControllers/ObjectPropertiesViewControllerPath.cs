/*
 * Binds the selection's start arrowhead, end arrowhead, stroke join and stroke cap to four pop-up
 * buttons, using converters that translate between each value and a menu item. Initialize creates
 * the converters when the controller is constructed, ViewDidLoad fills each pop-up's menu, and
 * every item added is also registered with its converter, so the converter can map a selection
 * value to an item and the chosen item back to a value. The bindings set SelectedItem through
 * these converters, so a value only shows in a pop-up if ViewDidLoad added an item for it.
 * Clearing a menu also clears its converter, keeping the two in line.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;
using SkiaSharp;
using VectorEditor.Core.Drawing;
using VectorEditor.Mac.DataBinding;

namespace VectorEditor.Mac.ViewControllers
{
	[Register("ObjectPropertiesViewControllerPath")]
	public class ObjectPropertiesViewControllerPath: ObjectPropertiesViewControllerBase
	{
		public ObjectPropertiesViewControllerPath(IntPtr handle): base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ObjectPropertiesViewControllerPath(NSCoder coder): base(coder)
		{
			Initialize();
		}

		private void Initialize()
		{
			// Start and end get separate converters because each menu owns its own NSMenuItem
			// objects; one converter could not map a type to two items.
			pathStartArrowheadToNSMenuItemConverter = new ArrowheadTypeToMenuItemConverter();
			pathEndArrowheadToNSMenuItemConverter = new ArrowheadTypeToMenuItemConverter();
			strokeJoinToNSMenuItemConverter = new StrokeJoinToMenuItemConverter();
			pathCapToNSMenuItemConverter = new StrokeCapToMenuItemConverter();
		}

		protected override void InitBindingsImpl()
		{
			// Two-way: choosing an item writes the mapped value to the selection, and a selection
			// change selects the item registered for that value.
			var pathStartArrowheadPopUpButton_binding = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArrowheadStart",
			                                                                    pathStartArrowheadPopUpButton, "SelectedItem",
			                                                                    DataBindingMode.TwoWay,
			                                                                    pathStartArrowheadToNSMenuItemConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(pathStartArrowheadPopUpButton_binding);

			var pathEndArrowheadPopUpButton_binding = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionArrowheadEnd",
			                                                                  pathEndArrowheadPopUpButton, "SelectedItem",
			                                                                  DataBindingMode.TwoWay,
			                                                                  pathEndArrowheadToNSMenuItemConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(pathEndArrowheadPopUpButton_binding);

			var pathCornerTypePopUpButton_binding = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionStrokeJoin",
			                                                                pathCornerTypePopUpButton, "SelectedItem",
			                                                                DataBindingMode.TwoWay,
			                                                                strokeJoinToNSMenuItemConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(pathCornerTypePopUpButton_binding);

			var pathCapTypePopUpButton_binding = dataBindingManager.Bind(Drawing.SelectionManager, "SelectionStrokeCap",
			                                                             pathCapTypePopUpButton, "SelectedItem",
			                                                             DataBindingMode.TwoWay,
			                                                             pathCapToNSMenuItemConverter);
			cleanupOnDrawingChange += () => dataBindingManager.RemoveBinding(pathCapTypePopUpButton_binding);
		}

		#region Overrides of NSViewController

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();
			// Each type is added with start true and then false, so both menus list None, Solid,
			// Empty, HalfSolid, HalfEmpty in the same order.
			AddArrowheadType(ArrowheadType.None, true);
			AddArrowheadType(ArrowheadType.None, false);
			AddArrowheadType(ArrowheadType.Solid, true);
			AddArrowheadType(ArrowheadType.Solid, false);
			AddArrowheadType(ArrowheadType.Empty, true);
			AddArrowheadType(ArrowheadType.Empty, false);
			AddArrowheadType(ArrowheadType.HalfSolid, true);
			AddArrowheadType(ArrowheadType.HalfSolid, false);
			AddArrowheadType(ArrowheadType.HalfEmpty, true);
			AddArrowheadType(ArrowheadType.HalfEmpty, false);

			// The null entry comes first, gets an empty title, and is registered with the
			// converter under null.
			AddStrokeJoin(null);
			AddStrokeJoin(SKStrokeJoin.Miter);
			AddStrokeJoin(SKStrokeJoin.Round);
			AddStrokeJoin(SKStrokeJoin.Bevel);

			AddStrokeCap(null);
			AddStrokeCap(SKStrokeCap.Butt);
			AddStrokeCap(SKStrokeCap.Round);
			AddStrokeCap(SKStrokeCap.Square);
		}

		#endregion

		/// <summary>
		/// Loads the image named from the type, such as "Arrowhead.Solid"; the end menu uses it as
		/// is, the start menu a mirrored copy.
		/// </summary>
		private void AddArrowheadType(ArrowheadType type, bool start)
		{
			var img = NSImage.ImageNamed($"Arrowhead.{type}");

			var item = new NSMenuItem("");

			if (start)
			{
				// Translate then Scale maps a point x to width minus x; for a width of 20, x 0
				// goes to 20 and x 20 to 0, so the mirrored image fills the same bounds.
				var t = new NSAffineTransform();
				t.Translate(img.Size.Width, 0);
				t.Scale(-1, 1);

				var flippedImage = new NSImage(img.Size);

				// LockFocus makes flippedImage the drawing target; Concat applies the transform to
				// that context, so it must come after LockFocus and before Draw.
				flippedImage.LockFocus();

				t.Concat();
				img.Draw(new CoreGraphics.CGRect(0, 0, img.Size.Width, img.Size.Height));

				flippedImage.UnlockFocus();

				// None items get no image, leaving an item with an empty title, though the image
				// is still loaded and mirrored.
				if (type != ArrowheadType.None)
					item.Image = flippedImage;

				pathStartArrowheadPopUpButton.Menu.AddItem(item);

				// Registration ties this type to this exact item, which the start binding's
				// converter needs to select it.
				pathStartArrowheadToNSMenuItemConverter.Add(type, item);
			}
			else
			{
				if (type != ArrowheadType.None)
					item.Image = img;

				pathEndArrowheadPopUpButton.Menu.AddItem(item);

				pathEndArrowheadToNSMenuItemConverter.Add(type, item);
			}
		}

		/// <summary>
		/// Menu items and converter entries are removed together so no converter entry points to an
		/// item no longer in its menu.
		/// </summary>
		private void ClearArrowheadTypes()
		{
			pathStartArrowheadPopUpButton.Menu.RemoveAllItems();
			pathStartArrowheadToNSMenuItemConverter.Clear();

			pathEndArrowheadPopUpButton.Menu.RemoveAllItems();
			pathEndArrowheadToNSMenuItemConverter.Clear();
		}

		/// <summary>
		/// The switch picks the title; null leaves it empty. Miter is shown as "Sharp" and Bevel as
		/// "Flat".
		/// </summary>
		private void AddStrokeJoin(SKStrokeJoin? type)
		{
			string title = "";
			switch (type)
			{
				case SKStrokeJoin.Miter:
					title = "Sharp";
					break;
				case SKStrokeJoin.Round:
					title = "Round";
					break;
				case SKStrokeJoin.Bevel:
					title = "Flat";
					break;
			}
			var item = new NSMenuItem(title);

			pathCornerTypePopUpButton.Menu.AddItem(item);

			strokeJoinToNSMenuItemConverter.Add(type, item);
		}

		private void ClearStrokeJoins()
		{
			pathCornerTypePopUpButton.Menu.RemoveAllItems();
			strokeJoinToNSMenuItemConverter.Clear();
		}


		/// <summary>
		/// Same pattern as AddStrokeJoin; Butt is shown as "Flat", and null gets an empty title.
		/// </summary>
		private void AddStrokeCap(SKStrokeCap? type)
		{
			string title = "";
			switch (type)
			{
				case SKStrokeCap.Butt:
					title = "Flat";
					break;
				case SKStrokeCap.Round:
					title = "Round";
					break;
				case SKStrokeCap.Square:
					title = "Square";
					break;
			}
			var item = new NSMenuItem(title);

			pathCapTypePopUpButton.Menu.AddItem(item);

			pathCapToNSMenuItemConverter.Add(type, item);
		}

		private void ClearStrokeCaps()
		{
			pathCapTypePopUpButton.Menu.RemoveAllItems();
			pathCapToNSMenuItemConverter.Clear();
		}

		/// <summary>
		/// Each converter serves one pop-up and holds only the entries added by the Add methods.
		/// </summary>
		private ArrowheadTypeToMenuItemConverter pathStartArrowheadToNSMenuItemConverter;
		private ArrowheadTypeToMenuItemConverter pathEndArrowheadToNSMenuItemConverter;
		private StrokeJoinToMenuItemConverter strokeJoinToNSMenuItemConverter;
		private StrokeCapToMenuItemConverter pathCapToNSMenuItemConverter;


		[Outlet]
		NSPopUpButton pathCapTypePopUpButton { get; set; }

		[Outlet]
		NSPopUpButton pathCornerTypePopUpButton { get; set; }

		[Outlet]
		NSPopUpButton pathEndArrowheadPopUpButton { get; set; }

		[Outlet]
		NSPopUpButton pathStartArrowheadPopUpButton { get; set; }

		/// <summary>
		/// Disposes each connected pop-up and sets it to null; the null checks skip outlets that
		/// are not connected.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (pathCornerTypePopUpButton != null) {
				pathCornerTypePopUpButton.Dispose ();
				pathCornerTypePopUpButton = null;
			}

			if (pathEndArrowheadPopUpButton != null) {
				pathEndArrowheadPopUpButton.Dispose ();
				pathEndArrowheadPopUpButton = null;
			}

			if (pathStartArrowheadPopUpButton != null) {
				pathStartArrowheadPopUpButton.Dispose ();
				pathStartArrowheadPopUpButton = null;
			}

			if (pathCapTypePopUpButton != null) {
				pathCapTypePopUpButton.Dispose ();
				pathCapTypePopUpButton = null;
			}
		}
	}
}
