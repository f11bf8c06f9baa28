/*
 * Bundles what a battle log holds: a header created up front, the list of users and the battle
 * room id. The user list stays null until assigned.
 */
namespace DALRITRO.Sync.Data.BattleLog
{
    using DALRITRO.Basic.Cache;
    using DALRITRO.Basic.FixNum;
    using System.Collections.Generic;
    public class BattleLogData
    {
        //----------------------------------------------------------------------
        public BattleLogData()
        {
            Header = new BattleLogHeader();
        }

        public BattleLogHeader Header { get; set; }
        public List<com.selritor.moba.entitys.MMO_User> BattleLogUsers { get; set; }
        public byte BattleRoomId { get; set; }
    }
}
