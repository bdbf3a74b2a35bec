using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace DataWriter
{
    /// <summary>
    /// Writes what BMaxStream reads: little-endian ints and floats, one byte per byte and bool,
    /// colours as one int 0xAARRGGBB, strings as an Int16 character count and UTF-16LE characters.
    /// (BMaxStream's own writer can't be used: it opens a read-only stream, writes colours A,R,G,B
    /// and strings as UTF-8.)
    /// </summary>
    internal class BMaxWriter
    {
        private readonly BinaryWriter _Writer;

        internal BMaxWriter(Stream stream)
        {
            _Writer = new BinaryWriter(stream, Encoding.Unicode);
        }

        internal void Byte(int value) { _Writer.Write((byte)value); }
        internal void Bool(bool value) { _Writer.Write((byte)(value ? 1 : 0)); }
        internal void Int(int value) { _Writer.Write(value); }
        internal void Float(float value) { _Writer.Write(value); }

        internal void Color(Color color)
        {
            _Writer.Write((color.A << 24) | (color.R << 16) | (color.G << 8) | color.B);
        }

        internal void String(string text)
        {
            _Writer.Write((short)text.Length);
            _Writer.Write(text.ToCharArray());
        }

        internal void Flush() { _Writer.Flush(); }
    }
}
