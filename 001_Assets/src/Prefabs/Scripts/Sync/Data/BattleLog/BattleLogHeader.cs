/*
 * Describes a battle log's header and moves it to and from a CompressedFileIO stream or a
 * five-element JSON array. Both binary methods use the same order (magic number, version, extra
 * flags, CRC value, turn count) and stop at the first failed call. The check methods compare
 * stored values against the expected magic number, or against a given turn count and CRC.
 */
namespace DALRITRO.Sync.Data.BattleLog
{
    using DALRITRO.Basic.FileSystem;
    using DALRITRO.Basic.Json;
    using System;
    using System.Text;
    //----------------------------------------------------------------------
    public class BattleLogHeader
    {
        /// <summary>
        /// Bit flags naming which extra per-turn data a log carries. All sets every bit of the
        /// byte, including bits with no name.
        /// </summary>
        [Flags]
        public enum TurnExtra : byte
        {
            None = 0,
            DataHash = 1 << 0,
            SyncHash = 1 << 1,
            CRC32 = 1 << 2,
            All = byte.MaxValue
        }

        private TurnExtra mTurnExtra;
        private short mTurnCount = 0;
        private int mMagicNum = 559170115;
        /// <summary>
        /// The config value is cast to byte first, so only its low eight bits are kept in this int.
        /// </summary>
        private int mVersion = (byte)SyncConfig.SYNC_CLIENT_VERSION;
        private int mCRC32 = 0x12345310;
        //----------------------------------------------------------------------
        public BattleLogHeader()
        {
            //nothing
        }

        public bool ReadJson(Basic.Json.JSONObject array)
        {
            var result = true;
            // Only an array of exactly five entries is applied; any other length leaves every
            // field as it was and still returns true.
            if(array.list.Count != 5)
            {
                return result;
            }
            // Entries follow the binary order and arrive as floats, which are cast back to each
            // field's type.
            mMagicNum = (int)array[0].ValueAsFloat();
            mVersion = (int)array[1].ValueAsFloat();
            mTurnExtra = (TurnExtra)(byte)array[2].ValueAsFloat();
            mCRC32 = (int)array[3].ValueAsFloat();
            mTurnCount = (short)array[4].ValueAsFloat();
            return result;
        }

        /// <summary>
        /// A failure part way through leaves the earlier fields updated and the rest unchanged.
        /// </summary>
        public bool ReadBinary(CompressedFileIO io)
        {
            bool result = true;
            result &= io.ReadInt32(out mMagicNum);
            if(!result)
            {
                return result;
            }

            result &= io.ReadInt32(out mVersion);
            if (!result)
            {
                return result;
            }
            byte turnExtra = 0;
            result &= io.ReadByte(out turnExtra);
            if (!result)
            {
                return result;
            }
            mTurnExtra = (TurnExtra)turnExtra;

            result &= io.ReadInt32(out mCRC32);
            if (!result)
            {
                return result;
            }

            // Turn count is 16 bits wide, against 32 for the other numeric fields and 8 for the
            // flags.
            result &= io.ReadInt16(out mTurnCount);
            return result;
        }

        public bool WriteBinary(CompressedFileIO io)
        {
            bool result = true;
            result &= io.WriteInt32(mMagicNum);
            if (!result)
            {
                return result;
            }

            result &= io.WriteInt32(mVersion);
            if (!result)
            {
                return result;
            }

            result &= io.WriteByte((byte)mTurnExtra);
            if (!result)
            {
                return result;
            }

            result &= io.WriteInt32(mCRC32);
            if (!result)
            {
                return result;
            }

            result &= io.WriteInt16(mTurnCount);
            return result;
        }

        public int MagicNum { get { return mMagicNum; } internal set { mMagicNum = value; } }
        public string MagicStr { get {
            // BitConverter lays out the four bytes in the platform's byte order, and those bytes
            // are then decoded as UTF-8 text.
            var bytes = BitConverter.GetBytes(mMagicNum);
            return Encoding.UTF8.GetString(bytes);
            } 
        }
        public int Version { get { return mVersion; } internal set { mVersion = value; } }
        public TurnExtra Extra { get { return mTurnExtra; } set { mTurnExtra = value; } }
        public int CRC32 { get { return mCRC32; } internal set { mCRC32 = value; } }
        public short TurnCount { get { return mTurnCount; } set { mTurnCount = value; } }

        public bool InvalidateFormat()
        {
            // True when the magic number equals the value the field starts with.
            return MagicNum == 559170115;
        }

        public bool InvalidateContent(short turnCount, int crc32)
        {
            if (this.TurnCount == turnCount && this.CRC32 == crc32)
            {
                return true;
            }
            return false;
        }
    }
}
