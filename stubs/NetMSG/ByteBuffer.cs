// A small working replacement for NetMSG's ByteBuffer (outside code that cannot be had here), with
// only the members MapFileStorage calls, built on the framework's MemoryStream, BinaryWriter and
// BinaryReader. Values are little-endian; each Get reads back what the matching put wrote.
using System;
using System.IO;

namespace NetMSG
{
    public class ByteBuffer
    {
        private MemoryStream _stream;
        private BinaryWriter _writer;
        private BinaryReader _reader;
        private long _limit;

        private ByteBuffer(MemoryStream stream, long limit)
        {
            _stream = stream;
            _writer = new BinaryWriter(stream);
            _reader = new BinaryReader(stream);
            _limit = limit;
        }

        public static ByteBuffer Allocate(int capacity)
        {
            return new ByteBuffer(new MemoryStream(capacity), capacity);
        }

        public static ByteBuffer Wrap(byte[] bytes)
        {
            return new ByteBuffer(new MemoryStream(bytes, 0, bytes.Length, true, true), bytes.Length);
        }

        public void putShort(short value) { _writer.Write(value); }
        public void putInt(int value) { _writer.Write(value); }
        public void putFloat(float value) { _writer.Write(value); }
        public void putBool(bool value) { _writer.Write(value); }
        public void put(byte value) { _writer.Write(value); }

        public short GetShort() { return _reader.ReadInt16(); }
        public int GetInt() { return _reader.ReadInt32(); }
        public float GetFloat() { return _reader.ReadSingle(); }
        public bool GetBool() { return _reader.ReadBoolean(); }
        public byte Get() { return _reader.ReadByte(); }

        /// <summary>
        /// Ends writing: the limit becomes what was written and reading starts again at 0.
        /// </summary>
        public void Flip()
        {
            _limit = _stream.Position;
            _stream.Position = 0;
        }

        public byte[] ToArray()
        {
            byte[] bytes = new byte[Math.Min(_limit, _stream.Length)];
            Array.Copy(_stream.GetBuffer(), bytes, bytes.Length);
            return bytes;
        }

        public void Clear()
        {
            _stream.Position = 0;
            _limit = _stream.Capacity;
        }

        public void Close()
        {
            _stream.Close();
        }
    }
}
