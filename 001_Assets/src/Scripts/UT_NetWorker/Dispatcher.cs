/*
 * Bridges the socket threads and the thread that handles messages. Parse, called from the receive
 * callback, splits a byte stream into framed messages and queues them, while PushEvent queues
 * callbacks. Dispath handles at most one message and one event per call, so it must be called
 * repeatedly to drain both queues. Both queues are locked because producers and consumer run on
 * different threads.
 */
using System;
using System.Collections.Generic;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using Random = UnityEngine.Random;

namespace UT_NetWorker
{
    public class Dispatcher
    {
        // 接收队列容量1024*10
        private Queue<Message>          m_MessageQueue              = new Queue<Message>(10240);
        
        /// <summary>
        /// Holds callbacks such as connect and disconnect notifications, which Dispath runs in FIFO
        /// order.
        /// </summary>
        private Queue<Action> m_EventQueue = new Queue<Action>(1024);
        
        /// <summary>
        /// 此处封装一个字节流的报文解析函数
        /// 注1：分包处理
        /// 注2：网络交换放置允许所需的尽量大的空间
        /// </summary>
        public int Parse(ref byte[] streamBuffer, int streamLength)
        {
            int start = 0;
            int count = 0;
            while (start < streamLength)
            {
                // Fewer than 10 remaining bytes are kept as a partial header instead of being
                // read.
                int length = 10;
                uint type = 0;
                try
                {
                    // 分包处理
                    if ((start + length) > streamLength)
                    {
                        return streamLength - start;
                    }
                    Message.FetchLengthAndType(ref streamBuffer, start, out length, out type);
                    
                    // The length field counts the whole message, header included, so 0 could never
                    // advance the loop and is treated as a corrupt stream.
                    if (length == 0)
                    {
                        SCLogger.LogError("协议解析错误");
                        return -1;
                    }

                    // 分包处理
                    if ((start + length) > streamLength)
                    {
                        return streamLength - start;
                    }

                    // 压入队列
                    byte[] messageBuffer = new byte[length];
                    Array.ConstrainedCopy(streamBuffer, start, messageBuffer, 0, length);
                    Message msg = Message.Create(type, false, messageBuffer);
                    if (msg == null)
                    {
                        SCLogger.Log("<color=#ff0000>不存在接收报文</color><color=#00ff00>[{0}]</color>", type);
                    }
                    else
                    {
                        lock (m_MessageQueue)
                        {
                            m_MessageQueue.Enqueue(msg);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A message that throws is logged, and the loop still moves past it by length.
                    SCLogger.LogException("报文[{0}]解析异常", e, type);
                }
                start += length;
                count++;
            }
            return 0;
        }

        public void PushEvent(Action action)
        {
            lock (m_EventQueue)
            {
                m_EventQueue.Enqueue(action);
            }
        }
        
        
        /// <summary>
        /// 激活派发器派发消息
        /// </summary>
        public void Dispath()
        {
            Message msg = null;
            lock (m_MessageQueue)
            {
                if (m_MessageQueue.Count > 0)
                {
                    msg = m_MessageQueue.Dequeue();
                }
            }
            if (msg != null)
            {
                
                // Decodes the body and runs the message's response hook on the caller's thread,
                // then closes the message.
                msg.Respond(true);
                msg.Close();
            }
            Action action = null;
            lock (m_EventQueue)
            {
                if (m_EventQueue.Count > 0)
                {
                    action = m_EventQueue.Dequeue();
                }
            }
            if (action != null)
            {
                action.Invoke();
            }
        }
    }
    
}
