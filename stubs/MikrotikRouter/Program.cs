// Stand-in for a Mikrotik router (a device these machines lack): a RouterOS API peer on
// 127.0.0.1:8728 that answers only the login. It accepts the user and password given on its
// command line (!done) and refuses others with the router's message (!trap =message=...).
// Usage: mono MikrotikRouter.exe <user> <password>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace MikrotikRouter
{
    /// <summary>
    /// Only /login is answered; every other command gets a !trap here, where a RouterOS device
    /// would run it.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Uso: MikrotikRouter.exe <usuario> <senha>");
                Environment.Exit(2);
            }

            var listener = new TcpListener(IPAddress.Loopback, 8728);
            listener.Start();
            Console.WriteLine("Mikrotik stand-in em 127.0.0.1:8728, usuário {0}.", args[0]);

            while (true)
            {
                var client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client, args[0], args[1]));
            }
        }

        private static void Serve(TcpClient client, string user, string password)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var sentence = Read(stream);
                        Console.WriteLine("<- " + string.Join(" ", sentence.FindAll(w => !w.StartsWith("=password="))));

                        if (sentence.Count > 0 && sentence[0] == "/login"
                            && sentence.Contains("=name=" + user) && sentence.Contains("=password=" + password))
                        {
                            Write(stream, "!done");
                        }
                        else if (sentence.Count > 0 && sentence[0] == "/login")
                        {
                            Write(stream, "!trap", "=message=invalid user name or password (6)");
                            Write(stream, "!done");
                        }
                        else
                        {
                            Write(stream, "!trap", "=message=no such command");
                            Write(stream, "!done");
                        }
                    }
                }
                catch (IOException)
                {
                    Console.WriteLine("conexão encerrada");
                }
            }
        }

        // Tamanhos de até 0x3FFF bytes: um byte abaixo de 0x80, senão dois com o bit 0x80.
        private static List<string> Read(Stream stream)
        {
            var words = new List<string>();
            for (var length = Next(stream); length != 0; length = Next(stream))
            {
                if ((length & 0x80) != 0) length = ((length & 0x3F) << 8) | Next(stream);
                var bytes = new byte[length];
                for (var i = 0; i < length; i++) bytes[i] = (byte)Next(stream);
                words.Add(Encoding.UTF8.GetString(bytes));
            }

            return words;
        }

        private static void Write(Stream stream, params string[] words)
        {
            Console.WriteLine("-> " + string.Join(" ", words));
            foreach (var word in words)
            {
                var bytes = Encoding.UTF8.GetBytes(word);
                if (bytes.Length >= 0x80) stream.WriteByte((byte)((bytes.Length >> 8) | 0x80));
                stream.WriteByte((byte)bytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }

            stream.WriteByte(0);
        }

        private static int Next(Stream stream)
        {
            var value = stream.ReadByte();
            if (value < 0) throw new IOException("fim");
            return value;
        }
    }
}
