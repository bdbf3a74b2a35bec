/*
 * Reads and writes a little-endian binary format in one direction per instance. The Read factories
 * wrap a content file or a byte array in a BinaryReader, and Write creates a file wrapped in a
 * BinaryWriter. Values must be read back in the same order they were written. Text is UTF-16, so
 * each character takes two bytes. Close releases the reader or writer and the stream.
 */
using Microsoft.Xna.Framework;
using System.IO;
using System.Text;
using System;

namespace Calranix.BMaxStream
{
	public class BMaxStream
	{
		// Construction

		private Stream _Stream;
		private BinaryReader _BinaryReader;
		private BinaryWriter _BinaryWriter;
		/// <summary>
		/// Only the Read factories set this flag. Close uses it to pick the reader or the writer,
		/// since the other one stays null.
		/// </summary>
		private bool _Reading = false;

		public BMaxStream(Stream stream)
		{
			this._Stream = stream;
		}

		public static BMaxStream Read(String name)
		{
			BMaxStream stream = new BMaxStream(TitleContainer.OpenStream(name));
			stream._BinaryReader = new BinaryReader(stream._Stream, Encoding.Unicode); 
			stream._Reading = true;
			return stream;
		}

		public static BMaxStream Read(byte[] bytes)
		{
			BMaxStream stream = new BMaxStream(new MemoryStream(bytes));
			stream._BinaryReader = new BinaryReader(stream._Stream, Encoding.Unicode); 
			stream._Reading = true;
			return stream;
		}

		public byte ReadByte()
		{
			return _BinaryReader.ReadByte();
		}

		public int ReadInt()
		{
			return _BinaryReader.ReadInt32();
		}

		public bool ReadBool()
		{
			return _BinaryReader.ReadByte() != 0;
		}

		public float ReadFloat()
		{
			return _BinaryReader.ReadSingle();
		}

		public Color ReadColor()
		{
			// Four bytes stored as B, G, R, A are read as one little-endian int. For example, the
			// bytes 10 20 30 40 (hex) give 0x40302010, so a=0x40, r=0x30, g=0x20 and b=0x10.
			int value = _BinaryReader.ReadInt32();
			byte a = (byte)(value >> 24);
			byte r = (byte)(value >> 16);
			byte g = (byte)(value >> 8);
			byte b = (byte)(value >> 0);
			return new Color(r,g,b,a);
		}

		public String ReadString()
		{
			// A 16-bit character count comes before the characters. For example, "hi" is stored as
			// the count 2 followed by four bytes of UTF-16.
			Int16 size = _BinaryReader.ReadInt16();
			Char[] charArray = _BinaryReader.ReadChars(size);
			return new string(charArray);
		}

		public static BMaxStream Write(String name)
		{
			BMaxStream stream = new BMaxStream(File.Create(name));
			stream._BinaryWriter = new BinaryWriter(stream._Stream, Encoding.Unicode); 
			return stream;
		}

		public void WriteByte(byte val)
		{
			_BinaryWriter.Write(val);
		}

		public void WriteBool(bool val)
		{
			// BinaryWriter writes a bool as one byte, 1 or 0, and ReadBool treats any nonzero byte
			// as true.
			_BinaryWriter.Write(val);
		}

		public void WriteInt(int val)
		{
			_BinaryWriter.Write(val);
		}

		public void WriteFloat(float val)
		{
			_BinaryWriter.Write(val);
		}

		public void WriteColor(Color color)
		{
			WriteByte(color.B);
			WriteByte(color.G);
			WriteByte(color.R);
			WriteByte(color.A);
		}

		public void WriteString(String str)
		{
			_BinaryWriter.Write((short)str.Length);
			Char[] cArr = str.ToCharArray();
			_BinaryWriter.Write(cArr);
		}

		public void Close()
		{
			if (_Reading)
				_BinaryReader.Close();
			else
				_BinaryWriter.Close();
			_Stream.Close();
		}
	}
}

namespace Calranix.BMaxStream
{
	static class StringExtensions
	{
		internal static string[] Split(this string text, string separator)
		{
			// Empty entries are kept, so splitting "a,,b" on "," gives three parts.
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}
	}
}
