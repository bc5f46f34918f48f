// The host example: does the Unity player's part for Fiend Legion — the frame loop and the console as input device.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace MeldaVik.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Commands are read on a background thread and executed on the frame thread, one between two frames.
            ConcurrentQueue<string> commands = new ConcurrentQueue<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    commands.Enqueue(line);
                }
                commands.Enqueue("quit");
            });
            reader.IsBackground = true;

            Host.Start();
            reader.Start();
            while (true)
            {
                // One command a frame, as typed input arrives.
                if (commands.TryDequeue(out string command))
                {
                    if (command.Trim() == "quit")
                    {
                        return;
                    }
                    try
                    {
                        Console.Write(Host.Run(command));
                    }
                    catch (Exception e)
                    {
                        // As Unity does, an error in a handler is logged and the game goes on.
                        Console.WriteLine(e);
                    }
                }
                Host.Wait(Host.FrameTime);
            }
        }
    }
}
