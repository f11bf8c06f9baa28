/*
 * Reads and writes binary values in one file under RootDir through a single stream. TryOpen sets
 * the mode: writes go to FileName plus ".tmp", created fresh, and reads open FileName itself.
 * TryClose closes the stream and, after a write, replaces the final file with the temporary one.
 * Callers must open, then read or write to match the mode, then close. Integers are stored in
 * BitConverter's machine byte order, and strings as an Int16 byte count followed by UTF-8 bytes.
 * Every operation catches exceptions, logs them through SCLogger and returns false.
 */
using System;
using System.IO;
using System.Text;
using DALRITRO.Basic.Logging;

namespace DALRITRO.Basic.FileSystem
{
    public class CompressedFileIO
    {
        public const string TEMP_FILE_EXT = ".tmp";

        /// <summary>
        /// Null until TryOpen succeeds. Calls made before then throw inside their try blocks and
        /// return false.
        /// </summary>
        private Stream mStream;
        /// <summary>
        /// Chooses the temp or final path in TryOpen and whether TryClose moves the file.
        /// </summary>
        private bool mIsOpen4Write;

        // read & write buff
        private byte[] mShortBuff = new byte[2];
        /// <summary>
        /// Buffers reused by ReadInt16 and ReadInt32 on each call, so reads do not allocate.
        /// </summary>
        private byte[] mIntBuff = new byte[4];

        internal CompressedFileIO(string rootDir)
        {
            RootDir = rootDir;
        }

        public string RootDir { get; private set; }
        /// <summary>
        /// 不带路径的文件名
        /// </summary>
        public string FileName { get; private set; }
        /// <summary>
        /// 带路径的真正的文件名
        /// </summary>
        public string Path { get; private set; }

        private string getTempFilePath()
        {
            // For RootDir "save" and FileName "a.dat", this is "a.dat.tmp" inside "save".
            string tempFilePath = System.IO.Path.Combine(RootDir, string.Format("{0}{1}", FileName, TEMP_FILE_EXT));
            return tempFilePath;
        }

        private string getFinalFilePath()
        {
            string finalFilePath = System.IO.Path.Combine(RootDir, FileName);
            return finalFilePath;
        }

        /// <summary>
        /// Checks the capability that fits the opened mode. A closed stream reports neither, so
        /// this returns false after TryClose.
        /// </summary>
        public bool IsStreamReadly
        {
            get
            {
                if (mStream != null)
                {
                    if (mIsOpen4Write)
                        return mStream.CanWrite;
                    else
                        return mStream.CanRead;
                }
                return false;
            }
        }

        public bool TryOpen(string fileName, bool open4Write)
        {
            mIsOpen4Write = open4Write;
            // FileName is set before anything can fail, so the path helpers use the new name even
            // when opening fails.
            FileName = fileName;

            try
            {
                if (!Directory.Exists(RootDir)) Directory.CreateDirectory(RootDir);
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
                return false;
            }

            try
            {
                FileMode fileMode = FileMode.Open;
                FileAccess fileAccess = FileAccess.Read;
                if (mIsOpen4Write)
                {
                    Path = getTempFilePath();

                    // Create truncates any temp file left from an earlier write.
                    fileMode = FileMode.Create;
                    fileAccess = FileAccess.Write;
                }
                else
                {
                    Path = getFinalFilePath();
                }

                // In read mode, a missing final file throws here and the method returns false.
                mStream = File.Open(Path, fileMode, fileAccess);
                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool TryClose()
        {
            try
            {
                mStream.Close();

                if (mIsOpen4Write)
                {
                    // File.Move throws when the destination exists, so the old file is deleted
                    // first.
                    if (File.Exists(getFinalFilePath())) File.Delete(getFinalFilePath());
                    File.Move(getTempFilePath(), getFinalFilePath());
                }

                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool ReadByte(out byte val)
        {
            try
            {
                // Stream.ReadByte returns -1 at end of stream, which gives false with val set to
                // 0.
                int val_int = mStream.ReadByte();
                if (val_int >= 0)
                {
                    val = (byte)val_int;
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            val = 0;
            return false;
        }

        public bool ReadInt16(out short val)
        {
            try
            {
                // Stream.Read may return fewer bytes than asked for. A short read returns false,
                // but the position has still moved forward.
                if (mStream.Read(mShortBuff, 0, 2) == 2)
                {
                    val = BitConverter.ToInt16(mShortBuff, 0);
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            val = 0;
            return false;
        }

        public bool ReadInt32(out int val)
        {
            try
            {
                if (mStream.Read(mIntBuff, 0, 4) == 4)
                {
                    val = BitConverter.ToInt32(mIntBuff, 0);
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            val = 0;
            return false;
        }

        public bool ReadUtf8String(out string val)
        {
            short packetLength = 0;
            bool isInt16Readed = ReadInt16(out packetLength);
            // A length of zero or less returns false with an empty string. WriteUtf8String never
            // writes empty strings.
            if (isInt16Readed && packetLength > 0)
            {
                try
                {
                    byte[] tmpAryByte = new byte[packetLength + 1];
                    int readLength = mStream.Read(tmpAryByte, 0, packetLength);
                    if (readLength == packetLength)
                    {
                        val = UTF8Encoding.UTF8.GetString(tmpAryByte, 0, packetLength);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    SCLogger.LogError(ex.ToString());
                }
            }

            val = string.Empty;
            return false;
        }

        public bool WriteByte(byte val)
        {
            try
            {
                mStream.WriteByte(val);
                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool WriteInt16(short val)
        {
            try
            {
                byte[] arrBytes = BitConverter.GetBytes(val);
                if (arrBytes.Length == 2)
                {
                    mStream.Write(arrBytes, 0, 2);
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool WriteInt32(int val)
        {
            try
            {
                byte[] arrBytes = BitConverter.GetBytes(val);
                if (arrBytes.Length == 4)
                {
                    mStream.Write(arrBytes, 0, 4);
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool WriteUtf8String(string val)
        {
            try
            {
                // The byte count is cast to short. A 40000-byte string gets the prefix -25536,
                // which ReadUtf8String treats as a failure.
                byte[] arrBytes = UTF8Encoding.UTF8.GetBytes(val);
                // An empty string writes nothing and returns false.
                if (arrBytes.Length > 0)
                {
                    if (WriteInt16((short)arrBytes.Length))
                    {
                        mStream.Write(arrBytes, 0, arrBytes.Length);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool Flush()
        {
            try
            {
                mStream.Flush();
                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }

        public bool GetPosition(out long position)
        {
            try
            {
                position = mStream.Position;
                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            position = 0;
            return false;
        }

        public bool Seek(int offset, SeekOrigin origin)
        {
            try
            {
                mStream.Seek(offset, origin);
                return true;
            }
            catch (Exception ex)
            {
                SCLogger.LogError(ex.ToString());
            }

            return false;
        }
    }
}
