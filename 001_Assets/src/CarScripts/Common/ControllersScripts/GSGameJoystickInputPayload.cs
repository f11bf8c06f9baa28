using DALRITRO.App;
using SC.Base;
using DALRITRO.Basic;
using DALRITRO.Basic.Event;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Future;
using SC.Common;
using SC.Common.Controllers;
using SC.Common.Controllers.Base;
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
using DALRITRO.Sync.Data.Configs;
using DALRITRO.View;
using DALRITRO.View.Resource;
using UnityEngine;

namespace Assets.Target.Common.Controllers
{
    public class GSGameJoystickInputPayload
    {
        private static GSGameJoystickInputPayload sInstance;
        private GSGameInputPayload mPayload = new GSGameInputPayload();
        private GSGameJoystickInputPayload() { }
        public static GSGameJoystickInputPayload Instance
        {
            get
            {
                if (null == sInstance)
                {
                    sInstance = new GSGameJoystickInputPayload();
                }
                return sInstance;
            }
        }

        public GSGameInputPayload Payload
        {
            get { return mPayload; }
        }

        public GSGameJoystickInputPayload SetMoveForward(Vector2 forward)
        {
            var normalized = forward.normalized;
            mPayload.MoveForward = normalized.ToFix();
            return this;
        }

        public GSGameJoystickInputPayload SetFaceForward(Vector2 forward)
        {
            var normalized = forward.normalized;
            mPayload.FaceForward = normalized.ToFix();
            return this;
        }

        public GSGameJoystickInputPayload SetButtonState(InputButton button, InputButtonState buttonState)
        {
            mPayload.SetButtonState(button, buttonState);
            return this;
        }

        public GSGameJoystickInputPayload SetHorizontal(float horizontal)
        {
            mPayload.Horizontal = horizontal;
            return this;
        }

        public GSGameJoystickInputPayload SetVertical(float vertical)
        {
            mPayload.Vertical = vertical;
            return this;
        }
    }
}
