// Stand-in for the maker's library: the TCP socket layer of the server.
// Frame = 4-byte little-endian payload length, then the payload. Network I/O runs on background
// threads (one accept thread, one reader thread per session) that cut the byte stream into frames
// and queue them; the events are raised only from Poll, on the thread that calls it.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VirtualWorld.SocketFramework
{
    public delegate void SessionHandler(short sessionID);

    public delegate void MessageHandler(short sessionID, byte[] message);

    public class SocketServer
    {
        private const int MaxFrameLength = 16 * 1024 * 1024;

        private enum EventKind
        {
            Connected,
            Message,
            Disconnected
        }

        private sealed class NetEvent
        {
            public EventKind Kind;
            public Session Session;
            public byte[] Message;
        }

        private sealed class Session
        {
            public short ID;
            public Socket Socket;
            public NetworkStream Stream;
            public string RemoteAddress;
            public readonly object SendLock = new object();
            public int Closed;
            public volatile bool Removed;
        }

        private readonly object _lock = new object();
        private readonly Dictionary<short, Session> _sessions = new Dictionary<short, Session>();
        private readonly ConcurrentQueue<NetEvent> _events = new ConcurrentQueue<NetEvent>();
        private short _lastID;
        private Socket _listener;
        private Thread _acceptThread;

        public event SessionHandler OnConnected;
        public event SessionHandler OnDisconnected;
        public event MessageHandler OnMessage;

        /// <summary>
        /// Listens on address:port. Returns false (and logs why) if it cannot.
        /// </summary>
        public bool Start(string address, int port)
        {
            if (_listener != null)
            {
                Console.Error.WriteLine("SocketServer: already listening");
                return false;
            }
            Socket listener = null;
            try
            {
                IPAddress ip = IPAddress.Parse(address);
                listener = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                listener.Bind(new IPEndPoint(ip, port));
                listener.Listen(128);
            }
            catch (Exception e) when (e is SocketException || e is FormatException || e is ArgumentException)
            {
                Console.Error.WriteLine("SocketServer: cannot listen on {0}:{1}: {2}", address, port, e.Message);
                if (listener != null)
                    listener.Close();
                return false;
            }
            _listener = listener;
            _acceptThread = new Thread(() => AcceptLoop(listener));
            _acceptThread.IsBackground = true;
            _acceptThread.Name = "SocketServer.Accept";
            _acceptThread.Start();
            return true;
        }

        /// <summary>
        /// Opens an outgoing connection in the same session-id space. Returns its session id, or -1.
        /// OnConnected is not raised for it (the caller has the id); its messages and its
        /// disconnection are raised from Poll like any other session's.
        /// </summary>
        public short Connect(string address, int port)
        {
            Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(address, port);
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("SocketServer: cannot connect to {0}:{1}: {2}", address, port, e.Message);
                socket.Close();
                return -1;
            }
            return AddSession(socket, false);
        }

        /// <summary>
        /// Writes one frame to the session. Returns false if the session is not open or the write fails.
        /// </summary>
        public bool Send(short sessionID, byte[] message)
        {
            Session session = Find(sessionID);
            if (session == null || session.Closed != 0)
                return false;
            byte[] frame = new byte[4 + message.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, message.Length);
            Buffer.BlockCopy(message, 0, frame, 4, message.Length);
            try
            {
                lock (session.SendLock)
                {
                    session.Stream.Write(frame, 0, frame.Length);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                CloseSession(session);
                return false;
            }
        }

        /// <summary>
        /// Closes the session; OnDisconnected is raised for it from Poll.
        /// </summary>
        public void Close(short sessionID)
        {
            Session session = Find(sessionID);
            if (session != null)
                CloseSession(session);
        }

        public string GetRemoteAddress(short sessionID)
        {
            Session session = Find(sessionID);
            return session == null ? null : session.RemoteAddress;
        }

        /// <summary>
        /// Raises at most max queued events, in arrival order, on the calling thread. Returns how many
        /// were raised. An exception thrown by a handler leaves Poll; the event is consumed.
        /// </summary>
        public int Poll(int max)
        {
            int raised = 0;
            NetEvent ev;
            while (raised < max && _events.TryDequeue(out ev))
            {
                Session session = ev.Session;
                switch (ev.Kind)
                {
                    case EventKind.Connected:
                        raised++;
                        if (OnConnected != null)
                            OnConnected(session.ID);
                        break;
                    case EventKind.Message:
                        // Frames still queued when the disconnection was raised are dropped.
                        if (session.Removed)
                            break;
                        raised++;
                        if (OnMessage != null)
                            OnMessage(session.ID, ev.Message);
                        break;
                    case EventKind.Disconnected:
                        raised++;
                        session.Removed = true;
                        try
                        {
                            if (OnDisconnected != null)
                                OnDisconnected(session.ID);
                        }
                        finally
                        {
                            // The id becomes free only now, so game code never sees it reused before
                            // it has handled the disconnection.
                            lock (_lock)
                            {
                                _sessions.Remove(session.ID);
                            }
                        }
                        break;
                }
            }
            return raised;
        }

        /// <summary>
        /// Stops listening and closes every session (their disconnections are raised from Poll).
        /// </summary>
        public void Stop()
        {
            Socket listener = _listener;
            _listener = null;
            if (listener != null)
            {
                listener.Close();
                _acceptThread.Join();
                _acceptThread = null;
            }
            List<Session> sessions;
            lock (_lock)
            {
                sessions = new List<Session>(_sessions.Values);
            }
            foreach (Session session in sessions)
                CloseSession(session);
        }

        private Session Find(short sessionID)
        {
            lock (_lock)
            {
                Session session;
                _sessions.TryGetValue(sessionID, out session);
                return session;
            }
        }

        private void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.Accept();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                AddSession(socket, true);
            }
        }

        private short AddSession(Socket socket, bool raiseConnected)
        {
            socket.NoDelay = true;
            IPAddress remote = ((IPEndPoint)socket.RemoteEndPoint).Address;
            if (remote.IsIPv4MappedToIPv6)
                remote = remote.MapToIPv4();
            Session session = new Session();
            session.Socket = socket;
            session.Stream = new NetworkStream(socket, false);
            session.RemoteAddress = remote.ToString();
            lock (_lock)
            {
                short id = NextFreeID();
                if (id < 0)
                {
                    Console.Error.WriteLine("SocketServer: no free session id, refusing {0}", session.RemoteAddress);
                    socket.Close();
                    return -1;
                }
                session.ID = id;
                _sessions.Add(id, session);
                if (raiseConnected)
                    _events.Enqueue(new NetEvent { Kind = EventKind.Connected, Session = session });
            }
            Thread reader = new Thread(() => ReadLoop(session));
            reader.IsBackground = true;
            reader.Name = "SocketServer.Session" + session.ID;
            reader.Start();
            return session.ID;
        }

        // Called under _lock: the next positive id after the last one given, skipping ids in use.
        private short NextFreeID()
        {
            for (int tries = 0; tries < short.MaxValue; tries++)
            {
                _lastID = _lastID == short.MaxValue ? (short)1 : (short)(_lastID + 1);
                if (!_sessions.ContainsKey(_lastID))
                    return _lastID;
            }
            return -1;
        }

        private void ReadLoop(Session session)
        {
            byte[] header = new byte[4];
            try
            {
                while (true)
                {
                    session.Stream.ReadExactly(header, 0, 4);
                    int length = BinaryPrimitives.ReadInt32LittleEndian(header);
                    if (length < 0 || length > MaxFrameLength)
                    {
                        Console.Error.WriteLine("SocketServer: session {0} sent a frame of length {1}, closing it", session.ID, length);
                        break;
                    }
                    byte[] payload = new byte[length];
                    session.Stream.ReadExactly(payload, 0, length);
                    _events.Enqueue(new NetEvent { Kind = EventKind.Message, Session = session, Message = payload });
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The peer closed the connection, or Close/Stop closed it.
            }
            CloseSession(session);
        }

        private void CloseSession(Session session)
        {
            if (Interlocked.Exchange(ref session.Closed, 1) != 0)
                return;
            _events.Enqueue(new NetEvent { Kind = EventKind.Disconnected, Session = session });
            try
            {
                session.Socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException)
            {
                // Already reset by the peer.
            }
            session.Socket.Close();
        }
    }
}
