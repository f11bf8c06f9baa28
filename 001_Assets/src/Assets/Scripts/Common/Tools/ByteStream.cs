/*
 * Wraps a MemoryStream with either a BinaryReader or a BinaryWriter. Giving a byte array to Create
 * or Open selects read mode, and giving null selects write mode on a growable stream. Multi-byte
 * numbers pass through BitConverter with their bytes reversed both ways, so on a little-endian
 * host they sit in the stream big-endian. Single bytes, booleans and raw payloads are copied
 * unchanged. Strings carry a 2-byte length prefix and byte arrays a 4-byte one.
 */
using System;
using System.IO;

namespace UT_NetWorker 
{
    public class ByteStream
    {

        /// <summary>
        /// Stored by Create and not read anywhere in this class.
        /// </summary>
        public object UserData;
        //存储数据缓存
        private byte[] m_dataBuffer;
        public byte[] dataBuffer { get { return m_dataBuffer; } }

        protected MemoryStream m_stream;
        protected BinaryWriter m_writer;//输出流
        protected BinaryReader m_reader;//输入流

        private bool m_isRead;
        public bool isRead { get { return m_isRead; } }

        /// <summary>
        /// Releases any previous reader or writer first; userData is replaced even when null is
        /// passed.
        /// </summary>
        public void Create(byte[] dataBuffer, object userData = null)
        {
            Close();
            UserData = userData;
            m_dataBuffer = dataBuffer;
            Open();
        }

        //打开bytebuffer
        public void Open()
        {
            // The mode is fixed here: only one of m_reader and m_writer is set, so the Write
            // methods need null and the Read methods need a buffer.
            if (m_dataBuffer != null)
            {
                m_stream = new MemoryStream(m_dataBuffer);
                m_reader = new BinaryReader(m_stream);
                m_isRead = true;
            }
            else
            {
                m_stream = new MemoryStream();
                m_writer = new BinaryWriter(m_stream);
                m_isRead = false;
            }
        }

        //关闭bytebuffer
        public void Close()
        {
            // After this, the Read and Write methods that use m_reader or m_writer directly fail
            // until Open or Create runs again.
            if (m_writer != null) { m_writer.Close(); m_writer = null; }
            if (m_reader != null) { m_reader.Close(); m_reader = null; }
            if (m_stream != null) { m_stream.Close(); m_stream = null; }
        }

        protected static byte[] GetBytes(ref byte[] byteBuffer, int start, int length)
        {
            // Copies length bytes starting at start in reverse order, or returns null if the range
            // runs past the buffer. For example, start 1 and length 3 on [a,b,c,d] gives [d,c,b].
            if (start + length <= byteBuffer.Length)
            {
                byte[] dataBuffer = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    dataBuffer[i] = byteBuffer[start + length - i - 1];
                }
                return dataBuffer;
            }
            return null;
        }

        protected void WriteBuffer(byte[] dataBuffer)
        {
            // Writes the bytes last-first and does nothing in read mode. For example, WriteInt(1)
            // on a little-endian host gets 01 00 00 00 from BitConverter and stores 00 00 00 01.
            if (m_writer != null)
            {
                int nLength = dataBuffer.Length;
                for (int i = nLength - 1; i >= 0; --i)
                {
                    m_writer.Write(dataBuffer[i]);
                }
            }
        }

        public void WriteBoolean(bool v)
        {
            m_writer.Write(v);
        }

        public void WriteByte(byte v)
        {
            m_writer.Write(v);
        }

        public void WriteSByte(sbyte v)
        {
            m_writer.Write(v);
        }

        public void WriteShort(short v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteUShort(ushort v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteInt(int v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteUInt(uint v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteLong(long v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteULong(ulong v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteFloat(float v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteDouble(double v)
        {
            WriteBuffer(BitConverter.GetBytes(v));
        }

        public void WriteString(string v)
        {
            // The prefix is the UTF-8 byte count, not the character count: "é" gets a prefix of 2.
            // The prefix itself goes through WriteShort, so it is reversed too.
            byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(v);
            WriteShort((short)dataBuffer.Length);
            m_writer.Write(dataBuffer);
        }

        public void WriteBytes(byte[] v)
        {
            WriteInt(v.Length);
            m_writer.Write(v);
        }


        protected byte[] ReadBuffer(int length)
        {
            // Reverses the bytes back so BitConverter sees native order again; it returns null in
            // write mode.
            if (m_reader != null)
            {
                var tempBuffer = m_reader.ReadBytes(length);
                byte[] dataBuffer = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    dataBuffer[i] = tempBuffer[length - i - 1];
                }
                return dataBuffer;
            }
            return null;
        }

        public byte ReadByte()
        {
            return m_reader.ReadByte();
        }

        public sbyte ReadSByte()
        {
            return m_reader.ReadSByte();
        }

        public bool ReadBoolean()
        {
            return m_reader.ReadBoolean();
        }

        public short ReadShort()
        {
            return BitConverter.ToInt16(ReadBuffer(2), 0);
        }

        public ushort ReadUShort()
        {
            return BitConverter.ToUInt16(ReadBuffer(2), 0);
        }

        public int ReadInt()
        {
            return BitConverter.ToInt32(ReadBuffer(4), 0);
        }

        public uint ReadUInt()
        {
            return BitConverter.ToUInt32(ReadBuffer(4), 0);
        }

        public long ReadLong()
        {
            return BitConverter.ToInt64(ReadBuffer(8), 0);
        }

        public ulong ReadULong()
        {
            return BitConverter.ToUInt64(ReadBuffer(8), 0);
        }

        public float ReadFloat()
        {
            return BitConverter.ToSingle(ReadBuffer(4), 0);
        }

        public double ReadDouble()
        {
            return BitConverter.ToDouble(ReadBuffer(8), 0);
        }

        public string ReadString()
        {
            // Reads the reversed 2-byte prefix, then exactly that many raw bytes, mirroring
            // WriteString.
            short length = ReadShort();
            byte[] dataBuffer = new byte[length];
            dataBuffer = m_reader.ReadBytes(length);
            return System.Text.Encoding.UTF8.GetString(dataBuffer);
        }

        public byte[] ReadBytes()
        {
            int length = ReadInt();
            return m_reader.ReadBytes(length);
        }

        #region 工具方法

        //把内存流转成字节数组
        public byte[] ToBytes()
        {
            // Flushing first makes buffered writes appear. ToArray returns the whole stream
            // whatever the position, so in read mode it copies the entire buffer.
            if (m_writer != null)
            {
                m_writer.Flush();
            }
            return m_stream.ToArray();
        }

        //设置流的位置
        public void Seek(int offset, SeekOrigin origin)
        {
            // Only moves the write position; in read mode this call has no effect.
            if (m_writer != null)
            {
                m_writer.Seek(offset, origin);
            }
        }

        #endregion
    }
}
