/*
 * Shows a linear projectile by pairing a ProjectileDisplay with a LinearProjectileAction. On
 * attach it places the display at the caster's named root bone, falling back to the logic position
 * at ground height. Each tick it then copies the logic position and facing onto the display. It
 * reads the logic action but never changes it, and it stops itself once the logic projectile
 * stops.
 */
using selritor.sync.controllers.game.actors.projectile;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.AbilitySystem.Actions.NoneInstantActions;
using DALRITRO.Basic.FixNum;
using UnityEngine;

namespace DALRITRO.AbilitySystem.Actions.InstantActions.RenderActions
{
    /// <summary>
    /// 直线弹道的显示: 从施法者的骨骼处出现, 跟随弹道的位置与方向, 弹道结束时移除
    /// </summary>
    public class LinearProjectileRenderAction : AbilityAction
    {
        private LinearProjectileAction mProjectile;
        private string mBundlePath;
        private string mBoneName;
        private ProjectileDisplay mDisplay;
        private float mHeight;

        public LinearProjectileRenderAction(LinearProjectileAction projectile, string bundlePath, string boneName)
        {
            mProjectile = projectile;
            mBundlePath = bundlePath;
            mBoneName = boneName;
        }

        protected override void onAttach()
        {
            base.onAttach();
            mDisplay = new ProjectileDisplay();
            mDisplay.Init(Owner, mBundlePath);

            // Logic positions are 2D, with their y mapped to the world z axis.
            Vector2 logicPosition = mProjectile.Position.ToNoneFix();
            Vector3 startPosition = new Vector3(logicPosition.x, 0, logicPosition.y);
            var renderRole = Owner.context.RenderObjectMgr.Find<RenderRole>(role => role.LogicBinding == Owner);
            if (renderRole != null && renderRole.RenderDisplay != null)
            {
                var bone = renderRole.RenderDisplay.FindRootBoneByName(mBoneName);
                if (bone != null)
                {
                    startPosition = bone.position;
                }
            }
            // The starting height is kept for the whole flight, because logic positions carry no
            // height.
            mHeight = startPosition.y;
            mDisplay.InstantPosition = startPosition;
            mDisplay.MoveForward = mProjectile.Forward.ToNoneFix();
            mDisplay.IsActive = true;
        }

        protected override void onTick(FixNum.Fix delta)
        {
            base.onTick(delta);
            if (!mProjectile.IsRunning)
            {
                // The display is left where it was; it is released in onDettach.
                IsRunning = false;
                return;
            }
            Vector2 logicPosition = mProjectile.Position.ToNoneFix();
            mDisplay.Position = new Vector3(logicPosition.x, mHeight, logicPosition.y);
            mDisplay.MoveForward = mProjectile.Forward.ToNoneFix();
            // The fixed-point delta is converted to float for the render tick.
            mDisplay.TickRenderFrame((float)delta);
        }

        protected override void onDettach()
        {
            base.onDettach();
            mDisplay.Relese();
            mDisplay = null;
        }
    }
}
