/*
 * Reads numbers and strings in the big-endian layout of Java's DataOutput. Each multi-byte number
 * is read, its bytes are reversed, and it is converted with BitConverter. Strings are a 16-bit
 * length followed by modified UTF-8 bytes. Overrides without logic pass straight through to
 * BinaryReader, and ReadColor adds a record of three ints.
 */
using SkiaSharp;
using System;
using System.IO;
using System.Text;

namespace LorreNor.Document.Saving
{
    internal class JavaBinaryReader : BinaryReader
    {
        /// <summary>
        /// The byte order is big endian by default.
        /// </summary>
        public JavaBinaryReader(Stream input) : base(input) {}

        public override Stream BaseStream => base.BaseStream;

        public override void Close()
        {
            base.Close();
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool ReadBoolean()
        {
            return base.ReadBoolean();
        }

        public override byte ReadByte()
        {
            return base.ReadByte();
        }

        public override byte[] ReadBytes(int count)
        {
            return base.ReadBytes(count);
        }

        public override char ReadChar()
        {
            // Reversing turns big-endian bytes into the little-endian order BitConverter uses on a
            // little-endian machine. Near the end of the stream ReadBytes returns fewer bytes, and
            // BitConverter then throws ArgumentException.
            byte[] bytes = base.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToChar(bytes, 0);
        }

        public override double ReadDouble()
        {
            byte[] bytes = base.ReadBytes(8);
            Array.Reverse(bytes);
            return BitConverter.ToDouble(bytes, 0);
        }

        public override Int32 ReadInt32()
        {
            byte[] bytes = base.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        public override float ReadSingle()
        {
            byte[] bytes = base.ReadBytes(4);
            Array.Reverse(bytes);
            return BitConverter.ToSingle(bytes, 0);
        }

        public override Int16 ReadInt16()
        {
            byte[] bytes = base.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToInt16(bytes, 0);
        }

        public override UInt16 ReadUInt16()
        {
            byte[] bytes = base.ReadBytes(2);
            Array.Reverse(bytes);
            return BitConverter.ToUInt16(bytes, 0);
        }

        public override string ReadString()
        {
            // 16 unsigned bits indicating the length
            UInt16 count = ReadUInt16();

            // Followed by all the characters specified
            return ConvertFromUTF(ReadBytes(count));
        }

        private static String ConvertFromUTF(byte[] buf)
        {
            // The capacity is only a starting size; the builder grows as characters are added.
            StringBuilder result = new StringBuilder(buf.Length / 2 + 2);
            int pos = 0;
            while (pos < buf.Length)
            {
                // ASCII chars in ASCII format less than 127
                if ((buf[pos] & 0x80) == 0)
                {
                    // A single byte 0xxxxxxx is the character itself.
                    result.Append((char)(buf[pos++] & 0xFF));
                }
                else if ((buf[pos] & 0xE0) == 0xC0)
                {
                    // 2 bytes
                    if (pos + 1 >= buf.Length || ((buf[pos + 1] & 0xC0) != 0x80))
                        throw new Exception("UTF data format exception");
                    // Two bytes, 110xxxxx 10xxxxxx, give five plus six bits: C3 A9 becomes (0x03
                    // << 6) | 0x29 = 0xE9.
                    result.Append((char)(((buf[pos++] & 0x1F) << 6) | (buf[pos++] & 0x3F)));
                }
                else if ((buf[pos] & 0xF0) == 0xE0)
                {
                    // 3 bytes
                    if (pos + 2 >= buf.Length || ((buf[pos + 1] & 0xC0) != 0x80 || (buf[pos + 2] & 0xC0) != 0x80))
                        throw new Exception("UTF data format exception");
                    // Three bytes, 1110xxxx 10xxxxxx 10xxxxxx, give 4 + 6 + 6 = 16 bits, one full
                    // UTF-16 unit.
                    result.Append((char)(((buf[pos++] & 0x0F) << 12) | ((buf[pos++] & 0x3F) << 6) | (buf[pos++] & 0x3F)));
                }
                else
                {
                    // Lead bytes of the form 10xxxxxx, or 11110xxx and above, land here, so
                    // four-byte sequences are rejected.
                    throw new Exception("UTF data format exception");
                }
            }
            return result.ToString();
        }

        public SKColor ReadColor()
        {
            int r = ReadInt32();
            int g = ReadInt32();
            int b = ReadInt32();

            // Each channel is stored as a full 32-bit int, and only its low byte is kept; this
            // constructor sets alpha to 255.
            return new SKColor((byte) r, (byte) g, (byte) b);
        }

        public override String ToString()
        {
            return base.ToString();
        }
        

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void FillBuffer(int numBytes)
        {
            base.FillBuffer(numBytes);
        }
    }
}
