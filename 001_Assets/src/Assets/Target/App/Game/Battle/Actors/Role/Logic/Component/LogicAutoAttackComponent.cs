/*
 * Each logic frame, picks the nearest enemy in the owning role's field of view as its auto-attack
 * target, and for the local player's role alone turns that choice into a Fire button state on the
 * shared joystick input payload.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic;
using Assets.Target.Common.Controllers;
using Assets.Target.App.Game.Battle.Actors.Logic.Skill.Enum;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;

namespace Assets.Target.App.Game.Battle.Actors.Role.Logic.Component
{
    public class LogicAutoAttackComponent
    {
        public LogicAutoAttackComponent(LogicRole owner)
        {
            Owner = owner;
        }

        public LogicRole Owner { get; private set; }

        public LogicRole TargetEnemy { get; private set; }
        private Fix mMinDistance;

        public void TickLogicFrame(SyncLogicContext context)
        {
            // Cleared first, so a missing field of view or an empty enemy list leaves no target.
            TargetEnemy = null;
            if (Owner.FieldOfView == null)
                return;
            for (int i = 0; i < Owner.FieldOfView.mVisibleEnemies.Count; i++)
            {
                LogicRole temp = Owner.FieldOfView.mVisibleEnemies[i];
                Fix distance = FixHelper.Distance(Owner.Position, temp.Position);
                // The first enemy seeds the minimum, and later ones replace it only when strictly
                // closer, so ties keep the earlier enemy: distances 5, 3, 3 pick the second.
                if (i == 0)
                {
                    mMinDistance = distance;
                    TargetEnemy = temp;
                }
                else
                {
                    if (distance < mMinDistance)
                    {
                        mMinDistance = distance;
                        TargetEnemy = temp;
                    }
                }
            }

            // 只有本地玩家的角色驱动本地输入
            if (Owner != LogicRole.Self)
            {
                return;
            }

            if (TargetEnemy != null)
            {
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Fire, InputButtonState.Clicked);
            }
            else
            {
                // Writing None when nothing is visible stops the automatic firing.
                GSGameJoystickInputPayload.Instance.SetButtonState(InputButton.Fire, InputButtonState.None);
            }
        }
    }

}
