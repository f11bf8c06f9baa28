// Stand-in for the JSON value of the LitJson copy that ships with the SmartFox client (SFSLitJson):
// JsonData is a string or number made from a C# value, an object when it is given members by key
// (kept in the order they were first set), or an array when values are added to it. ToJson writes it.
// JsonMapper is only named by a using alias; nothing of it is called.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SFSLitJson
{
    public class JsonData
    {
        private enum Kind { None, Object, Array, String, Number }

        private Kind mKind;
        private string mString;
        private long mNumber;
        private List<KeyValuePair<string, JsonData>> mMembers;
        private List<JsonData> mItems;

        public JsonData()
        {
        }

        public static implicit operator JsonData(string value)
        {
            return new JsonData { mKind = Kind.String, mString = value };
        }

        public static implicit operator JsonData(int value)
        {
            return new JsonData { mKind = Kind.Number, mNumber = value };
        }

        public static implicit operator JsonData(long value)
        {
            return new JsonData { mKind = Kind.Number, mNumber = value };
        }

        public JsonData this[string key]
        {
            set
            {
                Become(Kind.Object);
                for (int i = 0; i < mMembers.Count; i++)
                {
                    if (mMembers[i].Key == key)
                    {
                        mMembers[i] = new KeyValuePair<string, JsonData>(key, value);
                        return;
                    }
                }
                mMembers.Add(new KeyValuePair<string, JsonData>(key, value));
            }
        }

        public void Add(JsonData value)
        {
            Become(Kind.Array);
            mItems.Add(value);
        }

        public string ToJson()
        {
            var sb = new StringBuilder();
            Write(sb, this);
            return sb.ToString();
        }

        private void Become(Kind kind)
        {
            if (mKind == kind)
            {
                return;
            }
            if (mKind != Kind.None)
            {
                throw new InvalidOperationException(string.Format("the JsonData is a {0}, not a {1}", mKind, kind));
            }
            mKind = kind;
            if (kind == Kind.Object)
            {
                mMembers = new List<KeyValuePair<string, JsonData>>();
            }
            else
            {
                mItems = new List<JsonData>();
            }
        }

        private static void Write(StringBuilder sb, JsonData data)
        {
            if (data == null || data.mKind == Kind.None || (data.mKind == Kind.String && data.mString == null))
            {
                sb.Append("null");
                return;
            }
            switch (data.mKind)
            {
                case Kind.String:
                    WriteString(sb, data.mString);
                    break;
                case Kind.Number:
                    sb.Append(data.mNumber.ToString(CultureInfo.InvariantCulture));
                    break;
                case Kind.Object:
                    sb.Append('{');
                    for (int i = 0; i < data.mMembers.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        WriteString(sb, data.mMembers[i].Key);
                        sb.Append(':');
                        Write(sb, data.mMembers[i].Value);
                    }
                    sb.Append('}');
                    break;
                case Kind.Array:
                    sb.Append('[');
                    for (int i = 0; i < data.mItems.Count; i++)
                    {
                        if (i > 0) sb.Append(',');
                        Write(sb, data.mItems[i]);
                    }
                    sb.Append(']');
                    break;
            }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            // escaped as System.Text.Json escapes a string (text outside ASCII kept as it is)
            sb.Append('"').Append(JsonEncodedText.Encode(s, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).Value).Append('"');
        }
    }

    public static class JsonMapper
    {
    }
}
