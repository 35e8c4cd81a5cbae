/*
 * Feeds a flat list of layers to an outline view and builds each row's cell, which holds a
 * visibility button and an editable name. The data source wraps each LayerViewModel in an NSObject
 * so AppKit can hold it as an item, and keeps a map from view model to wrapper. The delegate
 * records which button and text field currently show which wrapper, because cells are reused. A
 * button click toggles the view model's visibility, and a finished name edit writes the name back.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using VectorEditor.Mac.Controls;
using VectorEditor.Core.ViewModels;

namespace VectorEditor.Mac.DataBinding
{
	[Foundation.Register ("LayersOutlineViewDataSource")]
	public class LayersOutlineViewDataSource : NSOutlineViewDataSource
	{


		public IReadOnlyList<LayerViewModelNativeWrapper> Layers {
			get { return layers; }
		}

		Dictionary<LayerViewModel, LayerViewModelNativeWrapper> nativeMap = new Dictionary<LayerViewModel, LayerViewModelNativeWrapper>();

		List<LayerViewModelNativeWrapper> layers = new List<LayerViewModelNativeWrapper> ();

		public LayersOutlineViewDataSource() {
			
		}

		#region override funcs
		public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			// Only the root item (null) has children, so every layer is a top-level row and
			// nothing nests.
			return item == null ? Layers.Count : 0;
		}

		public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			if (item != null)
				return null;

			// Row order is the order of AddLayer calls.
			return Layers[(int)childIndex];
		}

		public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return false;
		}
		#endregion


		#region name mapping
		/// <summary>
		/// Adding the same view model twice makes the map's Add throw ArgumentException, after the
		/// new wrapper has already been appended to the list.
		/// </summary>
		public LayerViewModelNativeWrapper AddLayer(LayerViewModel layer)
		{
			LayerViewModelNativeWrapper wrapper = new LayerViewModelNativeWrapper(layer);

			layers.Add (wrapper);
			nativeMap.Add (layer, wrapper);

			return wrapper;
		}

		public void ClearLayers()
		{
			layers.Clear ();
			nativeMap.Clear ();
		}

		public LayerViewModelNativeWrapper GetNativeLayer(LayerViewModel layer)
		{
			// Throws KeyNotFoundException for a view model that was never added, or that was
			// dropped by ClearLayers.
			return nativeMap[layer];
		}
		#endregion
	}

	[Foundation.Register ("LayersOutlineViewDelegate")]
	public class LayersOutlineViewDelegate : NSOutlineViewDelegate
	{

		private const string CellIdentifier = "DataCell";

		TextFieldDelegate textFieldDelegate;

		/// <summary>
		/// The button maps are kept in both directions. The button-to-layer map lets a click find
		/// its layer, and the layer-to-button map lets VisibilityDidChangeForLayer find the button.
		/// </summary>
		Dictionary<NSButton, LayerViewModelNativeWrapper> buttonToLayerMap = new Dictionary<NSButton, LayerViewModelNativeWrapper>();
		Dictionary<LayerViewModelNativeWrapper, NSButton> layerToButtonMap = new Dictionary<LayerViewModelNativeWrapper, NSButton>();
		Dictionary<NSTextField, LayerViewModelNativeWrapper> textFieldToLayerMap = new Dictionary<NSTextField, LayerViewModelNativeWrapper>();

		public LayersOutlineViewDelegate()
		{
			// The delegate gets this same dictionary instance, so it sees every later mapping made
			// in MapControlsToLayer.
			textFieldDelegate = new TextFieldDelegate(textFieldToLayerMap);
		}

		#region Gets view on demand
		public override NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			var layer = (LayerViewModelNativeWrapper)item;

			// MakeView returns a reusable cell with this identifier, or null if there is none. A
			// new cell gets the identifier so the outline view can reuse it later.
			var view = (LayerListTableCellView)outlineView.MakeView(CellIdentifier, this);

			//Has not been defined yet
			if (view == null)
			{
				view = new LayerListTableCellView();
				view.Identifier = CellIdentifier;
			}

			//Set layer name
			view.TextField.StringValue = layer.ViewModel.Name;

			//Set bindings for buttons and text field
			view.ButtonView.Target = this;
			// This selector must match the Export name on toggleLayerVisibility.
			view.ButtonView.Action = new ObjCRuntime.Selector("toggleLayerVisibility:");

			view.TextField.Delegate = textFieldDelegate;

			//Map button and text field to layer for new rows
			MapControlsToLayer(view.ButtonView, view.TextField, layer);
			SetButtonStateForLayerVisibility(layer, view.ButtonView);
			return view;
		}
		#endregion

		public void VisibilityDidChangeForLayer(LayerViewModelNativeWrapper layer)
		{
			// A layer with no cell showing it has no button to update.
			if (layerToButtonMap.TryGetValue(layer, out var button))
			{
				SetButtonStateForLayerVisibility(layer, button);
			}
		}

		#region Generate view helpers
		/// <summary>
		/// Example: a reused button b showed layer L1 and now shows L2. The entry L1 to b is
		/// removed, b is pointed at L2, and L2 is pointed at b, so L1 no longer claims a button it
		/// does not own.
		/// </summary>
		private void MapControlsToLayer(NSButton button, NSTextField textField, LayerViewModelNativeWrapper layer)
		{
			if (buttonToLayerMap.ContainsKey(button))
			{
				// The layer the reused button showed before no longer owns it.
				layerToButtonMap.Remove(buttonToLayerMap[button]);
				buttonToLayerMap[button] = layer;
			} else
			{
				buttonToLayerMap.Add(button, layer);
			}

			if (layerToButtonMap.ContainsKey(layer))
			{
				layerToButtonMap[layer] = button;
			} else
			{
				layerToButtonMap.Add(layer, button);
			}

			if (textFieldToLayerMap.ContainsKey(textField))
			{
				textFieldToLayerMap[textField] = layer;
			} else
			{
				textFieldToLayerMap.Add(textField, layer);
			}
		}

		[Export("toggleLayerVisibility:")]
		private void toggleLayerVisibility(NSButton button)
		{
			// Throws KeyNotFoundException if the button was never mapped by GetView.
			LayerViewModelNativeWrapper layer = buttonToLayerMap[button];

			layer.ViewModel.ToggleVisibility();
			SetButtonStateForLayerVisibility(layer, button);
		}

		private void SetButtonStateForLayerVisibility(LayerViewModelNativeWrapper layer, NSButton button)
		{
			if (layer.ViewModel.Visible)
			{
				button.State = NSCellStateValue.On;
			}
			else
			{
				button.State = NSCellStateValue.Off;
			}
		}

		class TextFieldDelegate : NSTextFieldDelegate
		{
			Dictionary<NSTextField, LayerViewModelNativeWrapper> mapref;

			public TextFieldDelegate(Dictionary<NSTextField, LayerViewModelNativeWrapper> mapref)
			{
				this.mapref = mapref;
			}

			/// <summary>
			/// The name reaches the view model only when editing ends. The text field must have
			/// been mapped by GetView, or the lookup throws.
			/// </summary>
			public override void EditingEnded(Foundation.NSNotification notification)
			{
				NSTextField textField = (NSTextField)notification.Object;

				LayerViewModelNativeWrapper layer = mapref[textField];
				layer.ViewModel.Name = textField.StringValue;
			}
		}

		#endregion
	}

	public class LayerViewModelNativeWrapper : NSObject
	{
		public LayerViewModel ViewModel { get; set; }

		public LayerViewModelNativeWrapper(LayerViewModel vm)
		{
			ViewModel = vm;
		}
	}
}
