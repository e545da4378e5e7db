// Stand-in for the phone socket relay between the phones and the table (PQMLSocket's server).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StubServers
{
    // To the table: frames of a 6-byte header (phone id in bytes 0-1, body length in bytes 4-5, little-endian)
    // and a UTF-8 JSON body. From the table: UTF-8 JSON ended by "pqend".
    public class PhoneRelay
    {
        private static readonly byte[] end = Encoding.ASCII.GetBytes("pqend");
        private readonly TcpListener listener;
        private readonly List<Socket> tables = new List<Socket>();

        // Every message the table sends, in order
        public readonly BlockingCollection<string> Received = new BlockingCollection<string>();
        public event Action<string> MessageReceived;

        public PhoneRelay(int port, string host = "127.0.0.1")
        {
            listener = new TcpListener(IPAddress.Parse(host), port);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public int TableCount { get { lock (tables) return tables.Count; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (tables)
            {
                foreach (Socket s in tables) s.Close();
                tables.Clear();
            }
        }

        // Sends one phone message to every connected table; returns how many got it.
        public int Send(int phoneId, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            if (phoneId < 0 || phoneId > ushort.MaxValue || body.Length > ushort.MaxValue)
                throw new ArgumentOutOfRangeException("phoneId", "phone id and body length must fit 16 bits");
            byte[] frame = new byte[6 + body.Length];
            BitConverter.GetBytes((ushort)phoneId).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)body.Length).CopyTo(frame, 4);
            body.CopyTo(frame, 6);
            int sent = 0;
            lock (tables)
            {
                foreach (Socket s in tables.ToArray())
                {
                    try { s.Send(frame); sent++; }
                    catch (SocketException) { tables.Remove(s); }
                }
            }
            return sent;
        }

        private void Accept()
        {
            while (true)
            {
                Socket s;
                try { s = listener.AcceptSocket(); }
                catch (Exception) { return; }
                lock (tables) tables.Add(s);
                new Thread(() => Read(s)) { IsBackground = true }.Start();
            }
        }

        private void Read(Socket s)
        {
            var pending = new List<byte>();
            byte[] buf = new byte[8192];
            try
            {
                int n;
                while ((n = s.Receive(buf)) > 0)
                {
                    for (int i = 0; i < n; i++) pending.Add(buf[i]);
                    int at;
                    while ((at = Find(pending)) >= 0)
                    {
                        string msg = Encoding.UTF8.GetString(pending.GetRange(0, at).ToArray());
                        pending.RemoveRange(0, at + end.Length);
                        Received.Add(msg);
                        MessageReceived?.Invoke(msg);
                    }
                }
            }
            catch (Exception) { }
            lock (tables) tables.Remove(s);
            s.Close();
        }

        private static int Find(List<byte> data)
        {
            for (int i = 0; i <= data.Count - end.Length; i++)
            {
                int j = 0;
                while (j < end.Length && data[i + j] == end[j]) j++;
                if (j == end.Length) return i;
            }
            return -1;
        }
    }
}
