/*
 * Frames, checks and codes binary messages that share a 16-byte header of four 4-byte fields:
 * type, total length, sender address and checksum. Register scans the game assembly for classes
 * marked with ProtocolAttribute and records each class, with its FieldAttribute-marked fields, by
 * protocol ID; Create then builds the matching subclass for an ID. On receive, the header is read
 * and the body's FNV-1a hash is compared with the stored checksum, and Respond(true) decodes the
 * body. On send, Respond(false) encodes the body and rewrites the header with the final length and
 * checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using TypeExtension = DALRITRO.UnityExtention.TypeExtension;

namespace UT_NetWorker
{
    public class Message : ByteStream
    {
        /// <summary>
        /// Per-type read and write delegates over the base stream, filled by RegisterCode.
        /// </summary>
        private delegate object decoder();

        private delegate void encoder(object obj);
        
        protected class Metadata
        {
            public string type;
            public string name;
            public object value;
        }

        public Message() {}

        public int Length { get { return m_msgLength; } }

        public uint Type { get { return m_msgType; } }

        /// <summary>
        /// Converts between an address string and the 32-bit m_msgFrom that goes into the header;
        /// the setter parses the string with IPAddress.Parse.
        /// </summary>
        public string FromIP
        {
            get
            {
                return (new IPAddress(m_msgFrom)).ToString();
            }
            set
            {
                IPAddress IP = IPAddress.Parse(value);
                Byte[] bytes = IP.GetAddressBytes();
                m_msgFrom = BitConverter.ToUInt32(bytes, 0);
            }
        }

        public uint CRC { get { return m_msgCRC; } }

        /// <summary>
        /// True when a received message's checksum did not match; AttachBuffer also sets it on
        /// every message built for sending.
        /// </summary>
        public bool Discard { get { return m_bDiscard; } }

        public bool AutoCode { set { m_bAuto = value; } }

        public bool LuaCode { set { m_bLua = value; } }

        protected string Name { get { Type metadataType = GetType();return metadataType.Name; } }

        /// <summary>
        /// Must run before messages are created, since Create and FindType only see registered IDs;
        /// only types in the assembly loaded by name are scanned.
        /// </summary>
        public static void Register()
        {
            Assembly ass = Assembly.Load("Assembly-CSharp");
            Type[] types = ass.GetTypes();
            foreach (Type type in types)
            {
                ProtocolAttribute attribute = TypeExtension.GetAttribute<ProtocolAttribute>(type, false);
                if (attribute != null)
                {
                    Register(attribute.ID, type);
                }
            }
        }
        
        private static void Register(uint msgType, Type type)
        {
            // The first type registered for an ID wins; later types with the same ID are skipped
            // without notice.
            if (!m_ResgiterTable.ContainsKey(msgType))
            {
                m_ResgiterTable.Add(msgType, type);

                FieldInfo[] fields = type.GetFields(bindingFlags);
                List<FieldAttribute> attributes = new List<FieldAttribute>();
                foreach (FieldInfo info in fields)
                {
                    
                    object[] attrs = info.GetCustomAttributes(fieldType, false);
                    if (attrs.Length > 0)
                    {
                        // Only the first FieldAttribute on each field is used.
                        FieldAttribute attr = attrs[0] as FieldAttribute;
                        attributes.Add(attr);
                    }
                }
                // Sorting by FieldAttribute.ID fixes the order in which fields are written and
                // read, so sender and receiver need the same IDs; declaration order does not
                // matter.
                attributes.Sort((FieldAttribute lhs, FieldAttribute rhs) => {
                    return lhs.ID.CompareTo(rhs.ID);
                });
                m_MessageFields.Add(msgType, attributes);
            }
        }
        
        protected static Type FindType(uint msgType)
        {
            if (m_ResgiterTable.ContainsKey(msgType))
            {
                return m_ResgiterTable[msgType];
            }
            return null;
        }
        
        /// <summary>
        /// Linear search of the registry; returns 0 when T was never registered.
        /// </summary>
        protected static uint FindType<T>() where T : Message, new()
        {
            Type source = typeof(T);
            foreach (uint key in m_ResgiterTable.Keys)
            {
                if (m_ResgiterTable[key] == source)
                {
                    return key;
                }
            }
            return 0;
        }
        
        /// <summary>
        /// 32-bit FNV-1a over bytes byteStart to byteStart + bytecount - 1: each byte is XORed in,
        /// then the result is multiplied by the prime with uint wrap-around. Null data or a count
        /// of 0 returns offset_basis unchanged.
        /// </summary>
        public static uint GetHash(ref byte[] data, int byteStart, int bytecount, uint offset_basis = 2166136261, uint fnv_prime = 16777619)
        {
            uint relt = offset_basis;
            if (data != null)
            {
                int num = byteStart + bytecount;
                for (int i = byteStart; i < num; i++)
                {
                    relt ^= data[i];
                    relt *= fnv_prime;
                }
            }
            return relt;
        }
        
        /// <summary>
        /// Reads type from bytes start to start+3 and total message length from start+4 to start+7,
        /// in BitConverter's machine byte order.
        /// </summary>
        public static void FetchLengthAndType(ref byte[] stream, int start, out int length, out uint type) 
        {
            type = BitConverter.ToUInt32(GetBytes(ref stream, start, 4), 0);
            length = BitConverter.ToInt32(GetBytes(ref stream, start + 4, 4), 0);
        }
        
        public static Message Create(uint msgType, bool directLua, byte[] dataBuffer = null)
        {
            Type type = FindType(msgType);
            Message message = null;
            if (type == null)
            {
                // An unknown ID still yields a plain Message flagged for auto and Lua coding, so
                // unregistered messages are queued rather than dropped.
                message = new Message();
                message.AutoCode = true;
                message.LuaCode = true;
            }
            else
            {
                message = Activator.CreateInstance(type) as Message;
                
                ProtocolAttribute attribute = TypeExtension.GetAttribute<ProtocolAttribute>(type, false);
                // Registered types take Auto from their attribute and always have LuaCode off.
                message.m_bAuto = attribute.Auto;
                message.m_bLua = false;
            }
            if (message != null)
            {
                message.AttachBuffer(msgType, dataBuffer);
            }
            return message;
        }
        
        public static T Create<T>(byte[] dataBuffer = null) where T : Message, new()
        {
            // An unregistered T gives ID 0, which Create treats as unknown unless 0 itself is
            // registered.
            uint msgType = FindType<T>(); 
            return Create(msgType, false, dataBuffer) as T;
        }
        
        /// <summary>
        /// Builds an outgoing message for any type ID with automatic encoding on, without needing a
        /// registered class.
        /// </summary>
        public static Message CreateEmpty(uint type)
        {
            Message message = new Message();
            message.m_bAuto = true;
            message.AttachBuffer(type, null);
            return message;    
        }

        private void AttachBuffer(uint msgType, byte[] dataBuffer)
        {
            // Codec tables are filled only for auto-coded, non-Lua messages, the only ones that
            // reach AutoEncode and AutoDecode.
            if (!m_bLua && m_bAuto)
            {
                RegisterCode();
            }
            
            // 先调用父类的初始化（重要）
            base.Create(dataBuffer);

            // For a received buffer, the 16 header bytes are read in order, which leaves the
            // stream positioned at the body for decoding.
            if (isRead)
            {
                m_msgType = this.ReadUInt();
                m_msgLength = this.ReadInt();
                m_msgFrom = this.ReadUInt();
                m_msgCRC = this.ReadUInt();

                uint offset_basis = 0x811C9DC5;
                uint fnv_prime = 0x01000193;
                // The checksum covers only the body, from byte 16 to the end; for a 20-byte
                // message that is bytes 16 to 19.
                uint hashCode = GetHash(ref dataBuffer, 16, dataBuffer.Length - 16, offset_basis, fnv_prime);
                m_bDiscard = !(hashCode == m_msgCRC);
                if (m_bDiscard)
                {
                    SCLogger.LogError("报文[{0}]校验失败,即将丢弃!", Name);
                }
            }
            else
            {
                // For sending, a 16-byte placeholder header is written with length 16 and zero
                // sender and checksum; Encode overwrites it once the body is known.
                m_bDiscard = true;
                m_msgLength = 16;               // msgType-> 4 + len-> 4 + from-> 4 +  crc-> 4
                m_msgType = msgType;

                this.WriteUInt(m_msgType);
                this.WriteInt(m_msgLength);
                this.WriteUInt(m_msgFrom);
                this.WriteUInt(m_msgCRC);
            }
        }

        private static Dictionary<uint, Type> m_ResgiterTable = new Dictionary<uint, Type>();
        private static Dictionary<uint, List<FieldAttribute>> m_MessageFields = new Dictionary<uint, List<FieldAttribute>>();

        private static Type fieldType = typeof(FieldAttribute);
        private static BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        
        
        private bool m_bDiscard = true;
        /// <summary>
        /// Created per instance, because each delegate calls into this message's own stream.
        /// </summary>
        private Dictionary<Type, encoder> encoders = new Dictionary<Type, encoder>();
        private Dictionary<Type, decoder> decoders = new Dictionary<Type, decoder>();

        private int m_msgLength;
        private uint m_msgType;
        private uint m_msgFrom;
        private uint m_msgCRC;

        private bool m_bAuto;
        private bool m_bLua;
        
        
        /// <summary>
        /// Covers thirteen types: bool, the eight integer widths, float, double, string and byte[].
        /// A field of any other type is logged and skipped by AutoEncode and AutoDecode.
        /// </summary>
        private void RegisterCode()
        {
            this.decoders.Clear();
            this.decoders.Add(typeof(bool), new decoder(() => { return base.ReadBoolean();}));
            this.decoders.Add(typeof(byte), new decoder(() => { return base.ReadByte(); }));
            this.decoders.Add(typeof(sbyte), new decoder(() => { return base.ReadSByte(); }));
            this.decoders.Add(typeof(short), new decoder(() => { return base.ReadShort(); }));
            this.decoders.Add(typeof(ushort), new decoder(() => { return base.ReadUShort(); }));
            this.decoders.Add(typeof(int), new decoder(() => { return base.ReadInt(); }));
            this.decoders.Add(typeof(uint), new decoder(() => { return base.ReadUInt(); }));
            this.decoders.Add(typeof(long), new decoder(() => { return base.ReadLong(); }));
            this.decoders.Add(typeof(ulong), new decoder(() => { return base.ReadULong(); }));
            this.decoders.Add(typeof(float), new decoder(() => { return base.ReadFloat(); }));
            this.decoders.Add(typeof(double), new decoder(() => { return base.ReadDouble(); }));
            this.decoders.Add(typeof(string), new decoder(() => { return base.ReadString(); }));
            this.decoders.Add(typeof(byte[]), new decoder(() => { return base.ReadBytes(); }));
            this.encoders.Clear();
            this.encoders.Add(typeof(bool), new encoder((obj) => { base.WriteBoolean((bool)obj); }));
            this.encoders.Add(typeof(byte), new encoder((obj) => { base.WriteByte((byte)obj); }));
            this.encoders.Add(typeof(sbyte), new encoder((obj) => { base.WriteSByte((sbyte)obj); }));
            this.encoders.Add(typeof(short), new encoder((obj) => { base.WriteShort((short)obj); }));
            this.encoders.Add(typeof(ushort), new encoder((obj) => { base.WriteUShort((ushort)obj); }));
            this.encoders.Add(typeof(int), new encoder((obj) => { base.WriteInt((int)obj); }));
            this.encoders.Add(typeof(uint), new encoder((obj) => { base.WriteUInt((uint)obj); }));
            this.encoders.Add(typeof(long), new encoder((obj) => { base.WriteLong((long)obj); }));
            this.encoders.Add(typeof(ulong), new encoder((obj) => { base.WriteULong((ulong)obj); }));
            this.encoders.Add(typeof(float), new encoder((obj) => { base.WriteFloat((float)obj); }));
            this.encoders.Add(typeof(double), new encoder((obj) => { base.WriteDouble((double)obj); }));
            this.encoders.Add(typeof(string), new encoder((obj) => { base.WriteString((string)obj); }));
            this.encoders.Add(typeof(byte[]), new encoder((obj) => { base.WriteBytes((byte[])obj); }));
        }

        protected void InvokeLua(string fucName, params object[] args)
        {
            object[] newargs = new object[args.Length + 3];
            newargs[0] = GetType().Name;
            newargs[1] = this;
            newargs[2] = fucName;
            for (int i = 0; i < args.Length; i++)
            {
                newargs[i + 3] = args[i];
            }
        }

        /// <summary>
        /// Stamps the client's IP as sender, encodes the message and runs OnRespond, sends the
        /// bytes, then closes the message.
        /// </summary>
        public void Send(Client client)
        {
            if (client != null)
            {
                FromIP = client.IP;
                Respond(false);
                client.Send(ToBytes());
                Close();
            }
        }
        
        /// <summary>
        /// Writes fields in FieldAttribute.ID order and finds each one by the attribute's name, so
        /// that name must match the field's declared name.
        /// </summary>
        private void AutoEncode()
        {
            uint msgType = m_msgType;
            List<FieldAttribute> fields;
            if (m_MessageFields.TryGetValue(msgType, out fields))
            {
                Type type = m_ResgiterTable[m_msgType];
                foreach (FieldAttribute attr in fields)
                {
                    FieldInfo info = type.GetField(attr.Name, bindingFlags);
                    encoder func;
                    if (encoders.TryGetValue(info.FieldType, out func))
                    {
                        object obj = info.GetValue(this);
                        func(obj);
                    }
                    else
                    {
                        SCLogger.LogError("当前字段[{0}]无法解析,类型:{1}", attr.Name, info.FieldType.Name);
                    }
                }
            }
            else
            {
                SCLogger.LogWarning("当前编码报文[{0}]或许为空包", msgType);
            }
        }
        
        /// <summary>
        /// Picks the body writer: reflection when Auto is set, the OnEncode override when it is
        /// not, and InvokeLua when the Lua flag is set.
        /// </summary>
        public void Encode()
        {
            if (m_bAuto)
            {
                if (m_bLua)
                {
                    InvokeLua("AutoEncode");
                }
                else
                {
                    AutoEncode();
                }
            }
            else if (m_bLua)
            {
                InvokeLua("OnEncode");
            }
            else
            {
                OnEncode();
            }
            // Example: a body of one int gives a 20-byte buffer; the length becomes 20 and the
            // checksum covers bytes 16 to 19.
            byte[] buffer = ToBytes();
            m_msgLength = buffer.Length;
            // Seeking to 0 overwrites the placeholder header in place; seeking to the end
            // afterwards puts the position back after the body.
            this.Seek(0, SeekOrigin.Begin);
            uint offset_basis = 0x811C9DC5;
            uint fnv_prime = 0x01000193;
            m_msgCRC = GetHash(ref buffer, 16, m_msgLength - 16, offset_basis, fnv_prime);
            this.WriteUInt(m_msgType);
            this.WriteInt(m_msgLength);
            this.WriteUInt(m_msgFrom);
            this.WriteUInt(m_msgCRC);
            this.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Reads fields in the same ID order AutoEncode writes them, and stores each value straight
        /// into its field through reflection.
        /// </summary>
        private void AutoDecode()
        {
            uint msgType = m_msgType;
            List<FieldAttribute> fields;
            if (m_MessageFields.TryGetValue(msgType, out fields))
            {
                Type type = m_ResgiterTable[m_msgType];
                foreach (FieldAttribute attr in fields)
                {
                    FieldInfo info = type.GetField(attr.Name, bindingFlags);
                    decoder func;
                    if (decoders.TryGetValue(info.FieldType, out func))
                    {
                        object obj = func();
                        info.SetValue(this, obj);
                    }
                    else
                    {
                        SCLogger.LogError("当前字段[{0}]无法解析,类型:{1}", attr.Name, info.FieldType.Name);
                    }
                }
            }
            else
            {
                SCLogger.LogWarning("当前解码报文[{0}]或许为空包", msgType);
            }
        }

        public void Decode()
        {
            if (m_bAuto)
            {
                if (m_bLua)
                {
                    InvokeLua("AutoDecode");
                }
                else
                {
                    AutoDecode();
                }
            }
            else if (m_bLua)
            {
                InvokeLua("OnDecode");
            }
            else
            {
                OnDecode();
            }
        }

        /// <summary>
        /// isRecv true decodes a received message and false encodes one for sending; the response
        /// hook then runs with the same flag.
        /// </summary>
        public void Respond(bool isRecv)
        {
            Message msg = this;
            bool needClose = false;
            if (msg != null)
            {
                if (isRecv)
                {
                    msg.Decode();
                }
                else
                {
                    msg.Encode();
                }
                if (m_bLua)
                {
                    msg.InvokeLua("OnRespond", isRecv);
                }
                else
                {
                    msg.OnRespond(isRecv);
                }
                if (needClose)
                {
                    msg.Close();
                }
            }
        }

        /// <summary>
        /// Subclasses with Auto off override these to read or write their body by hand, after the
        /// header.
        /// </summary>
        protected virtual void OnEncode(){}

        protected virtual void OnDecode(){}

        /// <summary>
        /// Called after decoding or encoding; isRecv tells which one happened.
        /// </summary>
        protected virtual void OnRespond(bool isRecv){}
    }
}
