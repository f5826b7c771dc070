// Stands in for the Windows platform API (WinRT projection): Windows.Storage.Streams.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    /// <summary>
    /// A WinRT input stream.
    /// </summary>
    public interface IInputStream
    {
    }

    /// <summary>
    /// A WinRT output stream.
    /// </summary>
    public interface IOutputStream
    {
    }

    /// <summary>
    /// The stand-in's streams: reads and writes go to a .NET stream.
    /// </summary>
    internal class StreamAdapter : IInputStream, IOutputStream
    {
        private readonly Stream stream;

        internal StreamAdapter(Stream stream)
        {
            this.stream = stream;
        }

        internal virtual Stream AsStream()
        {
            return stream;
        }

        /// <summary>
        /// Reads what is there, up to the buffer's size; 0 at the end.
        /// </summary>
        internal virtual int Read(byte[] buffer)
        {
            return AsStream().Read(buffer, 0, buffer.Length);
        }

        internal virtual void Write(byte[] bytes)
        {
            AsStream().Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// Reads strings from an input stream.
    /// </summary>
    public sealed class DataReader
    {
        private readonly StreamAdapter stream;
        private readonly List<byte> loaded = new List<byte>();

        public DataReader(IInputStream inputStream)
        {
            stream = (StreamAdapter)inputStream;
        }

        /// <summary>
        /// Loads up to count bytes from the stream; gives how many were loaded (0 when nothing came).
        /// </summary>
        public IAsyncOperation<uint> LoadAsync(uint count)
        {
            return AsyncOperation.Run(() =>
            {
                byte[] buffer = new byte[count];
                int read = stream.Read(buffer);
                loaded.AddRange(new ArraySegment<byte>(buffer, 0, read));
                return (uint)read;
            });
        }

        /// <summary>
        /// Takes codeUnitCount loaded bytes as UTF-8 text (the reader's default encoding).
        /// </summary>
        public string ReadString(uint codeUnitCount)
        {
            string text = Encoding.UTF8.GetString(loaded.GetRange(0, (int)codeUnitCount).ToArray());
            loaded.RemoveRange(0, (int)codeUnitCount);
            return text;
        }
    }

    /// <summary>
    /// Writes bytes to an output stream.
    /// </summary>
    public sealed class DataWriter
    {
        private readonly StreamAdapter stream;
        private readonly List<byte> pending = new List<byte>();

        public DataWriter(IOutputStream outputStream)
        {
            stream = (StreamAdapter)outputStream;
        }

        public void WriteBytes(byte[] value)
        {
            pending.AddRange(value);
        }

        /// <summary>
        /// Sends the written bytes to the stream; gives their number.
        /// </summary>
        public IAsyncOperation<uint> StoreAsync()
        {
            byte[] bytes = pending.ToArray();
            pending.Clear();
            return AsyncOperation.Run(() =>
            {
                stream.Write(bytes);
                return (uint)bytes.Length;
            });
        }
    }
}
