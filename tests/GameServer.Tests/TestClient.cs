using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using VirtualWorld;

namespace GameServer.Tests
{
    /// <summary>
    /// A client on 127.0.0.1: sends request frames and reads reply frames (4-byte little-endian
    /// length, then the payload).
    /// </summary>
    public sealed class TestClient : IDisposable
    {
        private readonly TcpClient _tcp = new TcpClient();
        private readonly NetworkStream _stream;

        public TestClient(int port)
        {
            _tcp.Connect(IPAddress.Loopback, port);
            _stream = _tcp.GetStream();
            _stream.ReadTimeout = 60000;
        }

        public void Send(InStream request)
        {
            byte[] payload = request.GetByteStream();
            byte[] frame = new byte[4 + payload.Length];
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 0);
            payload.CopyTo(frame, 4);
            _stream.Write(frame, 0, frame.Length);
        }

        /// <summary>
        /// Reads frames until one whose id is among the given ids; returns the reader positioned
        /// after the id, and the id in <paramref name="id"/>.
        /// </summary>
        public OutStream Receive(out int id, params int[] ids)
        {
            while (true)
            {
                byte[] payload = ReadFrame();
                OutStream os = new OutStream(payload);
                id = os.ReadInt();
                if (Array.IndexOf(ids, id) >= 0)
                    return os;
            }
        }

        public OutStream Receive(int id)
        {
            int got;
            return Receive(out got, id);
        }

        private byte[] ReadFrame()
        {
            byte[] head = ReadExactly(4);
            return ReadExactly(BitConverter.ToInt32(head, 0));
        }

        private byte[] ReadExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException("the server closed the connection");
                read += n;
            }
            return buffer;
        }

        public void Dispose()
        {
            _tcp.Close();
        }
    }
}
