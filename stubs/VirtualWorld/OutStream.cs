// Stand-in for the maker's library: the reader half of the wire codec.
// Reads the formats InStream writes, from the start of the buffer; reading past the end throws.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace VirtualWorld
{
    public class OutStream
    {
        private readonly byte[] _data;
        private int _position;

        public OutStream(byte[] stream)
        {
            _data = stream;
            _position = 0;
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (count < 0 || _data.Length - _position < count)
                throw new EndOfStreamException(string.Format("need {0} bytes at offset {1}, stream has {2}", count, _position, _data.Length));
            ReadOnlySpan<byte> bytes = new ReadOnlySpan<byte>(_data, _position, count);
            _position += count;
            return bytes;
        }

        public byte ReadByte()
        {
            return Take(1)[0];
        }

        public bool ReadBool()
        {
            return Take(1)[0] != 0;
        }

        public int ReadInt()
        {
            return BinaryPrimitives.ReadInt32LittleEndian(Take(4));
        }

        public long ReadLong()
        {
            return BinaryPrimitives.ReadInt64LittleEndian(Take(8));
        }

        public float ReadFloat()
        {
            return BinaryPrimitives.ReadSingleLittleEndian(Take(4));
        }

        public double ReadDouble()
        {
            return BinaryPrimitives.ReadDoubleLittleEndian(Take(8));
        }

        public string ReadString()
        {
            int count = ReadInt();
            return Encoding.UTF8.GetString(Take(count));
        }
    }
}
