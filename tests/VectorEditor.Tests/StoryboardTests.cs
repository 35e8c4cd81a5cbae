/*
 * Loads every controller named in the built Main.storyboard and reports each [Outlet] property
 * that is still null once its view is loaded, walking into embedded and tab child controllers as
 * well. The identifiers come from the storyboard XML, so the check covers each identifier the file
 * declares.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AppKit;
using Foundation;

namespace VectorEditor.Tests
{
    public class StoryboardTests
    {
        /// <summary>Every [Outlet] of the controller and of the controllers it embeds, once its view is loaded.</summary>
        private static IEnumerable<string> UnsetOutlets(NSViewController vc)
        {
            // Reading View forces the view to load, and outlets are only connected at that point,
            // so checking them earlier would report them all as missing.
            var view = vc.View;
            var missing = vc.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.GetCustomAttribute<OutletAttribute>() != null && p.GetValue(vc) == null)
                .Select(p => vc.GetType().Name + "." + p.Name).ToList();
            // A tab view controller's tabs are reached through its TabViewItems; any other
            // controller is walked through ChildViewControllers.
            var children = vc is NSTabViewController tabs ? tabs.TabViewItems.Select(i => i.ViewController) : vc.ChildViewControllers;
            // Each child is checked the same way, so nesting at any depth is covered, and null
            // entries are skipped.
            return missing.Concat(children.Where(c => c != null).SelectMany(UnsetOutlets));
        }

        [Fact]
        public void EveryControllerOfTheStoryboardHasItsOutletsConnected()
        {
            using (var app = new AppHost())
            {
                var identifiers = XDocument.Load(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Main.storyboard"))
                    .Descendants().Select(e => (string)e.Attribute("storyboardIdentifier")).Where(i => i != null).ToList();
                // The count is fixed, so adding or removing a storyboard identifier fails here
                // until the number is updated.
                Assert.Equal(16, identifiers.Count);
                var missing = app.Run(() => identifiers.SelectMany(id =>
                {
                    var controller = NSStoryboard.FromName("Main", null).InstantiateControllerWithIdentifier(id);
                    // A window controller is checked through its content view controller; anything
                    // that is neither kind makes the cast throw.
                    var vc = controller as NSViewController ?? ((NSWindowController)controller).ContentViewController;
                    return UnsetOutlets(vc);
                }).ToList());
                Assert.Empty(missing);
            }
        }
    }
}
