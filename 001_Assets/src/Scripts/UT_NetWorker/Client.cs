/*
 * Maintains one asynchronous IPv4 TCP connection. Received bytes go to a Dispatcher that cuts them
 * into messages, and encoded message bytes are sent out. Socket callbacks never run user callbacks
 * directly: connect and disconnect callbacks are pushed into the Dispatcher's event queue and run
 * when its Dispath is called. Between reads, the receive buffer keeps the tail of an incomplete
 * message at its front, and it doubles in size when that tail fills it.
 */
using System;
using System.Net.Sockets;
using DALRITRO.Basic.Logging;
 
namespace UT_NetWorker
{
    public class Client
    {
        public Client(int bufferSize)
        {
            m_startIndex = 0;
            m_bufferSize = bufferSize;
            m_recvBuffer = new byte[m_bufferSize];
            OnCreate();
        }

        public string IP { get { return m_strIP; } }

        public int Port { get { return m_nPort; } }

        public Dispatcher dispatcher { get { return m_dispatcher; } }
        
        public bool connected { get { return m_clientSocket != null && m_clientSocket.Connected; } }

        /// <summary>
        /// A connected socket is shut down and replaced. onConnect travels as the async state and
        /// is queued on success; onDisconnect is stored and queued when the connect fails or the
        /// link later drops.
        /// </summary>
        public void Connect(string strIP, int nPort, Action onConnect, Action onDisconnect)
        {
            if (connected)
            {
                m_clientSocket.Shutdown(SocketShutdown.Both);
                m_clientSocket.Close();
                m_clientSocket = null;
            }

            if (m_clientSocket == null)
            {
                m_clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_clientSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                // Turns off Nagle batching, so small messages are sent immediately.
                m_clientSocket.NoDelay = true;
            }

            if (!m_clientSocket.Connected)
            {
                m_strIP = strIP;
                m_nPort = nPort;
                m_onDisconnect = onDisconnect;
                m_clientSocket.BeginConnect(m_strIP, m_nPort, OnConnect, onConnect);
            }
        }
        
        public void Send(byte[] sendBuffer)
        {
            // The whole array goes out in one call; when disconnected or given an empty array,
            // nothing is sent and an error is logged.
            if (connected && sendBuffer.Length > 0)
            {
                m_clientSocket.BeginSend(sendBuffer, 0, sendBuffer.Length, SocketFlags.None, OnSend, null);
            }
            else
            {
                SCLogger.LogError("<color=#ff0000>服务器断开连接</color>");
            }
        }
        
        public void Disconnect()
        {
            if (connected)
            {
                m_clientSocket.Shutdown(SocketShutdown.Both);
                m_clientSocket.Close();
                m_clientSocket = null;
            }
        }

        public void SendMessage(Message message)
        {
            if (message != null)
            {
                message.Send(this);
            }
        }

        protected void OnCreate()
        {
            m_dispatcher = new Dispatcher();
        }

        protected void OnConnect(IAsyncResult iar)
        {
            try
            {
                if (m_clientSocket != null)
                {
                    m_clientSocket.EndConnect(iar);
                    // Receiving starts only after the connect completes, writing from offset 0 of
                    // the buffer.
                    m_clientSocket.BeginReceive(m_recvBuffer, 0, m_bufferSize, SocketFlags.None, OnRecieve, null);
                    
                    Action onConnect = iar.AsyncState as Action;
                    
                    // Queued rather than invoked, so the callback runs on whichever thread calls
                    // Dispath.
                    m_dispatcher.PushEvent(onConnect);
                }
            }
            catch (Exception e)
            {
                SCLogger.LogException("连接服务器异常", e);
                m_dispatcher.PushEvent(m_onDisconnect);
            }
        }

        protected void OnRecieve(IAsyncResult iar)
        {
            if (connected)
            {
                try
                {
                    int nRecv = m_clientSocket.EndReceive(iar);
                    // Zero bytes means the remote side closed the connection.
                    if (nRecv == 0)
                    {
                        m_dispatcher.PushEvent(m_onDisconnect);
                        
                        m_clientSocket.Close();
                        m_clientSocket = null;
                        return;
                    }

                    // m_startIndex bytes of a partial message from the previous read already sit
                    // at the front of the buffer, so the new data is counted on top of them.
                    int totalLength = nRecv + m_startIndex;
                    // Parse returns how many trailing bytes it could not use yet: 0 when
                    // everything was consumed, or -1 for a malformed header, in which case all
                    // buffered bytes are dropped.
                    m_startIndex = m_dispatcher.Parse(ref m_recvBuffer, totalLength);
                    if (m_startIndex == -1)
                    {
                        m_startIndex = 0;
                    }
                    else if (m_startIndex != 0)
                    {
                        // Example: with a 1024-byte buffer, a 1000-byte read holding a complete
                        // 600-byte message plus 400 bytes of the next gives 400. Bytes 600 to 999
                        // move to 0 to 399, and the next read fills from 400 with at most 624
                        // bytes.
                        byte[] tempBuffer = m_recvBuffer;

                        if (m_startIndex == m_bufferSize)
                        {
                            // A leftover that fills the whole buffer means one message is larger
                            // than the buffer, so the buffer doubles, for example from 1024 to
                            // 2048, before the leftover is copied into the new array.
                            m_bufferSize *= 2;
                            m_recvBuffer = new byte[m_bufferSize];
                        }

                        Array.ConstrainedCopy(tempBuffer, totalLength - m_startIndex, m_recvBuffer, 0, m_startIndex);
                    }
                    m_clientSocket.BeginReceive(m_recvBuffer, m_startIndex, m_bufferSize - m_startIndex, SocketFlags.None, OnRecieve, null);
                }
                catch (SocketException)
                {
                    // A socket error is treated like a remote close: the disconnect callback is
                    // queued and the socket released.
                    m_dispatcher.PushEvent(m_onDisconnect);

                    m_clientSocket.Close();
                    m_clientSocket = null;
                }
                catch (Exception e)
                {
                    SCLogger.LogException("接收数据异常", e);
                }
            }
        }

        protected void OnSend(IAsyncResult iar)
        {
            try
            {
                m_clientSocket.EndSend(iar);
            }
            catch (Exception e)
            {
                SCLogger.LogException("发送数据异常", e);
            }
        }
 
        private string m_strIP;
        private int m_nPort;

        private byte[] m_recvBuffer;
        private int m_startIndex;
        private int m_bufferSize;
        private Socket m_clientSocket;
        
        private Dispatcher m_dispatcher;

        private Action m_onDisconnect;
    }
}
