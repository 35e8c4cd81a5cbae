/*
 * Holds the rows of the plugin table as wrapped plugin view models. The manager controller clears
 * and refills it, then reloads the table, and the table delegate reads each row's wrapper back
 * through GetObjectValue. Every column of a row gets the same wrapper.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;

using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Support;
using VectorEditor.Mac.Support;


namespace VectorEditor.Mac.ViewControllers
{
    [Register("PluginTableDataSource")]
    public class PluginTableDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// Shared with the table delegate, which picks a cell by these column identifiers.
        /// </summary>
        public const string NameColumnIdentifier = "NameColumn";
        public const string AuthorColumnIdentifier = "AuthorColumn";


        public IReadOnlyList<PluginViewModelNativeWrapper> Plugins { get => plugins; }


        private List<PluginViewModelNativeWrapper> plugins = new List<PluginViewModelNativeWrapper>();


        public override nint GetRowCount(NSTableView tableView)
        {
            return plugins.Count;
        }


        /// <summary>
        /// A negative row, such as -1 from SelectedRow with nothing selected, gives null.
        /// </summary>
        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            if (row < 0 || row > plugins.Count)
            {
                return null;
            }
            return plugins[(int)row];
        }


        public void AddPlugin(PluginViewModel plugin)
        {
            plugins.Add(new PluginViewModelNativeWrapper(plugin));
        }


        public void ClearPlugins()
        {
            plugins.Clear();
        }
    }
}
