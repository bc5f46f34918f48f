// Stands in for the game's servers: starts the load balancer, the game server and the HTTP sign-in/card service on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace GameServer
{
    public static class Program
    {
        public const int Connect = 1;

        // Usage: GameServer [--balancer PORT] [--game PORT] [--http PORT] [--data FILE]
        public static void Main(string[] args)
        {
            int balancerPort = 12345, gamePort = 12346, httpPort = 8081;
            string dataPath = Path.Combine(AppContext.BaseDirectory, "data.json");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--balancer": balancerPort = int.Parse(args[i + 1]); break;
                    case "--game": gamePort = int.Parse(args[i + 1]); break;
                    case "--http": httpPort = int.Parse(args[i + 1]); break;
                    case "--data": dataPath = args[i + 1]; break;
                    default: throw new ArgumentException("Unknown option " + args[i]);
                }
            }

            Store.Load(dataPath);
            Http.Start(httpPort);
            Listen(gamePort, client => new Session(client).Run());
            Listen(balancerPort, client => Balance(client, gamePort));
            Console.WriteLine("Balancer on 127.0.0.1:{0}, game server on {1}, HTTP on {2}", balancerPort, gamePort, httpPort);
            Thread.Sleep(Timeout.Infinite);
        }

        // Accepts clients on a background thread, each served on a thread of its own.
        private static void Listen(int port, Action<Connection> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread accept = new Thread(() =>
            {
                while (true)
                {
                    Connection connection = new Connection(listener.AcceptTcpClient());
                    Thread thread = new Thread(() => serve(connection));
                    thread.IsBackground = true;
                    thread.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        // The load balancer: answers each Connect with the game server's address; the client closes the connection.
        private static void Balance(Connection connection, int gamePort)
        {
            int type;
            while (connection.Read(out type) != null)
            {
                if (type == Connect)
                {
                    connection.Send(Connect, new { Address = "127.0.0.1", Port = gamePort });
                }
            }
            connection.Close();
        }
    }

    // One client's TCP connection speaking SocketManager's frames: 4-byte little-endian content length,
    // 4-byte little-endian message type, then the content as UTF-8 JSON.
    public class Connection
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;

        public Connection(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        // The next frame's content, or null once the connection has ended
        public string Read(out int type)
        {
            type = 0;
            byte[] header = ReadBytes(8);
            if (header == null)
            {
                return null;
            }
            type = BitConverter.ToInt32(header, 4);
            byte[] content = ReadBytes(BitConverter.ToInt32(header, 0));
            return content == null ? null : Encoding.UTF8.GetString(content);
        }

        public void Send(int type, object content)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            byte[] frame = new byte[8 + json.Length];
            BitConverter.TryWriteBytes(new Span<byte>(frame, 0, 4), json.Length);
            BitConverter.TryWriteBytes(new Span<byte>(frame, 4, 4), type);
            Buffer.BlockCopy(json, 0, frame, 8, json.Length);
            try
            {
                lock (this)
                {
                    _stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            _client.Close();
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = _stream.Read(buffer, read, count - read);
                    if (n <= 0)
                    {
                        return null;
                    }
                    read += n;
                }
            }
            catch (Exception)
            {
                return null;
            }
            return buffer;
        }
    }
}
