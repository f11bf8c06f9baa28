/*
 * Game system that owns one UserSession and one BattleSession, both created in the constructor and
 * exposed read-only; SFSClient acquires it through the system manager to share battle data.
 */
namespace Assets.Target.App.Game.Systems.Session
{
    class SessionSystem : DALRITRO.App.BaseSystem
    {
        public SessionSystem(DALRITRO.App.SystemManager systemMgr) : base(systemMgr)
        {
            mUser = new UserSession();
            mBattle = new BattleSession();
        }

        UserSession mUser;
        BattleSession mBattle;

        public UserSession User { get { return mUser; } }
        public BattleSession Battle { get { return mBattle; } }



    }
}
