/*
 * Splits Lua source into coloured runs with one multiline regular expression and hands each run to
 * a callback, so the caller owns the text view and applies the colours.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace VectorEditor.Core.UI
{
    /// <summary>
    /// Colours Lua source: keywords, strings, numbers and comments.
    /// </summary>
    public class LuaCodeHighlighter
    {
        public static readonly SKColor PlainColor = new SKColor(0x20, 0x20, 0x20);
        public static readonly SKColor KeywordColor = new SKColor(0xAA, 0x0D, 0x91);
        public static readonly SKColor StringColor = new SKColor(0xC4, 0x1A, 0x16);
        public static readonly SKColor NumberColor = new SKColor(0x1C, 0x00, 0xCF);
        public static readonly SKColor CommentColor = new SKColor(0x00, 0x74, 0x00);

        private static readonly HashSet<string> keywords = new HashSet<string>
        {
            "and", "break", "do", "else", "elseif", "end", "false", "for", "function", "goto", "if", "in",
            "local", "nil", "not", "or", "repeat", "return", "then", "true", "until", "while"
        };

        /// <summary>
        /// Alternatives are tried in order at each position, leftmost match first. So "--" inside a
        /// string already under way stays part of the string, and a word that starts with a letter
        /// takes its digits along ("x1" is one word, not a number). A comment ends at its line end.
        /// The closing quote is optional, so an unclosed string is coloured up to its next quote or
        /// the end of the text.
        /// </summary>
        private static readonly Regex tokens = new Regex(
            @"(?<comment>--.*$)|(?<string>""(\\.|[^""\\])*""?|'(\\.|[^'\\])*'?)|(?<number>\b\d+(\.\d+)?([eE][-+]?\d+)?\b)|(?<word>[A-Za-z_]\w*)",
            RegexOptions.Multiline);

        /// <summary>Calls setColor(colour, index, length) for each coloured run of the text.</summary>
        public void Highlight(string text, Action<SKColor, int, int> setColor)
        {
            // The whole text is first reset to the plain colour; every later call paints over part
            // of it, so the calls must be applied in order.
            setColor(PlainColor, 0, text.Length);
            foreach (Match m in tokens.Matches(text))
            {
                if (m.Groups["comment"].Success)
                {
                    setColor(CommentColor, m.Index, m.Length);
                }
                else if (m.Groups["string"].Success)
                {
                    setColor(StringColor, m.Index, m.Length);
                }
                else if (m.Groups["number"].Success)
                {
                    setColor(NumberColor, m.Index, m.Length);
                }
                else if (keywords.Contains(m.Value))
                {
                    // Other words, such as variable and function names, keep the plain colour from
                    // the first call.
                    setColor(KeywordColor, m.Index, m.Length);
                }
            }
        }
    }
}
