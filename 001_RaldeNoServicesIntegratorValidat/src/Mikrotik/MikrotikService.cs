using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace RaldeNo.Integration.Service.Mikrotik
{
    /// <summary>
    /// Conexão com a API do RouterOS (TCP 8728): palavras com prefixo de tamanho, e uma frase
    /// termina com uma palavra vazia. Initialize faz o /login; !done é sucesso, !trap traz o
    /// motivo em =message=.
    /// </summary>
    public class MikrotikService
    {
        private const int ApiPort = 8728;

        private readonly string _ip;
        private readonly string _login;
        private readonly string _password;
        private TcpClient _client;
        private NetworkStream _stream;

        public MikrotikService(string ip, string login, string password)
        {
            _ip = ip;
            _login = login;
            _password = password;
        }

        /// <summary>Mensagem do roteador ou da exceção quando o login falha.</summary>
        public string Error { get; private set; }

        /// <summary>
        /// Abre a conexão e faz o login. Uma conexão que não abre sobe como SocketException.
        /// </summary>
        public bool Initialize()
        {
            // A read that exceeds 10 s throws an IOException, which the catch below turns into
            // false with Error set.
            _client = new TcpClient { ReceiveTimeout = 10000, SendTimeout = 10000 };
            _client.Connect(_ip, ApiPort);
            _stream = _client.GetStream();

            try
            {
                WriteSentence("/login", "=name=" + _login, "=password=" + _password);
                var reply = ReadSentence();

                if (reply.Count > 0 && reply[0] == "!done")
                {
                    return true;
                }

                // Error prefers the text after =message=. With no such word it is the whole reply
                // joined, e.g. "!trap =category=0".
                var message = reply.Find(word => word.StartsWith("=message="));
                Error = message != null ? message.Substring("=message=".Length) : string.Join(" ", reply);

                return false;
            }
            catch (IOException exception)
            {
                Error = exception.Message;
                return false;
            }
        }

        /// <summary>
        /// Closing the client also closes its stream. A second call does nothing, since _client is
        /// then null.
        /// </summary>
        public void Finalize()
        {
            if (_client != null)
            {
                _client.Close();
                _client = null;
            }
        }

        private void WriteSentence(params string[] words)
        {
            foreach (var word in words)
            {
                var bytes = Encoding.UTF8.GetBytes(word);
                var length = EncodeLength(bytes.Length);
                _stream.Write(length, 0, length.Length);
                _stream.Write(bytes, 0, bytes.Length);
            }

            // This zero byte is the length of the empty word that ends the sentence.
            _stream.WriteByte(0);
        }

        private List<string> ReadSentence()
        {
            var words = new List<string>();
            while (true)
            {
                var length = ReadLength();
                if (length == 0)
                {
                    return words;
                }

                var bytes = new byte[length];
                // Read can return fewer bytes than asked, so it loops until the word is complete.
                // A return of 0 means the router closed the connection.
                for (var read = 0; read < length; )
                {
                    var count = _stream.Read(bytes, read, length - read);
                    if (count == 0) throw new IOException("O Mikrotik encerrou a conexão.");
                    read += count;
                }

                words.Add(Encoding.UTF8.GetString(bytes));
            }
        }

        /// <summary>
        /// The high bits of the first byte give how many bytes follow. For example, 200 is below
        /// 0x4000, so it encodes as 0x80 0xC8.
        /// </summary>
        private static byte[] EncodeLength(int length)
        {
            if (length < 0x80) return new[] { (byte)length };
            if (length < 0x4000) return new[] { (byte)((length >> 8) | 0x80), (byte)length };
            if (length < 0x200000) return new[] { (byte)((length >> 16) | 0xC0), (byte)(length >> 8), (byte)length };
            if (length < 0x10000000) return new[] { (byte)((length >> 24) | 0xE0), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
            // Lengths of 0x10000000 and above take a 0xF0 marker plus four bytes.
            return new byte[] { 0xF0, (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length };
        }

        private int ReadLength()
        {
            var first = ReadByte();
            if ((first & 0x80) == 0) return first;
            // Mirrors EncodeLength: 0x80 0xC8 decodes to (0 << 8) | 0xC8 = 200.
            if ((first & 0xC0) == 0x80) return ((first & 0x3F) << 8) | ReadByte();
            if ((first & 0xE0) == 0xC0) return ((first & 0x1F) << 16) | (ReadByte() << 8) | ReadByte();
            if ((first & 0xF0) == 0xE0) return ((first & 0x0F) << 24) | (ReadByte() << 16) | (ReadByte() << 8) | ReadByte();
            // A first byte of 0xF0 or more is a marker only. The length is in the next four bytes.
            return (ReadByte() << 24) | (ReadByte() << 16) | (ReadByte() << 8) | ReadByte();
        }

        /// <summary>
        /// Turning the -1 end-of-stream value into an IOException keeps a closed connection from
        /// being read as length bytes.
        /// </summary>
        private int ReadByte()
        {
            var value = _stream.ReadByte();
            if (value < 0) throw new IOException("O Mikrotik encerrou a conexão.");
            return value;
        }
    }
}
