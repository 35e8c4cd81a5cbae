/*
 * Keeps a property on one object in step with a property on another object, or with a callback. It
 * subscribes to whatever change signal the source type offers and pushes the value it reads,
 * optionally converted, to the target. The constructors record both ends and the mode, and
 * CreateBinding builds one or two one-way links. Each link pairs a getter and a setter, chosen by
 * type in PropertyGetter and PropertySetter, with a handler from AddPropertyChangedHandler. Every
 * subscription records how to remove itself in onDispose or nativeObservers, and Dispose runs
 * those.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using AppKit;
using Foundation;
using VectorEditor.Mac.Controls;

namespace VectorEditor.Mac.DataBinding
{

	public class DataBinding : IDisposable
	{
		public delegate void DataBindingCallback (object sender, object value);

		/// <summary>
		/// Collects one unsubscribe action per event handler attached by this binding, so Dispose
		/// can detach exactly what was attached.
		/// </summary>
		event Action onDispose;
		object A;
		object B;
		//member of A to bind
		string propA;
		//member of B to bind
		string propB;
		DataBindingMode mode;
		IValueConverter conv;

		List<IDisposable> nativeObservers;
		/// <summary>
		/// One guard shared by every link of this binding. While a handler is pushing a value, any
		/// nested notification is dropped. In TwoWay mode, setting B would otherwise fire the
		/// reverse link and write the value straight back to A.
		/// </summary>
		bool inHandler;

		DataBindingCallback srcCallback;

		#region Interface
		/// <summary>
		/// Both public constructors chain here, so nativeObservers exists before CreateBinding can
		/// add observers to it.
		/// </summary>
		private DataBinding () : base ()
		{
			inHandler = false;
			nativeObservers = new List<IDisposable> ();
		}

		/// <summary>
		/// In TwoWay mode both objects must offer a change signal and a setter for their property,
		/// because a link is built in each direction.
		/// </summary>
		public DataBinding (object source, string sourcePropName, object dest, string destPropName, DataBindingMode mode = DataBindingMode.OneWay, IValueConverter conv = null) : this ()
		{
			this.A = source;
			this.propA = sourcePropName;
			this.B = dest;
			this.propB = destPropName;
			this.mode = mode;
			this.conv = conv;
			CreateBinding ();
		}

		/// <summary>
		/// Callback mode has no destination object: each source change is passed, after conversion,
		/// to onPropChanged.
		/// </summary>
		public DataBinding (object source, string sourcePropName, DataBindingCallback onPropChanged, IValueConverter conv = null) : this ()
		{
			this.A = source;
			this.propA = sourcePropName;
			this.B = null;
			this.propB = null;
			this.mode = DataBindingMode.OneWayWithCallback;
			this.conv = conv;

			this.srcCallback = onPropChanged;
			CreateBinding ();
		}
		#endregion

		#region Implementation
		private void CreateBinding ()
		{
			// The switch has no default, so a mode not listed here creates no link and throws
			// nothing.
			switch (mode) {
			case DataBindingMode.OneWay:
				CreateOneWay (A, propA, B, propB, false);
				break;
			case DataBindingMode.OneWayWithCallback:
				CreateOneWay (A, propA, srcCallback);
				break;
			case DataBindingMode.TwoWay:
				CreateOneWay (A, propA, B, propB, false);
				// The reverse link runs the same converter through ConvertBack, so one converter
				// maps A to B and B back to A.
				CreateOneWay (B, propB, A, propA, true);
				break;
			}
		}

		/// <summary>
		/// The getter and setter are resolved once, here. An unsupported type or property name
		/// therefore throws ArgumentException while the binding is being built, not when a change
		/// arrives.
		/// </summary>
		private void CreateOneWay (object src, string srcPropName, object dest, string destPropName, bool convertBack)
		{
			Func<object,object> getterSrc = PropertyGetter (src, srcPropName);
			Action<object,object> setterDest = PropertySetter (dest, destPropName);

			AddPropertyChangedHandler (src, srcPropName, () => {
				object srcVal = getterSrc.Invoke (src);

				if (!inHandler) {
					inHandler = true;
					object finalSrcVal;
					if (conv != null)
						finalSrcVal = convertBack ? conv.ConvertBack (srcVal) : conv.Convert (srcVal);
					else
						finalSrcVal = srcVal;

					setterDest.Invoke (dest, finalSrcVal);
					inHandler = false;
				}
			});
		}

		/// <summary>
		/// If the property currently holds a collection, this also forwards that collection's
		/// change events to the same callback.
		/// </summary>
		private void CreateOneWay (object src, string srcPropName, DataBindingCallback callback)
		{
			//No destination, only callback for when prop is changed
			Func<object,object> getterSrc = PropertyGetter (src, srcPropName);
			AddCollectionChangedCallback (src, srcPropName, callback);
			AddPropertyChangedHandler (src, srcPropName, () => {
				object srcVal = getterSrc.Invoke (src);

				if (!inHandler) {
					inHandler = true;
					object convertedVal;
					if (conv != null)
						convertedVal = conv.Convert (srcVal);
					else
						convertedVal = srcVal;
					callback.Invoke(src, convertedVal);
					inHandler = false;
				}
			});
		}

		private void AddCollectionChangedCallback (object src, string srcPropName, DataBindingCallback callback)
		{
			Func<object,object> getterSrc = PropertyGetter (src, srcPropName);
			var boundProperty = getterSrc (src);

			// Only the collection object held at binding time is subscribed. The handler re-reads
			// the property, so the collection it reports is whatever the property holds when the
			// event fires.
			if (boundProperty is INotifyCollectionChanged) {
				NotifyCollectionChangedEventHandler cheventHandler = (sender, e) => {
					var collection = (INotifyCollectionChanged)getterSrc (src);
					if (!inHandler) {
						inHandler = true;
						callback (src, new CollectionBindingCallbackArgs (collection, e));
						inHandler = false;
					}
				};
				(boundProperty as INotifyCollectionChanged).CollectionChanged += cheventHandler;	
				onDispose += () => {
					(boundProperty as INotifyCollectionChanged).CollectionChanged -= cheventHandler;
				};
			}
		}

		/// <summary>
		/// The order of the checks matters. NSPopUpButton derives from NSButton, so it must be
		/// matched before the NSButton case. A control whose property name matches none of the
		/// names here falls through to the key-value observing branch. Names are compared ignoring
		/// case.
		/// </summary>
		private void AddPropertyChangedHandler (object obj, string propertyName, Action handler)
		{
			EventHandler h;

			if (obj is NSTextField) {
				// A text field reports a change only when editing ends, not on each keystroke.
				if (string.Equals (propertyName, "StringValue", StringComparison.CurrentCultureIgnoreCase) || string.Equals (propertyName, "FloatValue", StringComparison.CurrentCultureIgnoreCase) ||
				    string.Equals (propertyName, "IntValue", StringComparison.CurrentCultureIgnoreCase) || string.Equals (propertyName, "BackgroundColor", StringComparison.CurrentCultureIgnoreCase)) {
					h = (sender, e) => {
						handler ();
					};
					(obj as NSTextField).EditingEnded += h;

					onDispose += () => {
						(obj as NSTextField).EditingEnded -= h;
					};
					return;
				}
			}
			if (obj is NSPopUpButton) {
				if (string.Equals (propertyName, "SelectedItem", StringComparison.CurrentCultureIgnoreCase)) {
					h = (sender, e) => {
						handler ();
					};
					(obj as NSPopUpButton).Activated += h;

					onDispose += () => {
						(obj as NSPopUpButton).Activated -= h;
					};
					return;
				}
			}
			if (obj is NSOutlineView) {
				if (string.Equals (propertyName, "SelectedRow", StringComparison.CurrentCultureIgnoreCase)) {
					h = (sender, e) => {
						handler ();
					};
					(obj as NSOutlineView).Activated += h;

					onDispose += () => {
						(obj as NSOutlineView).Activated -= h;
					};
					return;
				}
			}
			if (obj is NSStepper) {
				if (string.Equals (propertyName, "FloatValue", StringComparison.CurrentCultureIgnoreCase) || string.Equals (propertyName, "IntValue", StringComparison.CurrentCultureIgnoreCase)) {
					h = (sender, e) => {
						handler ();
					};
					(obj as NSStepper).Activated += h;

					onDispose += () => {
						(obj as NSStepper).Activated -= h;
					};
					return;
				}
			}
			if (obj is NSButton) {
				if (string.Equals (propertyName, "State", StringComparison.CurrentCultureIgnoreCase)) {
					h = (sender, e) => {
						handler ();
					};
					(obj as NSButton).Activated += h;

					onDispose += () => {
						(obj as NSButton).Activated -= h;
					};
					return;
				}
			}
			if (obj is INotifyPropertyChanged) {
				PropertyChangedEventHandler eventHandler = (sender, e) => {
					// A null property name means all properties changed, so it also triggers the
					// handler.
					if (e.PropertyName == propertyName || e.PropertyName == null) {
						handler ();
					}
				};
				(obj as INotifyPropertyChanged).PropertyChanged += eventHandler;

				onDispose += () => {
					(obj as INotifyPropertyChanged).PropertyChanged -= eventHandler;
				};
				return;
			}
			// The observer returned by key-value observing is kept in nativeObservers and disposed
			// in Dispose instead of going through onDispose.
			if (obj is NSObject) {
				var ho = (obj as NSObject).AddObserver (propertyName, NSKeyValueObservingOptions.New, a => {
					handler ();
				});
				nativeObservers.Add (ho);
				return;
			}
			// A plain object that neither raises PropertyChanged nor is an NSObject cannot be a
			// source, even though PropertyGetter could read it by reflection.
			throw new ArgumentException (string.Format ("Invalid object type {0} for observing.", obj.GetType ()));
		}

		/// <summary>
		/// Property names here are matched exactly, while AddPropertyChangedHandler ignores case. A
		/// spelling such as "stringvalue" therefore passes the handler lookup but throws in this
		/// method.
		/// </summary>
		private static Func<object,object> PropertyGetter (object obj, string propertyName)
		{
			if (obj is NSTextField) {
				switch (propertyName) {
				case "StringValue":
					return o => (o as NSTextField).StringValue;
				case "FloatValue":
					return o => (o as NSTextField).FloatValue;
				case "IntValue":
					return o => (o as NSTextField).IntValue;
				case "BackgroundColor":
					return o => (o as NSTextField).BackgroundColor;
				case "Enabled":
					return o => (o as NSTextField).Enabled;
				default:
					throw new ArgumentException (string.Format ("Unknown getter for NSTextField: {0}.", propertyName));
				}
			}
			if (obj is NSPopUpButton) {
				if (propertyName != "SelectedItem") {
					throw new ArgumentException ("Only getter for NSPopUpButton is SelectedItem.");
				}
				return o => (o as NSPopUpButton).SelectedItem;
			}
			if (obj is NSOutlineView) {
				if (propertyName != "SelectedRow") {
					throw new ArgumentException ("Only getter for NSOutlineView is SelectedRow.");
				}
				return o => (o as NSOutlineView).SelectedRow;
			}
			if (obj is NSStepper) {
				switch (propertyName) {
				case "FloatValue":
					return o => (o as NSStepper).FloatValue;
				case "IntValue":
					return o => (o as NSStepper).IntValue;
				default:
					throw new ArgumentException (string.Format ("Unknown getter for NSStepper: {0}.", propertyName));
				}
			}
			if (obj is NSButton) {
				if (propertyName != "State") {
					throw new ArgumentException ("Only getter for NSButton is State.");
				}
				return o => (o as NSButton).State;
			}
			if (obj is NSImageView) {
				if (propertyName != "Image") {
					throw new ArgumentException ("Only getter for NSImageView is Image.");
				}
				return o => (o as NSImageView).Image;
			}			
			if (obj is NSObject) {
				// The key string is created once per getter and reused for every read.
				var nss = new NSString (propertyName);
				// Only nil, NSString and NSNumber results can be unboxed; any other key-value
				// result throws when read.
				return o => UnboxNSObject ((o as NSObject).ValueForKey (nss));
			}
			//Reflection
			{
				var propInfo = obj.GetType ().GetProperty (propertyName);
				return o => propInfo.GetValue (o);
			}
		}

		/// <summary>
		/// The setters use unboxing casts, so the incoming value must already be the exact target
		/// type. For example, a boxed double sent to FloatValue throws InvalidCastException, and a
		/// converter has to produce a float.
		/// </summary>
		private static Action<object,object> PropertySetter (object obj, string propertyName)
		{
			if (obj is NSTextField) {
				switch (propertyName) {
				case "StringValue":
					return (o, v) => (o as NSTextField).StringValue = (string)v;
				case "FloatValue":
					return (o, v) => (o as NSTextField).FloatValue = (float)v;
				case "IntValue":
					return (o, v) => (o as NSTextField).IntValue = (int)v;
				case "BackgroundColor":
					return (o, v) => (o as NSTextField).BackgroundColor = (NSColor)v;
				case "Enabled":
					return (o, v) => (o as NSTextField).Enabled = (bool)v;
				case "Hidden":
					return (o, v) => (o as NSTextField).Hidden = (bool)v;
				default:
					throw new ArgumentException (string.Format ("Unknown setter for NSTextField: {0}.", propertyName));
				}
			}
			if (obj is NSPopUpButton) {
				if (propertyName != "SelectedItem") {
					throw new ArgumentException ("Only setter for NSPopUpButton is SelectedItem.");
				}
				return (o, v) => (o as NSPopUpButton).SelectItem ((NSMenuItem)v);
			}
			if (obj is NSTabView) {
				if (propertyName != "Selected") {
					throw new ArgumentException ("Only setter for NSTabView is Selected.");
				}
				return (o, v) => (o as NSTabView).Select ((NSTabViewItem)v);
			}
			if (obj is NSOutlineView) {
				if (propertyName != "SelectedRow") {
					throw new ArgumentException ("Only setter for NSOutlineView is SelectedRow.");
				}
				// Passing false replaces the current selection instead of extending it.
				return (o, v) => (o as NSOutlineView).SelectRow ((int)v, false);
			}
			if (obj is NSStepper) {
				switch (propertyName) {
				case "FloatValue":
					return (o, v) => (o as NSStepper).FloatValue = (float)v;
				case "IntValue":
					return (o, v) => (o as NSStepper).IntValue = (int)v;
				default:
					throw new ArgumentException (string.Format ("Unknown setter for NSStepper: {0}.", propertyName));
				}
			}
			if (obj is ColorSwatchButton) {
				if (propertyName != "Color") {
					throw new ArgumentException ("Only setter for ColorSwatchButton is Color.");
				}
				return (o, v) => (o as ColorSwatchButton).Color = (CoreGraphics.CGColor)v;
			}
			if (obj is NSButton) {
				switch (propertyName) {
				case "State":
					return (o, v) => (o as NSButton).State = (NSCellStateValue)v;
				case "Enabled":
					return (o, v) => (o as NSButton).Enabled = (bool)v;
				default:
					throw new ArgumentException (string.Format ("Unknown setter for NSButton: {0}.", propertyName));
				}
			}
			if (obj is NSImageView) {
				if (propertyName != "Image") {
					throw new ArgumentException ("Only setter for NSImageView is Image.");
				}
				return (o, v) => (o as NSImageView).Image = (NSImage)v;
			}			
			if (obj is NSObject) {
				var nss = new NSString (propertyName);
				// Values that are not already NSObjects are wrapped with NSObject.FromObject
				// before the key-value write.
				return (o, v) => (o as NSObject).SetValueForKey (v is NSObject ? (NSObject)v : NSObject.FromObject (v), nss);
			}
			//Reflection
			{
				var prop = obj.GetType ().GetProperty (propertyName);
				// The write is skipped when the new value equals the old one by object.Equals, so
				// the target's setter does not run for an unchanged value.
				return (o, v) => {
					var oldVal = prop.GetValue (o);

					if (!object.Equals (oldVal, v))
						prop.SetValue (o, v);

				};
			}
		}


		/// <summary>
		/// Turns a key-value result into a managed value: nil becomes null and NSString becomes
		/// string. NSNumber is unpacked according to its Objective-C type encoding.
		/// </summary>
		private static object UnboxNSObject (NSObject nsobj)
		{
			if (nsobj == null)
				return null;
			if (nsobj is NSString)
				return (nsobj as NSString).ToString ();
			if (nsobj is NSNumber) {
				// The number keeps its own type, so fractions and booleans reach the other side.
				var number = nsobj as NSNumber;
				switch (number.ObjCType) {
				case "c":
				case "B":
					return number.BoolValue;
				case "f":
					return number.FloatValue;
				case "d":
					return number.DoubleValue;
				// Any other encoding, including the wider integer types, is read through
				// Int32Value.
				default:
					return number.Int32Value;
				}
			}

			throw new ArgumentException (string.Format ("Unboxing error from NS type {0}", nsobj.GetType ()));
		}
		#endregion

		#region IDisposable
		#region IDisposable Support
		private bool disposedValue = false; // To detect redundant calls

		/// <summary>
		/// Runs every recorded unsubscribe action and then disposes the key-value observers. After
		/// a disposing call, later calls do nothing.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (!disposedValue) {
				if (disposing) {
					//managed
					onDispose?.Invoke ();
					foreach (var o in nativeObservers)
						o.Dispose ();

					disposedValue = true;
				}
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose ()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			Dispose (true);
		}
		#endregion
		#endregion
	}
}
