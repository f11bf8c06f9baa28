/*
 * Builds a player session from a user record, copying the display name and converting id, faction
 * and display value to bytes. The display value becomes Profession.
 */
using com.selritor.moba;
using com.selritor.moba.entitys;
using DALRITRO.Basic;
using DALRITRO.Sync.Data;
using DALRITRO.View;

namespace Assets.Target.Common.Controllers
{
    public class GSGamePlayerSession : PlayerSession
    {
        public GSGamePlayerSession(MMO_User user) : base()
        {
            ID = (byte)user.getId();
            DisplayName = user.DisplayName;
            Faction = (byte)user.getFaction();
            Profession = (byte)user.getDisplay();
        }
    }
}
