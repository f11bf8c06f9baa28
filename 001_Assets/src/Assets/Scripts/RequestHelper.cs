/// <summary>
/// Builds battle-room messages for a player and sends them: one says the battle has loaded, the
/// other reports owner and enemy values together with network delay figures.
/// </summary>
public static class RequestHelper
{
    public static void LoadedBattle(int playerId)
    {
        com.selritor.moba.entitys.c2c_BattleLoaded msg = new com.selritor.moba.entitys.c2c_BattleLoaded();
        msg.setPlayerid(playerId);

        DALRITRO.Network.BattleRoomAgent.singleton.sendRequest<com.selritor.moba.entitys.c2c_BattleLoaded>(msg);
    }

    public static void ReportBattle(int playerId, float owner, float enemy)
    {
        com.selritor.moba.entitys.Req_BattleReport reqParams = new com.selritor.moba.entitys.Req_BattleReport();
        reqParams.setPlayerid(playerId);
        reqParams.setOwner(owner);
        reqParams.setEnemy(enemy);

        //上报网络数据
        if (null != DALRITRO.Network.BattleRoomAgent.singleton.Statistic)
        {
            // Delay min, max and average are truncated to int and set only when the singleton has
            // statistics; otherwise those fields are left unset.
            reqParams.setNetmin((int)DALRITRO.Network.BattleRoomAgent.singleton.Statistic.DelayStatistic.Min);
            reqParams.setNetmax((int)DALRITRO.Network.BattleRoomAgent.singleton.Statistic.DelayStatistic.Max);
            reqParams.setNetavg((int)DALRITRO.Network.BattleRoomAgent.singleton.Statistic.DelayStatistic.Avg);
        }

        // The toggle picks the sending agent: the one held by the acquired BattleSystem, or the
        // global singleton, though delay statistics above always come from the singleton.
        if (Assets.Target.Common.Tools.DebugToggles.UseApp_System_Module_Arch)
        {
            DALRITRO.App.AppBase.Instance.Systems.Acquire<BattleSystem>().m_BattleRoomAgent.sendRequest(reqParams);
        }
        else
        {
            DALRITRO.Network.BattleRoomAgent.singleton.sendRequest<com.selritor.moba.entitys.Req_BattleReport>(reqParams);
        }
    }
}
