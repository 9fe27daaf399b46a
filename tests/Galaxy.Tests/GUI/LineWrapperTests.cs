using System;
using System.Collections.Generic;
using System.Linq;
using Galaxy.Common.Assets;
using Galaxy.Viewer.GUI;
using Galaxy.Viewer.GUI.Controls;
using Galaxy.Viewer.GUI.Theme;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Galaxy.Tests.GUI
{
    /// <summary>
    /// The line breaks the wrappers give a label, measured with a font whose every character is 10 px wide
    /// </summary>
    public class LineWrapperTests
    {
        private static GUI_Label Label(string text, int width)
        {
            // The theme is a shared static; ??= sets it only if it is null, so a theme already set
            // by another test stays in place.
            UIGlobals.UITheme ??= new GUI_Theme("test");

            // Range(32, 95) gives char codes 32 to 126, so the font covers every character in
            // these texts.
            List<char> chars = Enumerable.Range(32, 95).Select(c => (char)c).ToList();
            List<Rectangle> glyphs = chars.Select(c => new Rectangle(0, 0, 10, 12)).ToList();
            // Each glyph advances 0 + 10 + 0 px, so a 100 px label holds exactly 10 characters per
            // line.
            List<Vector3> kerning = chars.Select(c => new Vector3(0, 10, 0)).ToList();
            // '?' is the default character, drawn for any character outside the list.
            SpriteFont font = new SpriteFont(null, glyphs, glyphs, chars, 12, 0, kerning, '?');

            GUI_Label label = new GUI_Label(text);
            label.cFont = new Asset_Font(Guid.NewGuid()) { GetFont = font };
            label.cWidth = width;
            return label;
        }

        private static string[] Wrap(ILineWrapper wrapper, GUI_Label label)
        {
            WrapLine[] lines = wrapper.WrapLines(label);
            // the caret maths rest on each line standing at its StartIndex in the whole text
            foreach (WrapLine line in lines)
            {
                Assert.Equal(label.cText.Substring(line.StartIndex, line.Text.Length), line.Text);
            }
            return lines.Select(l => l.Text).ToArray();
        }

        [Fact]
        public void LongText_BreaksBetweenWords_WithinTheWidth()
        {
            // "jumps over" is exactly 10 characters, or 100 px, so a line that fills the width
            // exactly is kept whole.
            GUI_Label label = Label("the quick brown fox jumps over the lazy dog", 100);

            Assert.Equal(new[] { "the quick", "brown fox", "jumps over", "the lazy", "dog" }, Wrap(new LineWrapperFull(), label));
        }

        [Fact]
        public void WordLongerThanWidth_IsBrokenBetweenCharacters()
        {
            GUI_Label label = Label("a abcdefghijklmnopqrstuvwxy z", 100);

            // The 25-letter word is cut into 10 + 10 + 5 characters, and "z" still fits after the
            // last piece: "uvwxy z" is 7 characters.
            Assert.Equal(new[] { "a", "abcdefghij", "klmnopqrst", "uvwxy z" }, Wrap(new LineWrapperFull(), label));
        }

        [Fact]
        public void EmptyText_GivesOneEmptyLine()
        {
            GUI_Label label = Label(string.Empty, 100);

            // Empty text gives one empty line, not zero lines, from both wrappers.
            Assert.Equal(new[] { string.Empty }, Wrap(new LineWrapperFull(), label));
            Assert.Equal(new[] { string.Empty }, Wrap(new LineWrapperBasic(), label));
        }

        [Fact]
        public void LineBreaksInText_StartNewLines_AndBasicWrapperKeepsLongLines()
        {
            // "\r\n" counts as one break and the "\n" after it adds one empty line. The basic
            // wrapper breaks only at these and leaves the 18-character line longer than the width.
            GUI_Label label = Label("first line is long\r\n\nlast", 100);

            Assert.Equal(new[] { "first line", "is long", string.Empty, "last" }, Wrap(new LineWrapperFull(), label));
            Assert.Equal(new[] { "first line is long", string.Empty, "last" }, Wrap(new LineWrapperBasic(), label));
        }
    }
}
