using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UT_NetWorker;
using Xunit;

namespace Game.Tests
{
    // UT_NetWorker: a Client talks to a TCP peer in framed messages (type, length, from, crc, then the
    // [Field]s of a [Protocol] class); its Dispatcher cuts the byte stream into messages and hands them
    // out one per Dispath, together with the connect and disconnect callbacks.
    public class NetWorkerTests
    {
        [Protocol(7001, true)]
        public class ChatMessage : Message
        {
            /// <summary>
            /// Messages are built by the dispatcher from the registered type, not by the test, so
            /// what they receive is collected here.
            /// </summary>
            public static readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

            [Field("Seq", 1)] public int Seq;
            [Field("Text", 2)] public string Text;

            protected override void OnRespond(bool isRecv)
            {
                // Only received messages are recorded, not the ones this client sends.
                if (isRecv)
                {
                    Received.Enqueue(Seq + ":" + Text);
                }
            }
        }

        /// <summary>
        /// xUnit builds the class anew for each case, so every case registers the type and starts
        /// with an empty queue.
        /// </summary>
        public NetWorkerTests()
        {
            // Message.Register() does this for every [Protocol] class of the game's assembly; this one is the test's.
            typeof(Message).GetMethod("Register", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(uint), typeof(Type) }, null)
                .Invoke(null, new object[] { typeof(ChatMessage).GetCustomAttribute<ProtocolAttribute>().ID, typeof(ChatMessage) });
            ChatMessage.Received.Clear();
        }

        static byte[] Encoded(Message msg)
        {
            msg.Encode();
            return msg.ToBytes();
        }

        static byte[] Chat(int seq, string text)
        {
            var msg = Message.Create<ChatMessage>();
            msg.Seq = seq;
            msg.Text = text;
            return Encoded(msg);
        }

        /// <summary>
        /// Receive may return fewer bytes than asked, so it loops until count arrive; 0 means the
        /// client closed the connection.
        /// </summary>
        static byte[] ReadExactly(Socket socket, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count;)
            {
                int n = socket.Receive(buffer, got, count - got, SocketFlags.None);
                Assert.True(n > 0, "the client closed the connection");
                got += n;
            }
            return buffer;
        }

        /// <summary>
        /// Callbacks and messages reach the test only through Dispath, so the wait has to keep
        /// calling it; 10 s bounds a hang.
        /// </summary>
        static void Pump(Client client, Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "timed out");
                client.dispatcher.Dispath();
                Thread.Sleep(1);
            }
        }

        [Fact]
        public void A_client_sends_to_a_tcp_peer_and_dispatches_what_the_peer_sends_back()
        {
            // Port 0 lets the system pick a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // a small receive buffer: the peer's messages arrive in pieces and the buffer has to grow
            var client = new Client(24);
            bool connected = false, disconnected = false;
            try
            {
                client.Connect("127.0.0.1", port, () => connected = true, () => disconnected = true);
                using (Socket peer = listener.AcceptSocket())
                {
                    Pump(client, () => connected);

                    var ping = Message.Create<ChatMessage>();
                    ping.Seq = 1;
                    ping.Text = "ping";
                    client.SendMessage(ping);

                    // the peer reads one framed message and decodes it as the dispatcher would
                    byte[] head = ReadExactly(peer, 8);
                    Message.FetchLengthAndType(ref head, 0, out int length, out uint type);
                    // The length in the header counts the 8 header bytes, so the body is length -
                    // 8.
                    byte[] whole = head.Concat(ReadExactly(peer, length - 8)).ToArray();
                    var got = (ChatMessage)Message.Create(type, false, whole);
                    got.Decode();
                    Assert.Equal((1, "ping", false, "127.0.0.1"), (got.Seq, got.Text, got.Discard, got.FromIP));

                    // the reply: a message cut in two writes, then an unknown type and a second message in one write
                    byte[] first = Chat(2, "pong, the first reply");
                    // 11 bytes is more than the 8-byte header but less than the message, so the
                    // client holds a header whose body is still missing; 9999 has no registered
                    // class and must be skipped without losing the message after it.
                    byte[] rest = first.Skip(11).Concat(Encoded(Message.CreateEmpty(9999))).Concat(Chat(3, "pong again")).ToArray();
                    peer.Send(first, 11, SocketFlags.None);
                    // The pause makes the two writes likely to arrive as separate reads.
                    Thread.Sleep(50);
                    peer.Send(rest);

                    Pump(client, () => ChatMessage.Received.Count == 2);
                    Assert.Equal(new[] { "2:pong, the first reply", "3:pong again" }, ChatMessage.Received.ToArray());

                    // Shutdown gives the client end of stream, which it dispatches as the
                    // disconnect.
                    peer.Shutdown(SocketShutdown.Both);
                }
                Pump(client, () => disconnected);
            }
            finally
            {
                // Runs even after a failed assert, so no connection is left open.
                client.Disconnect();
                listener.Stop();
            }
        }

        [Fact]
        public void A_connect_that_nobody_answers_is_dispatched_as_a_disconnect()
        {
            // a port that was free a moment ago: nothing listens there
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping frees the port again, so the connect is refused.
            listener.Stop();
            var client = new Client(24);
            bool connected = false, disconnected = false;
            client.Connect("127.0.0.1", port, () => connected = true, () => disconnected = true);
            Pump(client, () => disconnected);
            Assert.False(connected);
        }

        [Fact]
        public void Parse_keeps_the_unfinished_tail_of_the_stream_for_the_next_read()
        {
            var dispatcher = new Dispatcher();
            byte[] one = Chat(1, "one"), unknown = Encoded(Message.CreateEmpty(9999)), two = Chat(2, "two");

            // joined messages, an unknown type among them, and a message cut short: the cut part is left over
            byte[] stream = one.Concat(unknown).Concat(two.Take(two.Length - 3)).ToArray();
            // Parse returns the bytes it could not use yet: the whole cut message, two.Length - 3,
            // not just the part past the last complete one.
            Assert.Equal(two.Length - 3, dispatcher.Parse(ref stream, stream.Length));
            // a piece too short for a header is left over as well
            byte[] piece = two.Take(6).ToArray();
            // 6 bytes is less than the 8-byte header.
            Assert.Equal(6, dispatcher.Parse(ref piece, piece.Length));
            // once the whole message is there, nothing is left over
            Assert.Equal(0, dispatcher.Parse(ref two, two.Length));

            // More calls than messages queued: the unknown type and the incomplete pieces dispatch
            // nothing, and an empty queue dispatches nothing.
            for (int i = 0; i < 4; i++)
            {
                dispatcher.Dispath();
            }
            Assert.Equal(new[] { "1:one", "2:two" }, ChatMessage.Received.ToArray());
        }
    }
}
