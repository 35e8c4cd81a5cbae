/*
 * Builds the cell view for each plugin table row. It reads the row's wrapper back from the table's
 * data source, so that source must be a PluginTableDataSource. It picks a cell identifier by
 * column, then reuses a view the table already has under that identifier or creates one. Last, it
 * fills the view's text field with the plugin's name or author.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using System;
using System.CodeDom.Compiler;

using VectorEditor.Core.ViewModels;
using VectorEditor.Core.Support;
using VectorEditor.Mac.Support;

namespace VectorEditor.Mac.ViewControllers
{
    [Register("PluginTableDelegate")]
    public class PluginTableDelegate : NSTableViewDelegate
    {
        const string NameCellIdentifier = "NameCell";
        const string AuthorCellIdentifier = "AuthorCell";


        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            var ds = (PluginTableDataSource)tableView.DataSource;
            var pluginWrapper = (PluginViewModelNativeWrapper)ds.GetObjectValue(tableView, tableColumn, row);

            // A column with any other identifier keeps the empty identifier, and its text is left
            // unset.
            string cellId = "";

            switch (tableColumn.Identifier)
            {
                case PluginTableDataSource.NameColumnIdentifier:
                    cellId = NameCellIdentifier;
                    break;
                case PluginTableDataSource.AuthorColumnIdentifier:
                    cellId = AuthorCellIdentifier;
                    break;
            }

            // MakeView returns null when no view with this identifier is found.
            var view = (NSTableCellView)tableView.MakeView(cellId, this);
            if (view == null)
            {
                view = new NSTableCellView();
                view.Identifier = cellId;
            }

            switch (tableColumn.Identifier)
            {
                case PluginTableDataSource.NameColumnIdentifier:
                    view.TextField.StringValue = pluginWrapper.ViewModel.Name;
                    break;
                case PluginTableDataSource.AuthorColumnIdentifier:
                    view.TextField.StringValue = pluginWrapper.ViewModel.Author;
                    break;
            }
            return view;
        }


    }
}
