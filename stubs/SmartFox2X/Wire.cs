// Stand-in for the SmartFox binary protocol, shared by the client stand-in and the server stand-in
// (stubs/GameServer): a frame is a 4-byte big-endian length and that many bytes of UTF-8 JSON, one JSON
// object per message with its kind in "op". An SFSObject is a JSON object whose members are
// [type, value] pairs ("int", 5), an SFSArray a JSON array of such pairs, so every value comes back
// with the type it was put with. A user is {"id", "name", "me", "vars"} with its variables as an SFSObject.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

[assembly: InternalsVisibleTo("GameServer")]

namespace Sfs2X.Wire
{
    internal static class Frames
    {
        public static void Write(Stream stream, byte[] payload)
        {
            var frame = new byte[4 + payload.Length];
            frame[0] = (byte)(payload.Length >> 24);
            frame[1] = (byte)(payload.Length >> 16);
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>Reads one frame; null when the stream ends.</summary>
        public static byte[] Read(Stream stream)
        {
            var header = new byte[4];
            if (!ReadFully(stream, header))
            {
                return null;
            }
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            var payload = new byte[length];
            if (!ReadFully(stream, payload))
            {
                return null;
            }
            return payload;
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }
    }

    internal static class Codec
    {
        /// <summary>Builds a message: writes "op" and lets the caller add the other members.</summary>
        public static byte[] Message(string op, Action<Utf8JsonWriter> body)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms))
                {
                    w.WriteStartObject();
                    w.WriteString("op", op);
                    if (body != null)
                    {
                        body(w);
                    }
                    w.WriteEndObject();
                }
                return ms.ToArray();
            }
        }

        public static void WriteObject(Utf8JsonWriter w, ISFSObject value)
        {
            w.WriteStartObject();
            var obj = value as SFSObject;
            if (obj != null)
            {
                foreach (var entry in obj.Entries())
                {
                    w.WritePropertyName(entry.Key);
                    WriteValue(w, entry.Value);
                }
            }
            w.WriteEndObject();
        }

        private static void WriteArray(Utf8JsonWriter w, SFSArray array)
        {
            w.WriteStartArray();
            foreach (var entry in array.Entries())
            {
                WriteValue(w, entry);
            }
            w.WriteEndArray();
        }

        private static void WriteValue(Utf8JsonWriter w, SFSDataWrapper entry)
        {
            w.WriteStartArray();
            w.WriteStringValue(entry.Type.ToString().ToLowerInvariant());
            switch (entry.Type)
            {
                case SFSDataType.BOOL: w.WriteBooleanValue((bool)entry.Data); break;
                case SFSDataType.BYTE: w.WriteNumberValue((byte)entry.Data); break;
                case SFSDataType.SHORT: w.WriteNumberValue((short)entry.Data); break;
                case SFSDataType.INT: w.WriteNumberValue((int)entry.Data); break;
                case SFSDataType.LONG: w.WriteNumberValue((long)entry.Data); break;
                case SFSDataType.FLOAT: WriteReal(w, (float)entry.Data); break;
                case SFSDataType.DOUBLE: WriteReal(w, (double)entry.Data); break;
                case SFSDataType.UTF_STRING:
                    if (entry.Data == null) w.WriteNullValue(); else w.WriteStringValue((string)entry.Data);
                    break;
                case SFSDataType.SFS_OBJECT:
                    if (entry.Data == null) w.WriteNullValue(); else WriteObject(w, (ISFSObject)entry.Data);
                    break;
                case SFSDataType.SFS_ARRAY:
                    if (entry.Data == null) w.WriteNullValue(); else WriteArray(w, (SFSArray)entry.Data);
                    break;
            }
            w.WriteEndArray();
        }

        // JSON has no NaN or infinity: those go as their text
        private static void WriteReal(Utf8JsonWriter w, double value)
        {
            // SmartFox's own binary protocol carries a float or double as its raw IEEE bits, so
            // NaN and infinity arrive as numbers. Here they are sent as invariant-culture text
            // ("NaN", "Infinity"), and ReadValue parses a string back into the declared FLOAT or
            // DOUBLE.
            if (double.IsFinite(value))
            {
                w.WriteNumberValue(value);
            }
            else
            {
                w.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
            }
        }

        private static void WriteReal(Utf8JsonWriter w, float value)
        {
            if (float.IsFinite(value))
            {
                w.WriteNumberValue(value);
            }
            else
            {
                w.WriteStringValue(value.ToString(CultureInfo.InvariantCulture));
            }
        }

        public static SFSObject ReadObject(JsonElement json)
        {
            var obj = new SFSObject();
            if (json.ValueKind != JsonValueKind.Object)
            {
                return obj;
            }
            foreach (var member in json.EnumerateObject())
            {
                SFSDataType type;
                object value;
                ReadValue(member.Value, out type, out value);
                obj.Put(member.Name, type, value);
            }
            return obj;
        }

        private static SFSArray ReadArray(JsonElement json)
        {
            var array = new SFSArray();
            foreach (var item in json.EnumerateArray())
            {
                SFSDataType type;
                object value;
                ReadValue(item, out type, out value);
                array.Add(type, value);
            }
            return array;
        }

        private static void ReadValue(JsonElement pair, out SFSDataType type, out object value)
        {
            type = (SFSDataType)Enum.Parse(typeof(SFSDataType), pair[0].GetString(), true);
            JsonElement v = pair[1];
            if (v.ValueKind == JsonValueKind.Null)
            {
                value = null;
                return;
            }
            switch (type)
            {
                case SFSDataType.BOOL: value = v.GetBoolean(); break;
                case SFSDataType.BYTE: value = v.GetByte(); break;
                case SFSDataType.SHORT: value = v.GetInt16(); break;
                case SFSDataType.INT: value = v.GetInt32(); break;
                case SFSDataType.LONG: value = v.GetInt64(); break;
                case SFSDataType.FLOAT:
                    value = v.ValueKind == JsonValueKind.String ? float.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetSingle();
                    break;
                case SFSDataType.DOUBLE:
                    value = v.ValueKind == JsonValueKind.String ? double.Parse(v.GetString(), CultureInfo.InvariantCulture) : v.GetDouble();
                    break;
                case SFSDataType.UTF_STRING: value = v.GetString(); break;
                case SFSDataType.SFS_OBJECT: value = ReadObject(v); break;
                case SFSDataType.SFS_ARRAY: value = ReadArray(v); break;
                default: value = null; break;
            }
        }

        /// <summary>Writes a user: the server gives its id, name, whether it is the receiver, and its variables.</summary>
        public static void WriteUser(Utf8JsonWriter w, int id, string name, bool isItMe, ISFSObject variables)
        {
            w.WriteStartObject();
            w.WriteNumber("id", id);
            w.WriteString("name", name);
            w.WriteBoolean("me", isItMe);
            w.WritePropertyName("vars");
            WriteObject(w, variables);
            w.WriteEndObject();
        }

        /// <summary>Fills a user's variables from the "vars" of a user message: int, double or string values.</summary>
        public static void ReadUserVariables(User user, JsonElement json)
        {
            foreach (var entry in ReadObject(json.GetProperty("vars")).Entries())
            {
                object value = entry.Value.Data;
                switch (entry.Value.Type)
                {
                    case SFSDataType.BYTE: value = (int)(byte)value; break;
                    case SFSDataType.SHORT: value = (int)(short)value; break;
                    case SFSDataType.FLOAT: value = (double)(float)value; break;
                }
                user.SetVariable(new SFSUserVariable(entry.Key, value));
            }
        }
    }
}
