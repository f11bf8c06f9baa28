/*
 * Paints ground at the action target's location for the owner's faction, either as one brush
 * stroke or as a filled circle, through PaintManagerModule. The number of newly painted tiles is
 * then turned into a power gain for the owner. Nothing happens if the target has no location or
 * the module is not found.
 */
using Assets.Target.App.Game.Modules;
using com.selritor.moba.entitys;
using DALRITRO.AbilitySystem.Properties;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Actions.InstantActions
{
    /// <summary>
    /// 以行为所有者的阵营涂目标位置的地面, 按新涂到的格子数给所有者回复内力
    /// </summary>
    public class PaintGroundAction : InstantAbilityAction
    {
        public enum PaintBehavior
        {
            /// <summary>
            /// 按涂刷等级涂一笔
            /// </summary>
            Brush,
            /// <summary>
            /// 涂满半径为size的圆
            /// </summary>
            Circle,
        }

        private int mPaintLevel;
        private FixNum.Fix mPowerRegenTileFactor;
        private PaintBehavior mBehavior;
        private FixNum.Fix mSize;

        /// <summary>
        /// Brush-only shortcut: the size is zero, and the Brush path never reads it.
        /// </summary>
        public PaintGroundAction(int paintLevel, FixNum.Fix powerRegenTileFactor)
            : this(paintLevel, powerRegenTileFactor, PaintBehavior.Brush, FixNum.Fix.Zero)
        {
        }

        public PaintGroundAction(int paintLevel, FixNum.Fix powerRegenTileFactor, PaintBehavior behavior, FixNum.Fix size)
        {
            mPaintLevel = paintLevel;
            mPowerRegenTileFactor = powerRegenTileFactor;
            mBehavior = behavior;
            mSize = size;
        }

        protected override void onPerform()
        {
            base.onPerform();
            if (!this.Target.HasLocationTarget)
            {
                return;
            }
            var paintModule = DALRITRO.App.Module.FindModule<PaintManagerModule>();
            if (paintModule == null)
            {
                return;
            }

            var location = this.Target.Location.Value;
            var faction = (Faction)Owner.Session.Faction;
            var timestamp = Owner.context.LogicTime;
            FixNum.Fix paintedTiles;
            switch (mBehavior)
            {
                case PaintBehavior.Circle:
                    // The paint level is cast to byte, so it should stay within 0 to 255.
                    paintedTiles = paintModule.PaintCircle(timestamp, location, mSize, (byte)mPaintLevel, faction);
                    break;
                // Brush and any other behaviour value fall through to a single stroke.
                default:
                    paintedTiles = paintModule.Paint(timestamp, location, faction, (byte)mPaintLevel);
                    break;
            }

            // 新涂到的格子回复内力
            var powerRegen = paintedTiles * mPowerRegenTileFactor;
            // Example: 6 tiles with factor 2 give 12 power, added within the MinPower to MaxPower
            // range; zero tiles or a non-positive factor apply nothing.
            if (powerRegen > FixNum.Fix.Zero)
            {
                Owner.AbilitySystem.Properties.ApplyModificationWithRangeProtectors(PropertyKey.Power,
                    Property.ModifiyOperation.ConstantAdd, powerRegen, PropertyKey.MinPower, PropertyKey.MaxPower);
            }
        }
    }
}
