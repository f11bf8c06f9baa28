// Stand-in for the SmartFox client's data containers (Sfs2X.Entities.Data): SFSObject, a map of typed
// values by key, and SFSArray, a list of typed values. Each value keeps the type it was put with; a Get
// of another type fails as an unboxing would, a Get of a missing key gives the type's default (null for
// objects and strings). GetDump writes the content with its types, nested containers indented.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        byte GetByte(string key);
        short GetShort(string key);
        int GetInt(string key);
        long GetLong(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);
        void PutLong(string key, long value);
        void PutSFSObject(string key, ISFSObject value);
        string GetDump();
    }

    public interface ISFSArray
    {
    }

    public class SFSObject : ISFSObject
    {
        private readonly List<string> mKeys = new List<string>();
        private readonly Dictionary<string, SFSDataWrapper> mData = new Dictionary<string, SFSDataWrapper>();

        public SFSObject()
        {
        }

        public bool ContainsKey(string key)
        {
            return mData.ContainsKey(key);
        }

        public void PutBool(string key, bool value) { Put(key, SFSDataType.BOOL, value); }
        public void PutByte(string key, byte value) { Put(key, SFSDataType.BYTE, value); }
        public void PutShort(string key, short value) { Put(key, SFSDataType.SHORT, value); }
        public void PutInt(string key, int value) { Put(key, SFSDataType.INT, value); }
        public void PutLong(string key, long value) { Put(key, SFSDataType.LONG, value); }
        public void PutFloat(string key, float value) { Put(key, SFSDataType.FLOAT, value); }
        public void PutDouble(string key, double value) { Put(key, SFSDataType.DOUBLE, value); }
        public void PutUtfString(string key, string value) { Put(key, SFSDataType.UTF_STRING, value); }
        public void PutSFSObject(string key, ISFSObject value) { Put(key, SFSDataType.SFS_OBJECT, value); }
        public void PutSFSArray(string key, ISFSArray value) { Put(key, SFSDataType.SFS_ARRAY, value); }

        public byte GetByte(string key) { return Get<byte>(key, SFSDataType.BYTE); }
        public short GetShort(string key) { return Get<short>(key, SFSDataType.SHORT); }
        public int GetInt(string key) { return Get<int>(key, SFSDataType.INT); }
        public long GetLong(string key) { return Get<long>(key, SFSDataType.LONG); }
        public float GetFloat(string key) { return Get<float>(key, SFSDataType.FLOAT); }
        public double GetDouble(string key) { return Get<double>(key, SFSDataType.DOUBLE); }
        public string GetUtfString(string key) { return Get<string>(key, SFSDataType.UTF_STRING); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key, SFSDataType.SFS_OBJECT); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key, SFSDataType.SFS_ARRAY); }

        public string GetDump()
        {
            var sb = new StringBuilder();
            DumpTo(sb, 0);
            return sb.ToString();
        }

        internal void DumpTo(StringBuilder sb, int depth)
        {
            foreach (string key in mKeys)
            {
                SFSDataWrapper.DumpEntry(sb, depth, key, mData[key]);
            }
        }

        private void Put(string key, SFSDataType type, object value)
        {
            if (!mData.ContainsKey(key))
            {
                mKeys.Add(key);
            }
            mData[key] = new SFSDataWrapper(type, value);
        }

        private T Get<T>(string key, SFSDataType type)
        {
            SFSDataWrapper wrapper;
            if (!mData.TryGetValue(key, out wrapper))
            {
                return default(T);
            }
            return wrapper.As<T>(type, key);
        }
    }

    public class SFSArray : ISFSArray
    {
        private readonly List<SFSDataWrapper> mData = new List<SFSDataWrapper>();

        public SFSArray()
        {
        }

        public int Size()
        {
            return mData.Count;
        }

        public void AddByte(byte value) { Add(SFSDataType.BYTE, value); }
        public void AddShort(short value) { Add(SFSDataType.SHORT, value); }
        public void AddInt(int value) { Add(SFSDataType.INT, value); }
        public void AddLong(long value) { Add(SFSDataType.LONG, value); }
        public void AddFloat(float value) { Add(SFSDataType.FLOAT, value); }
        public void AddDouble(double value) { Add(SFSDataType.DOUBLE, value); }
        public void AddUtfString(string value) { Add(SFSDataType.UTF_STRING, value); }
        public void AddSFSObject(ISFSObject value) { Add(SFSDataType.SFS_OBJECT, value); }

        public byte GetByte(int index) { return Get<byte>(index, SFSDataType.BYTE); }
        public short GetShort(int index) { return Get<short>(index, SFSDataType.SHORT); }
        public int GetInt(int index) { return Get<int>(index, SFSDataType.INT); }
        public long GetLong(int index) { return Get<long>(index, SFSDataType.LONG); }
        public float GetFloat(int index) { return Get<float>(index, SFSDataType.FLOAT); }
        public double GetDouble(int index) { return Get<double>(index, SFSDataType.DOUBLE); }
        public string GetUtfString(int index) { return Get<string>(index, SFSDataType.UTF_STRING); }
        public ISFSObject GetSFSObject(int index) { return Get<ISFSObject>(index, SFSDataType.SFS_OBJECT); }

        internal void DumpTo(StringBuilder sb, int depth)
        {
            for (int i = 0; i < mData.Count; i++)
            {
                SFSDataWrapper.DumpEntry(sb, depth, "[" + i + "]", mData[i]);
            }
        }

        private void Add(SFSDataType type, object value)
        {
            mData.Add(new SFSDataWrapper(type, value));
        }

        private T Get<T>(int index, SFSDataType type)
        {
            return mData[index].As<T>(type, "[" + index + "]");
        }
    }

    internal enum SFSDataType
    {
        BOOL,
        BYTE,
        SHORT,
        INT,
        LONG,
        FLOAT,
        DOUBLE,
        UTF_STRING,
        SFS_ARRAY,
        SFS_OBJECT,
    }

    // 一个带类型的值
    internal struct SFSDataWrapper
    {
        public readonly SFSDataType Type;
        public readonly object Data;

        public SFSDataWrapper(SFSDataType type, object data)
        {
            Type = type;
            Data = data;
        }

        public T As<T>(SFSDataType type, string key)
        {
            if (Type != type)
            {
                throw new InvalidCastException(string.Format("{0} holds {1}, not {2}", key, Type, type));
            }
            return (T)Data;
        }

        public static void DumpEntry(StringBuilder sb, int depth, string key, SFSDataWrapper entry)
        {
            sb.Append('\t', depth).Append('(').Append(entry.Type.ToString().ToLowerInvariant()).Append(") ").Append(key).Append(':');
            var obj = entry.Data as SFSObject;
            var array = entry.Data as SFSArray;
            if (obj != null)
            {
                sb.Append('\n');
                obj.DumpTo(sb, depth + 1);
            }
            else if (array != null)
            {
                sb.Append('\n');
                array.DumpTo(sb, depth + 1);
            }
            else
            {
                sb.Append(' ').Append(entry.Data == null ? "null" : Convert.ToString(entry.Data, CultureInfo.InvariantCulture)).Append('\n');
            }
        }
    }
}
