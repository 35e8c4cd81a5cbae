/*
 * Keeps the set of installed font families, picks a default Skia typeface at startup and hands out
 * typefaces by family name from a cache. Lookups only succeed for families that the platform
 * reported when the manager was built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using SkiaSharp;
using VectorEditor.Core.Service;

namespace VectorEditor.Mac.PlatformServices
{
    public class FontManager : IFontManager
    {
        public SKTypeface DefaultTypeface => defaultTypeface;
        SKTypeface defaultTypeface;

        public IEnumerable<string> FontFaces
        {
            get
            {
                // Each enumeration sorts again with the default string comparer, so families added
                // later to the set also appear in order.
                var orderedFonts = availableFonts.OrderBy(k => k);
                foreach (var k in orderedFonts)
                    yield return k;
            }
        }

        readonly string[] defaultTypefaceTries = new string[] { SystemFontName(), "Calibri", "Helvetica", "Arial" };
        /// <summary>
        /// The user font at 12 points is preferred, and the system font is used when it is
        /// unavailable.
        /// </summary>
        static string SystemFontName() => NSFont.UserFontOfSize(12)?.FamilyName ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize).FamilyName;

        HashSet<string> availableFonts;
        Dictionary<string, SKTypeface> cache;

        public FontManager()
        {
            availableFonts = new HashSet<string>();
            cache = new Dictionary<string, SKTypeface>();

            foreach (var k in NSFontManager.SharedFontManager.AvailableFontFamilies)
            {
                if (!availableFonts.Contains(k))
                    availableFonts.Add(k);
            }

            // Candidates are tried in order, and the first family Skia can resolve becomes the
            // default.
            foreach (var name in defaultTypefaceTries)
            {
                defaultTypeface = SKTypeface.FromFamilyName(name, SKFontStyleWeight.Normal, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright);
                if (defaultTypeface != null)
                    break;
            }

            if (defaultTypeface == null)
            {
                // As a last resort, an arbitrary installed family is used. With no installed
                // families, First throws.
                defaultTypeface = GetTypeface(availableFonts.First());
            }
        }

        public SKTypeface GetTypeface(string name)
        {
            if (!availableFonts.Contains(name))
            {
                return null;
            }

            // Whatever the load returns, null included, is cached, so each name is loaded at most
            // once.
            if (!cache.TryGetValue(name, out SKTypeface typeface))
            {
                typeface = LoadTypeface(name);
                cache.Add(name, typeface);
            }

            return typeface;
        }

        private SKTypeface LoadTypeface(string name)
        {
            return SKTypeface.FromFamilyName(name);
        }
    }
}
