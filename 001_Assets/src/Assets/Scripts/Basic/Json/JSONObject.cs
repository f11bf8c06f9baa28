/*
 * Represents one JSON value as a tagged node: mType selects which field holds the value, and an
 * object keeps its keys and values in two parallel lists, so mKeys[i] names mList[i] and the
 * source order is kept. The nested Parser walks the text with a single cursor, builds nodes
 * recursively and returns null at the first syntax error; Create wraps it and can also demand that
 * only whitespace follows the value. The ValueAs methods convert leniently between the scalar
 * types, and Write turns the tree back into compact JSON with no whitespace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace DALRITRO.Basic.Json
{
    /// <summary>
    /// JSON节点: 解析JSON文本, 按key/下标读取, 构造并输出JSON文本
    /// </summary>
    public class JSONObject
    {
        public enum Type
        {
            NULL,
            STRING,
            NUMBER,
            OBJECT,
            ARRAY,
            BOOL,
        }

        private Type mType;
        private string mString;
        private double mNumber;
        /// <summary>
        /// Holds the exact value only when mIsInteger is set; the parser fills mNumber for every
        /// number either way.
        /// </summary>
        private long mInteger;
        private bool mIsInteger;
        private bool mBool;
        /// <summary>
        /// Keys and values are stored by position, not hashed, so duplicate keys can coexist and
        /// lookups are linear.
        /// </summary>
        private List<string> mKeys;
        private List<JSONObject> mList;

        /// <summary>
        /// Only OBJECT and ARRAY nodes get lists, so list is null on scalars, and AddField needs an
        /// OBJECT node because only that type gets mKeys.
        /// </summary>
        private JSONObject(Type type)
        {
            mType = type;
            if (type == Type.OBJECT || type == Type.ARRAY)
            {
                mList = new List<JSONObject>();
            }
            if (type == Type.OBJECT)
            {
                mKeys = new List<string>();
            }
        }

        #region Create

        public static JSONObject Create(Type type)
        {
            return new JSONObject(type);
        }

        public static JSONObject Create(string text)
        {
            // A maxDepth of -2 means no depth limit, and non-strict parsing ignores anything after
            // the first value, so "[1] x" yields the array [1].
            return Create(text, -2, false, false);
        }

        /// <summary>
        /// 解析JSON文本, 格式错误时返回null
        /// </summary>
        /// <param name="maxDepth">最多解析的嵌套层数, 负数不限</param>
        /// <param name="storeExcessLevels">超出层数的对象/数组以原文字符串保存, 否则为null节点</param>
        /// <param name="strict">严格模式下值之后不允许有多余的字符</param>
        public static JSONObject Create(string text, int maxDepth, bool storeExcessLevels, bool strict)
        {
            if (text == null)
            {
                return null;
            }
            var parser = new Parser(text, maxDepth, storeExcessLevels);
            JSONObject result = parser.ParseValue(0);
            if (result == null)
            {
                return null;
            }
            if (strict)
            {
                // Trailing whitespace is still accepted in strict mode; any other character left
                // over makes the whole parse fail.
                parser.SkipWhitespace();
                if (!parser.AtEnd)
                {
                    return null;
                }
            }
            return result;
        }

        #endregion

        #region Read

        public bool IsArray { get { return mType == Type.ARRAY; } }
        public bool IsObject { get { return mType == Type.OBJECT; } }
        public bool IsString { get { return mType == Type.STRING; } }
        public bool IsNumber { get { return mType == Type.NUMBER; } }

        /// <summary>
        /// 数组元素或对象的值, 按顺序
        /// </summary>
        public List<JSONObject> list { get { return mList; } }

        public int Count
        {
            // Scalars report 0 rather than throwing, because they have no list.
            get { return mList == null ? 0 : mList.Count; }
        }

        public JSONObject this[int index]
        {
            // On a scalar mList is null, so indexing throws NullReferenceException; an index out
            // of range throws from List as usual.
            get { return mList[index]; }
        }

        public JSONObject this[string key]
        {
            get { return GetField(key); }
        }

        public JSONObject GetField(string key)
        {
            if (mKeys == null)
            {
                return null;
            }
            // IndexOf returns the first match, so when the parsed text repeated a key, the
            // earliest value wins.
            int index = mKeys.IndexOf(key);
            return index < 0 ? null : mList[index];
        }

        public bool HasField(string key)
        {
            return mKeys != null && mKeys.Contains(key);
        }

        public void AddField(string key, JSONObject value)
        {
            mKeys.Add(key);
            // A null value is stored as a NULL node, which keeps Write from ever meeting a null
            // child.
            mList.Add(value ?? new JSONObject(Type.NULL));
        }

        public float ValueAsFloat()
        {
            return (float)ValueAsDouble();
        }

        public long ValueAsLong()
        {
            switch (mType)
            {
                case Type.NUMBER:
                    // A non-integer number is truncated toward zero by the cast, so 2.9 gives 2
                    // and -2.9 gives -2.
                    return mIsInteger ? mInteger : (long)mNumber;
                case Type.STRING:
                    {
                        long value;
                        if (long.TryParse(mString, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                        {
                            return value;
                        }
                        // Text that is not a plain integer, such as "1.5e3", falls back to the
                        // double parse and gives 1500; unparsable text gives 0.
                        return (long)ValueAsDouble();
                    }
                case Type.BOOL:
                    return mBool ? 1 : 0;
            }
            // NULL, OBJECT and ARRAY nodes all give 0.
            return 0;
        }

        public bool ValueAsBool()
        {
            switch (mType)
            {
                case Type.BOOL:
                    return mBool;
                case Type.NUMBER:
                    // Reads mNumber, which the parser fills for integers too, so 0 and 0.0 are
                    // both false.
                    return mNumber != 0;
                case Type.STRING:
                    {
                        bool value;
                        // bool.TryParse ignores case, so "True" and "false" are read as words;
                        // other text such as "2" goes through the numeric path and is true when
                        // non-zero.
                        if (bool.TryParse(mString, out value))
                        {
                            return value;
                        }
                        return ValueAsDouble() != 0;
                    }
            }
            return false;
        }

        public string ValueAsString()
        {
            switch (mType)
            {
                case Type.STRING:
                    return mString;
                case Type.NULL:
                    return null;
            }
            // Numbers, booleans and containers come back as their JSON text, so a number 3 gives
            // "3" and an array gives "[1,2]", while strings are returned without quotes.
            return ToString();
        }

        private double ValueAsDouble()
        {
            switch (mType)
            {
                case Type.NUMBER:
                    return mNumber;
                case Type.STRING:
                    {
                        double value;
                        if (double.TryParse(mString, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                        {
                            return value;
                        }
                        // Text that is not a number reads as 0 instead of failing.
                        return 0;
                    }
                case Type.BOOL:
                    return mBool ? 1 : 0;
            }
            return 0;
        }

        #endregion

        #region Write

        /// <summary>
        /// 输出为JSON文本
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        private void Write(StringBuilder sb)
        {
            switch (mType)
            {
                case Type.NULL:
                    sb.Append("null");
                    break;
                case Type.BOOL:
                    sb.Append(mBool ? "true" : "false");
                    break;
                case Type.NUMBER:
                    if (mIsInteger)
                    {
                        // Integers are written from mInteger, so large values such as
                        // 9007199254740993 keep every digit that a double would lose.
                        sb.Append(mInteger.ToString(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // The "R" round-trip format with the invariant culture writes 0.1 as "0.1"
                        // with a dot in any locale, so parsing the output gives back the same
                        // double.
                        sb.Append(mNumber.ToString("R", CultureInfo.InvariantCulture));
                    }
                    break;
                case Type.STRING:
                    WriteString(sb, mString);
                    break;
                case Type.ARRAY:
                    sb.Append('[');
                    for (int i = 0; i < mList.Count; ++i)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        mList[i].Write(sb);
                    }
                    sb.Append(']');
                    break;
                case Type.OBJECT:
                    sb.Append('{');
                    // Keys are written in their stored order, and a repeated key is written once
                    // for each occurrence.
                    for (int i = 0; i < mList.Count; ++i)
                    {
                        if (i > 0)
                        {
                            sb.Append(',');
                        }
                        WriteString(sb, mKeys[i]);
                        sb.Append(':');
                        mList[i].Write(sb);
                    }
                    sb.Append('}');
                    break;
            }
        }

        private static void WriteString(StringBuilder sb, string text)
        {
            // escaped as System.Text.Json escapes a string (text outside ASCII kept as it is)
            sb.Append('"').Append(JsonEncodedText.Encode(text, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).Value).Append('"');
        }

        #endregion

        #region Parse

        /// <summary>
        /// Parses with a single cursor mPos that each Parse method leaves just past the text it
        /// consumed; a null return means a syntax error, and the cursor position is then
        /// meaningless.
        /// </summary>
        private sealed class Parser
        {
            private readonly string mText;
            private readonly int mMaxDepth;
            private readonly bool mStoreExcessLevels;
            private int mPos;

            public Parser(string text, int maxDepth, bool storeExcessLevels)
            {
                mText = text;
                mMaxDepth = maxDepth;
                mStoreExcessLevels = storeExcessLevels;
            }

            public bool AtEnd { get { return mPos >= mText.Length; } }

            public void SkipWhitespace()
            {
                while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))
                {
                    ++mPos;
                }
            }

            // 返回null表示格式错误
            public JSONObject ParseValue(int depth)
            {
                SkipWhitespace();
                if (AtEnd)
                {
                    return null;
                }
                char c = mText[mPos];
                // Depth is 0 for the root and one more for each enclosing container, so with
                // maxDepth 1 the root's children are built and any container at depth 2 is cut
                // off. Scalars are never cut off.
                if ((c == '{' || c == '[') && mMaxDepth >= 0 && depth > mMaxDepth)
                {
                    int start = mPos;
                    // An excess container is still parsed in full, to validate it and to move mPos
                    // past its end, and the nodes built are then dropped.
                    if (ParseContainer(c, depth) == null)
                    {
                        return null;
                    }
                    if (!mStoreExcessLevels)
                    {
                        return new JSONObject(Type.NULL);
                    }
                    var raw = new JSONObject(Type.STRING);
                    // The substring is the exact source text, inner whitespace included, so
                    // {"a":[1, 2]} with maxDepth 0 stores "[1, 2]" as the value of "a".
                    raw.mString = mText.Substring(start, mPos - start);
                    return raw;
                }
                switch (c)
                {
                    case '{':
                    case '[':
                        return ParseContainer(c, depth);
                    case '"':
                        {
                            string text = ParseString();
                            if (text == null)
                            {
                                return null;
                            }
                            var node = new JSONObject(Type.STRING);
                            node.mString = text;
                            return node;
                        }
                    case 't':
                        return ParseLiteral("true", Type.BOOL, true);
                    case 'f':
                        return ParseLiteral("false", Type.BOOL, false);
                    case 'n':
                        return ParseLiteral("null", Type.NULL, false);
                }
                // Every other first character ends up here, and ParseNumber rejects it because the
                // text it collects does not parse as a double; for 'x' that text is empty.
                return ParseNumber();
            }

            private JSONObject ParseContainer(char open, int depth)
            {
                bool isObject = open == '{';
                char close = isObject ? '}' : ']';
                var node = new JSONObject(isObject ? Type.OBJECT : Type.ARRAY);
                ++mPos;
                SkipWhitespace();
                // Handles "[]" and "{}" here; after this, an element is required, so a trailing
                // comma as in "[1,]" fails when ParseValue meets the ']'.
                if (!AtEnd && mText[mPos] == close)
                {
                    ++mPos;
                    return node;
                }
                while (true)
                {
                    string key = null;
                    if (isObject)
                    {
                        SkipWhitespace();
                        // Object keys must be quoted strings, so {a:1} is rejected.
                        if (AtEnd || mText[mPos] != '"')
                        {
                            return null;
                        }
                        key = ParseString();
                        SkipWhitespace();
                        if (key == null || AtEnd || mText[mPos] != ':')
                        {
                            return null;
                        }
                        ++mPos;
                    }
                    // Values are parsed at depth + 1, which is how nesting reaches the depth check
                    // in ParseValue.
                    JSONObject value = ParseValue(depth + 1);
                    if (value == null)
                    {
                        return null;
                    }
                    if (isObject)
                    {
                        node.mKeys.Add(key);
                    }
                    node.mList.Add(value);
                    SkipWhitespace();
                    // Text that ends before the closing bracket, as in "[1", is a syntax error.
                    if (AtEnd)
                    {
                        return null;
                    }
                    // After each value, the only characters accepted are the closing bracket or a
                    // comma followed by another element.
                    char c = mText[mPos++];
                    if (c == close)
                    {
                        return node;
                    }
                    if (c != ',')
                    {
                        return null;
                    }
                }
            }

            private string ParseString()
            {
                var sb = new StringBuilder();
                // The cursor starts on the opening quote, so it is skipped first. Raw characters
                // other than quote and backslash, control characters included, are copied
                // unchanged.
                ++mPos;
                while (mPos < mText.Length)
                {
                    char c = mText[mPos++];
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (AtEnd)
                    {
                        return null;
                    }
                    char e = mText[mPos++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            {
                                int code;
                                if (mPos + 4 > mText.Length
                                    || !int.TryParse(mText.Substring(mPos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                                {
                                    return null;
                                }
                                sb.Append((char)code);
                                mPos += 4;
                                break;
                            }
                        default:
                            // Any escape letter not listed, such as \x, fails the whole parse.
                            return null;
                    }
                }
                // Reaching the end of the text without a closing quote is an error.
                return null;
            }

            private JSONObject ParseLiteral(string word, Type type, bool value)
            {
                // Only the word itself is matched; whatever follows, as in "trueX", is checked by
                // the caller's separator test or the strict end check.
                if (string.CompareOrdinal(mText, mPos, word, 0, word.Length) != 0)
                {
                    return null;
                }
                mPos += word.Length;
                var node = new JSONObject(type);
                // For NULL nodes the stored false is never read.
                node.mBool = value;
                return node;
            }

            private JSONObject ParseNumber()
            {
                int start = mPos;
                bool isInteger = true;
                if (mPos < mText.Length && mText[mPos] == '-')
                {
                    ++mPos;
                }
                // Collects a run of digits and the characters . e E + - without checking their
                // order; double.TryParse then does the real validation, so "1-2" is rejected.
                while (mPos < mText.Length)
                {
                    char c = mText[mPos];
                    if (c >= '0' && c <= '9')
                    {
                        ++mPos;
                    }
                    else if (c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
                    {
                        isInteger = false;
                        ++mPos;
                    }
                    else
                    {
                        break;
                    }
                }
                string text = mText.Substring(start, mPos - start);
                var node = new JSONObject(Type.NUMBER);
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out node.mNumber))
                {
                    return null;
                }
                // An integer too large for long, such as 99999999999999999999, parses as a double
                // but fails the long parse, so it is kept as non-integer and written in "R" form.
                node.mIsInteger = isInteger && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out node.mInteger);
                return node;
            }
        }

        #endregion
    }
}
