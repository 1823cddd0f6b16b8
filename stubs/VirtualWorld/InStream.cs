// Stand-in for the maker's library: the writer half of the wire codec.
// Values are little-endian; a string is an int byte count followed by its UTF-8 bytes.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace VirtualWorld
{
    public class InStream
    {
        private readonly MemoryStream _buffer = new MemoryStream();

        public void WriteByte(byte value)
        {
            _buffer.WriteByte(value);
        }

        public void WriteBool(bool value)
        {
            _buffer.WriteByte(value ? (byte)1 : (byte)0);
        }

        public void WriteInt(int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32LittleEndian(bytes, value);
            _buffer.Write(bytes);
        }

        public void WriteLong(long value)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteInt64LittleEndian(bytes, value);
            _buffer.Write(bytes);
        }

        public void WriteFloat(float value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteSingleLittleEndian(bytes, value);
            _buffer.Write(bytes);
        }

        public void WriteDouble(double value)
        {
            Span<byte> bytes = stackalloc byte[8];
            BinaryPrimitives.WriteDoubleLittleEndian(bytes, value);
            _buffer.Write(bytes);
        }

        // The wire has no null string: null is written as the empty string.
        public void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
            WriteInt(bytes.Length);
            _buffer.Write(bytes, 0, bytes.Length);
        }

        public byte[] GetByteStream()
        {
            return _buffer.ToArray();
        }
    }
}
