/*
 * Moves battle-log records through one CompressedFileIO stream in either direction. Each static
 * helper takes a StreamMode. On Write it serializes the given object; on Read it fills that object
 * in place from the stream. Turn, input and header records call the objects' own WriteBinary or
 * ReadBinary, so their layouts live in those classes. The user record is laid out field by field
 * here. One helper serves both directions, so a writer and a reader must call the helpers in the
 * same sequence to stay aligned. A helper returns false once any stream call fails.
 */
namespace DALRITRO.Sync.Data.BattleLog
{
    using DALRITRO.Basic.Cache;
    using DALRITRO.Basic.FileSystem;
    using DALRITRO.Basic.FixNum;
    using System;
    //----------------------------------------------------------------------
    class BattleLogBinaryProcessor
    {
        /// <summary>
        /// Holds no state; every helper is static.
        /// </summary>
        public BattleLogBinaryProcessor() { }
        //----------------------------------------------------------------------
        public static bool handleTurnData(CompressedFileIO binary, ObjectCache cache, TurnData turnData, StreamMode mode)
        {
            // The cache is only passed on Read, where TurnData draws input entries and payloads
            // from it. A mode other than Write or Read does no I/O and returns true.
            bool result = true;
            switch (mode)
            {
                case StreamMode.Write:
                    result &= turnData.WriteBinary(binary);
                    break;
                case StreamMode.Read:
                    result &= turnData.ReadBinary(binary, cache);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Input records carry no player ID; TurnData writes that byte itself just before calling
        /// this. On Read the InputData must already hold a payload, or nothing is consumed.
        /// </summary>
        public static bool handleInput(CompressedFileIO binary, InputData input, StreamMode mode)
        {
            bool result = true;
            switch (mode)
            {
                case StreamMode.Write:
                    result &= input.WriteBinary(binary);
                    break;
                case StreamMode.Read:
                    result &= input.ReadBinary(binary);
                    break;
            }
            return result;
        }

        /// <summary>
        /// On Read the fields go straight into the given header, overwriting its defaults.
        /// </summary>
        public static bool handleHeader(CompressedFileIO binary, BattleLogHeader header, StreamMode mode)
        {
            bool result = true;
            switch (mode)
            {
                case StreamMode.Write:
                    result &= header.WriteBinary(binary);
                    break;
                case StreamMode.Read:
                    result &= header.ReadBinary(binary);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Both branches share one fixed field order: IsMine, parent id, faction, display, name, X,
        /// Z, forward X, forward Z, then life, power and attack levels. Changing the order or a
        /// width in one branch without the other misaligns every later field.
        /// </summary>
        public static bool handleMMOUser(CompressedFileIO io, com.selritor.moba.entitys.MMO_User user, StreamMode mode)
        {
            bool result = true;
            switch (mode)
            {
                case StreamMode.Write:
                    {
                        // The flag is stored as a full int, 1 for true and 0 for false, and read
                        // back as true for any nonzero value.
                        result &= io.WriteInt32(Convert.ToInt32(user.IsMine));
                        // This break leaves the switch, so the first failed write skips all
                        // remaining fields and returns false.
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getParentid()));
                        if (!result)
                            break;
                        // Faction and display are narrowed to one byte each, so only values 0 to
                        // 255 survive the round trip.
                        result &= io.WriteByte((byte)user.getFaction());
                        if (!result)
                            break;
                        result &= io.WriteByte((byte)user.getDisplay());
                        if (!result)
                            break;
                        result &= io.WriteUtf8String(user.DisplayName);
                        if (!result)
                            break;
                        // Position, facing and levels pass through Convert.ToInt32, so each is
                        // stored as a 32-bit integer whatever type the getters return.
                        result &= io.WriteInt32(Convert.ToInt32(user.getX()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getZ()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getFwdfacex()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getFwdfacez()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getLifeLv()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getPowerLv()));
                        if (!result)
                            break;
                        result &= io.WriteInt32(Convert.ToInt32(user.getAttackLv()));
                        if (!result)
                            break;
                    }
                    break;
                case StreamMode.Read:
                    {
                        // A failed read leaves the switch early. Fields read before it are already
                        // overwritten, while this field and all later ones keep their earlier
                        // values.
                        int intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.IsMine = Convert.ToBoolean(intVal);

                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setParentid(intVal);

                        byte byteVal = 0;
                        result &= io.ReadByte(out byteVal);
                        if (!result)
                            break;
                        user.setFaction((com.selritor.moba.entitys.Faction)byteVal);

                        byteVal = 0;
                        result &= io.ReadByte(out byteVal);
                        if (!result)
                            break;
                        user.setDisplay((com.selritor.moba.entitys.PlayerDisplay)byteVal);

                        string stringVal;
                        result &= io.ReadUtf8String(out stringVal);
                        if (!result)
                            break;
                        user.DisplayName = stringVal;

                        intVal = 0; 
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setX(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setZ(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setFwdfacex(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setFwdfacez(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setLifeLv(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setPowerLv(intVal);
                        intVal = 0;
                        result &= io.ReadInt32(out intVal);
                        if (!result)
                            break;
                        user.setAttackLv(intVal);
                    }
                    break;
            }

            return result;
        }

    }
}
