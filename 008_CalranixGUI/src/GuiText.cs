/*
 * Lays out a string as positioned lines and draws them with the GUI's SpriteBatch. Format splits
 * Text into _TextLine, wrapping words to a width when multiline formatting is on. UpdatePosition
 * then computes one rounded offset per line from the alignment flags, and Refresh runs both in
 * that order. Render needs UpdatePosition to have run after the latest Format, since it indexes
 * one offset per line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AllaLin;
using Calranix.Strings;

namespace Calranix.GUI
{
    public class GuiText
    {
        /// <summary>
        /// Marker inside Text that starts a new paragraph when wrapping.
        /// </summary>
        private const string NewLine = "~n";

        public string Text;
        private Vector2[] _Position;

        public int Lines
        {
            get
            {
                return _TextLine.Count;
            }
        }
        private List<string> _TextLine = new List<string>();

        public GuiText(string text)
        {
            Text = text;
        }

        /// <summary>
        /// Each line is drawn at its stored offset plus (x, y).
        /// </summary>
        public void Render(CalranixGUI gui, int x, int y, SpriteFont font, Color color)
        {
            Vector2 drawPos = new Vector2(x, y);

            for (int i = 0; i < Lines; i++)
                gui.SpriteBatch.DrawString(font, _TextLine[i], _Position[i] + drawPos, color);
        }

        public void Refresh(int width, int height, GuiFormat format, SpriteFont font)
        {
            Format(width, height, format, font);
            UpdatePosition(width, height, format, font);
        }

        public void Format(int width, int height, GuiFormat format, SpriteFont font)
        {
            _TextLine.Clear();

            if (Text == null)
                return;

            bool multiline = (format & GuiFormat.Multiline) != 0;

            // Integer division: with a LineSpacing of 20 and a height of 50, at most 2 lines are
            // kept. Words past that limit are dropped across all paragraphs.
            int maxLines = height / font.LineSpacing;

            // Single-line case: no wrapping and no line limit, even when the text is wider than
            // width.
            if (multiline == false || (font.MeasureString(Text).X < width && Text.Contains(NewLine) == false))
                _TextLine.Add(Text);
            else
            {
                int lines = 0;

                string[] paragraphs = Text.Split(NewLine);

                for (int i = 0; i < paragraphs.Length; i++)
                {
                    string[] words = paragraphs[i].Split(" ");

                    int wordPos = 0;
                    string lineText = "";

                    // Greedy wrap: a word that does not fit closes the line and is retried on the
                    // next one. The first word of a line is always taken, so a word wider than
                    // width gets a line of its own. With width 100, where "aa bb" measures 80 and
                    // "aa bb cc" measures 120, the lines are "aa bb" and "cc". An empty paragraph
                    // from "~n~n" yields one empty line.
                    while (wordPos < words.Length && lines < maxLines)
                    {
                        bool wordAdded = false;
                        float lineLength = 0f;
                        if (lineText != "")
                            lineLength = font.MeasureString(lineText + " " + words[wordPos]).X;
                        if (lineLength <= width)
                        {
                            if (lineText == "")
                                lineText = words[wordPos];
                            else
                                lineText = lineText + " " + words[wordPos];
                            wordAdded = true;
                            wordPos++;
                        }

                        if (wordAdded == false || wordPos == words.Length)
                        {
                            _TextLine.Add(lineText);
                            lineText = "";
                            lines++;
                        }
                    }
                }
            }
        }

        public void UpdatePosition(int width, int height, GuiFormat format, SpriteFont font)
        {
            _Position = new Vector2[Lines];

            float totalHeight = Lines * font.LineSpacing;
            // Halved as an integer before conversion, so a width of 101 gives 50.
            float centerPoint = width / 2;

            float start;
            // Top and Left win over Bottom and Right when both are set. With neither set, the
            // block or line is centred.
            if ((format & GuiFormat.Top) != 0)
                start = 0;
            else if ((format & GuiFormat.Bottom) != 0)
                start = height - totalHeight;
            else
                start = height / 2 - totalHeight / 2f;

            int textLine = 0;
            foreach (string line in _TextLine)
            {
                _Position[textLine].Y = start + font.LineSpacing * textLine;

                if ((format & GuiFormat.Left) != 0)
                    _Position[textLine].X = 0;
                else if ((format & GuiFormat.Right) != 0)
                    _Position[textLine].X = width - font.MeasureString(line).X;
                else
                    _Position[textLine].X = centerPoint - font.MeasureString(line).X / 2f;

                // Snaps each line to whole pixels. Math.Round rounds halves to even, so a 31-wide
                // line centred on 50 starts at 34.5 and becomes 34.
                _Position[textLine].X = (float)Math.Round(_Position[textLine].X);
                _Position[textLine].Y = (float)Math.Round(_Position[textLine].Y);

                textLine++;
            }
        }

        /// <summary>
        /// Width is the widest line and height is LineSpacing per line; with no lines, both are
        /// zero.
        /// </summary>
        public Vector2 GetDimensions(SpriteFont font)
        {
            Vector2 dimensions = Vector2.Zero;

            foreach (string textLine in _TextLine)
                dimensions.X = Math.Max(dimensions.X, font.MeasureString(textLine).X);

            dimensions.Y = font.LineSpacing * _TextLine.Count;

            return dimensions;
        }
    }
}
