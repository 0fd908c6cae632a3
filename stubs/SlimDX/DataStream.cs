// Part of the SlimDX stand-in (see Math.cs): an in-memory stream of structures.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SlimDX
{
    public class DataStream : Stream
    {
        private readonly byte[] buffer;
        private readonly bool canRead;
        private readonly bool canWrite;
        private long position;

        public DataStream(long sizeInBytes, bool canRead, bool canWrite)
        {
            this.buffer = new byte[sizeInBytes];
            this.canRead = canRead;
            this.canWrite = canWrite;
        }

        public DataStream(Array userBuffer, bool canRead, bool canWrite)
        {
            // Copies the array, so writes change only this copy, unlike SlimDX, which wraps the
            // pinned user array itself.
            this.buffer = ToBytes(userBuffer);
            this.canRead = canRead;
            this.canWrite = canWrite;
        }

        public override bool CanRead { get { return this.canRead; } }
        public override bool CanSeek { get { return true; } }
        public override bool CanWrite { get { return this.canWrite; } }
        public override long Length { get { return this.buffer.Length; } }

        public override long Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public void Write<T>(T value) where T : struct
        {
            this.WriteRange(new[] { value });
        }

        public void WriteRange<T>(T[] data) where T : struct
        {
            byte[] bytes = ToBytes(data);
            this.Write(bytes, 0, bytes.Length);
        }

        public override void Write(byte[] data, int offset, int count)
        {
            // Ignores canWrite and writes anyway, where SlimDX throws NotSupportedException on a
            // stream made without write access.
            System.Buffer.BlockCopy(data, offset, this.buffer, (int)this.position, count);
            this.position += count;
        }

        public override int Read(byte[] data, int offset, int count)
        {
            int read = (int)Math.Max(0, Math.Min(count, this.buffer.Length - this.position));
            System.Buffer.BlockCopy(this.buffer, (int)this.position, data, offset, read);
            this.position += read;
            return read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            this.position = (origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? this.position : this.buffer.Length) + offset;
            return this.position;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Flush()
        {
        }

        internal byte[] ToArray()
        {
            return (byte[])this.buffer.Clone();
        }

        private static byte[] ToBytes(Array data)
        {
            int size = data.Length * Marshal.SizeOf(data.GetType().GetElementType());
            byte[] bytes = new byte[size];
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, size);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }
    }

    public class DataBox
    {
        public DataBox(DataStream data)
        {
            this.Data = data;
        }

        public DataStream Data { get; private set; }
    }
}
