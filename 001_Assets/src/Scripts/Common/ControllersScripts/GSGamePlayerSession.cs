using com.selritor.moba;
using com.selritor.moba.entitys;
using DALRITRO.Basic;
using SC.Base;
using SC.Common;
using SC.Common.Controllers;
using SC.Common.Controllers.View;
using SC.Common.Controllers.View.Animation;
using SC.Common.Controllers.View.Chips;
using SC.Common.Controllers.View.Effect;
using SC.Common.Controllers.View.Faders;
using SC.Common.Controllers.View.Gizmos;
using SC.Common.Controllers.View.Messages;
using SC.Common.Controllers.View.Motions;
using SC.Common.Controllers.View.Movables;
using SC.Common.Controllers.View.Movables.Friends;
using SC.Common.Controllers.View.Shaders;
using SC.Common.Controllers.View.Transforms;
using SC.Common.Controllers.View.UI;
using SC.Common.Controllers.View.UI.CDs;
using SC.Common.Controllers.View.UI.HeadUp;
using SC.Common.Controllers.View.UI.Icons;
using SC.Common.Controllers.View.UI.RedDots;
using SC.Common.Controllers.View.UI.Voices;
using SC.Common.Directory;
using SC.Common.Fx.Clips;
using SC.Common.Helpers;
using SC.Common.Localization;
using SC.Common.Setting;
using SC.Common.Setting.Flag;
using SC.Data.Pool;
using SC.Data.Pool.Messages;
using SC.Support;
using SC.Support.Sfs2X;
using SC.Support.Unity.UI;
using DALRITRO.Sync.Data;
using DALRITRO.View;
using DALRITRO.View.Resource;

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
