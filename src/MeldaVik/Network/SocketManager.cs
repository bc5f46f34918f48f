/*
 * Runs one TCP connection at a time on a background thread. ConnectToServer closes any current
 * connection and starts a thread that connects, calls the handler, then reads frames and queues
 * each one as a pooled NetworkMessage on MessageManager. SendMessage writes a whole frame under a
 * lock on the connection. A connection is marked Closed once: Drop, used on failures, also queues
 * a ServerDisconnectedMessage, while Close, used on request, does not.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MeldaVik.FiendLegion.Messages;
using MeldaVik.FiendLegion.Miscs;
using MeldaVik.MessagingSystem;
using UnityEngine;

namespace MeldaVik.Network
{
    /// <summary>
    /// The TCP client to the game's servers. A frame is a 4-byte little-endian length of the content,
    /// a 4-byte little-endian message type, then the content as UTF-8 JSON.
    /// </summary>
    public class SocketManager
    {
        /// <summary>
        /// The length field and the type field, four bytes each.
        /// </summary>
        private const int HEADER_SIZE = 8;

        private static SocketManager _instance;
        public static SocketManager Instance
        {
            get { return _instance ?? (_instance = new SocketManager()); }
        }

        public static bool IsConnected
        {
            get
            {
                Connection connection = Instance._connection;
                return connection != null && connection.Client.Connected && !connection.Closed;
            }
        }

        private readonly Stack<NetworkMessage> _pool = new Stack<NetworkMessage>();
        /// <summary>
        /// Volatile so callers and reader threads see a new connection at once; each thread keeps
        /// its own Connection object, so a replaced connection's thread only closes and reports
        /// itself.
        /// </summary>
        private volatile Connection _connection;

        private class Connection
        {
            public TcpClient Client = new TcpClient();
            public NetworkStream Stream;
            public volatile bool Closed;
        }

        public void Init()
        {
            lock (_pool)
            {
                // Tops the pool up to ten and never lowers it.
                for (int i = _pool.Count; i < 10; i++)
                {
                    _pool.Push(new NetworkMessage());
                }
            }
        }

        public void ConnectToServer(string address, int port, EventHandler<SocketEventArgs> handler)
        {
            // The old reader then finds Closed set: it logs no warning, and its Drop returns
            // early, so no disconnect message is queued.
            Close(_connection);
            Connection connection = new Connection();
            _connection = connection;
            Thread thread = new Thread(() => Run(connection, address, port, handler));
            thread.IsBackground = true;
            thread.Start();
        }

        public void SendMessage(string json, int type)
        {
            // Read once, so a connection swapped in meanwhile does not change which stream this
            // send uses.
            Connection connection = _connection;
            if (connection == null || connection.Stream == null || connection.Closed)
            {
                Debug.LogWarning("Not connected; message of type " + type + " dropped.");
                return;
            }

            // Null JSON is sent as empty content with length 0.
            byte[] content = Encoding.UTF8.GetBytes(json ?? string.Empty);
            byte[] frame = new byte[HEADER_SIZE + content.Length];
            // A 5-byte content of type 4 gives a 13-byte frame: 5 at offset 0, 4 at offset 4,
            // content from offset 8.
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), content.Length);
            BitConverter.TryWriteBytes(new Span<byte>(frame, 4, 4), type);
            Buffer.BlockCopy(content, 0, frame, HEADER_SIZE, content.Length);
            try
            {
                // The lock keeps frames from two threads from interleaving on the stream.
                lock (connection)
                {
                    connection.Stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Send failed: " + e.Message);
                // A failed write ends the connection and tells the game through the disconnect
                // message.
                Drop(connection);
            }
        }

        public void DisconnectFromServer()
        {
            Close(_connection);
            // Cleared so IsConnected and SendMessage find no connection.
            _connection = null;
        }

        public void ReleaseMessage(NetworkMessage message)
        {
            lock (_pool)
            {
                _pool.Push(message);
            }
        }

        private NetworkMessage AllocateMessage()
        {
            lock (_pool)
            {
                // An empty pool makes a new message, so the pool never limits how many are in use.
                return _pool.Count > 0 ? _pool.Pop() : new NetworkMessage();
            }
        }

        // Connects, calls the handler, then reads frames until the connection ends.
        private void Run(Connection connection, string address, int port, EventHandler<SocketEventArgs> handler)
        {
            try
            {
                connection.Client.Connect(address, port);
                connection.Stream = connection.Client.GetStream();
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not connect to " + address + ":" + port + ": " + e.Message);
                Drop(connection);
                return;
            }
            // Closed while connecting, so the thread stops without calling the handler or reading.
            if (connection.Closed)
            {
                return;
            }

            if (handler != null)
            {
                handler(this, new SocketEventArgs());
            }

            byte[] header = new byte[HEADER_SIZE];
            try
            {
                while (!connection.Closed)
                {
                    // Blocks until the whole header has arrived; end of stream throws, which ends
                    // the loop.
                    ReadExactly(connection.Stream, header);
                    int length = BitConverter.ToInt32(header, 0);
                    int type = BitConverter.ToInt32(header, 4);
                    // A length of 0 gives an empty content string.
                    byte[] content = new byte[length];
                    ReadExactly(connection.Stream, content);

                    NetworkMessage message = AllocateMessage();
                    message.MessageType = (NetworkMessageType)type;
                    message.Content = Encoding.UTF8.GetString(content);
                    // Queued from this thread; handlers run later on the main thread in
                    // MessageManager.Update.
                    MessageManager.AddMessage(message);
                }
            }
            catch (Exception e)
            {
                // Closed already set means the close was asked for and the exception was expected,
                // so nothing is logged.
                if (!connection.Closed)
                {
                    Debug.LogWarning("Connection lost: " + e.Message);
                }
            }
            // Reached however the loop ends; a connection already Closed returns without a second
            // message.
            Drop(connection);
        }

        private static void ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                // Read returns 0 at the end of the stream, which would otherwise loop forever.
                if (n <= 0)
                {
                    throw new EndOfStreamException("The server closed the connection.");
                }
                read += n;
            }
        }

        // The connection failed or ended without being asked to: tell the game once.
        private void Drop(Connection connection)
        {
            // Checking and setting under the lock lets only one of several concurrent callers go
            // on to queue the message.
            lock (connection)
            {
                if (connection.Closed)
                {
                    return;
                }
                connection.Closed = true;
            }
            // Closing the client makes a reader's pending Read fail, which ends its loop.
            connection.Client.Close();
            MessageManager.AddMessage(new ServerDisconnectedMessage());
        }

        private static void Close(Connection connection)
        {
            if (connection == null)
            {
                return;
            }
            lock (connection)
            {
                // Unlike Drop, this queues no disconnect message; a later Drop on the same
                // connection returns early.
                connection.Closed = true;
            }
            connection.Client.Close();
        }
    }
}
