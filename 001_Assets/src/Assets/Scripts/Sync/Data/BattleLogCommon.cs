
/*
 * Battle-log enums: read start results, storage format and stream direction.
 */
namespace DALRITRO.Sync.Data.BattleLog {
    public enum ReaderBeginStatus {
        /// <summary>
        /// OK is the only success value; each other member names a failure stage.
        /// </summary>
        OK,

        OpenFileFailed, // 文件存在，但打不开
        FileFormatError, // 文件存在，但格式不支持
        PlayerCountError, // 文件格式没错，但占位不够
        BattleRoomError,
        HeaderError, // 文件头读不出
        PlayerInfoError, // 玩家信息读不出
        TurnDataError, // 回合数据读不出
    }

    public enum StorageType {
        Binary = 0,
        Json = 1,
    }

    public enum StreamMode {
        Write,
        Read,
    }
}
