// A stand-in for SQL Server, which does not run here. On 127.0.0.1:1433 it answers each client's
// sign-in with a LOGINACK when the database asked for is named on its command line, else with SQL
// Server's error 4060. It takes the client's Windows sign-in token unseen.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServer
{
    class Program
    {
        /// <summary>
        /// Serves one client after another, holding the databases that args name.
        /// </summary>
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:1433");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Serve(client.GetStream(), args);
                }
            }
        }

        /// <summary>
        /// Answers the client's PRELOGIN and LOGIN7.
        /// </summary>
        static void Serve(Stream stream, string[] databases)
        {
            Read(stream);
            // PRELOGIN: version 15.0.2000, encryption not supported.
            Send(stream, new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 208, 0, 0, 2 });
            byte[] login = Read(stream);
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), 2 * BitConverter.ToUInt16(login, 70));
            MemoryStream reply = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(reply, Encoding.Unicode);
            ushort status = 2;
            if (Array.Exists(databases, name => string.Equals(name, database, StringComparison.OrdinalIgnoreCase)))
            {
                // LOGINACK: interface 1, TDS 7.4, program name, version.
                writer.Write((byte)0xAD);
                writer.Write((ushort)28);
                writer.Write(new byte[] { 1, 0x74, 0, 0, 4, 9 });
                writer.Write("SqlServer".ToCharArray());
                writer.Write(new byte[] { 15, 0, 7, 208 });
                status = 0;
            }
            else
            {
                string message = "Cannot open database \"" + database + "\" requested by the login. The login failed.";
                // ERROR: number, state 1, class 11, message, no server or procedure name, line 0.
                writer.Write((byte)0xAA);
                writer.Write((ushort)(14 + 2 * message.Length));
                writer.Write(4060);
                writer.Write(new byte[] { 1, 11 });
                writer.Write((ushort)message.Length);
                writer.Write(message.ToCharArray());
                writer.Write(new byte[6]);
            }
            // DONE: status, command 0, row count 0.
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write(new byte[10]);
            Send(stream, reply.ToArray());
        }

        /// <summary>
        /// Reads the data of the client's next packet.
        /// </summary>
        static byte[] Read(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            byte[] header = reader.ReadBytes(8);
            return reader.ReadBytes(header[2] * 256 + header[3] - 8);
        }

        static void Send(Stream stream, byte[] data)
        {
            stream.Write(new byte[] { 4, 1, (byte)((data.Length + 8) >> 8), (byte)(data.Length + 8), 0, 0, 1, 0 }, 0, 8);
            stream.Write(data, 0, data.Length);
        }
    }
}
