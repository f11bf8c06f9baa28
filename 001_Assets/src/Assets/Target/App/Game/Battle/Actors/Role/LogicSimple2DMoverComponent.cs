/*
 * Moves a role in fixed-point steps along MoveForward each logic frame. The step length is the
 * MoveSpeed property scaled by MoveSpeedFactionScale and the frame duration. MoveStep tests the
 * straight step against the scene quad tree and, if blocked, retries along the x axis and then the
 * y axis, letting a role slide along walls. GetContentHashCode covers the owner's position and
 * both direction vectors.
 */
using Assets.Plugins.QuadTree;
using Assets.Plugins.SC.Basic.FixNum;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using DALRITRO.Sync.Controllers.Logic;
using DALRITRO.Sync.Data;

namespace selritor.sync.controllers.game.actors.role
{
    public class LogicSimple2DMoverComponent : ILogicComponent, IContentVarifiable, ISyncLogicProcessor
    {
        public LogicSimple2DMoverComponent(LogicRole owner)
        {
            Owner = owner;
        }

        public LogicRole Owner { get; private set; }

        public int GetContentHashCode()
        {
            int result = 0;
            result ^= Owner.Position.GetHashCode();
            result ^= Owner.MoveForward.GetHashCode();
            result ^= Owner.FaceForward.GetHashCode();
            return result;
        }

        public void TickLogicFrame(SyncLogicContext context)
        {
            if (Owner == null)
                return;

            if (Owner.MoveActived)
            {
                Fix moveSpeed = Owner.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.MoveSpeed].Value;
                Fix moveFactor = Owner.AbilitySystem.Properties[DALRITRO.AbilitySystem.Properties.PropertyKey.MoveSpeedFactionScale].Value;
                FixVec2 endPos;
                // Position changes only on a non-zero result. On 0, endPos holds the last blocked
                // test point and is discarded.
                if (MoveStep(Owner.Position, Owner.MoveForward, context.LogicFrameDuration, moveSpeed, moveFactor , out endPos) > 0)
                {
                    Owner.Position = endPos;
                }
            }
        }

        public static int MoveStep(FixVec2 startPosition,FixVec2 forward, Fix fixTime, Fix moveSpeed, Fix moveSpeedFactionScale, out FixVec2 endPosition)
        {
           // Speed 5, scale 1 and a 0.1 frame give delta 0.5, so from (0, 0) with forward (0.6,
           // 0.8) the test point is (0.3, 0.4). forward is not normalized, so its length also
           // scales the step.
           Fix delta = moveSpeed * moveSpeedFactionScale  * fixTime;

            FixVec2 testPos = startPosition + forward * delta;
            bool isModify = false;
            // Any quad-tree node inside the axis-aligned box between start and test point blocks
            // the step, such as (0, 0, 0.3, 0.4) above.
            var queryNodes = QuadTreeHelper.SceneQuadTree.Query(
                new FixRect(FixMath.Min(startPosition.x, testPos.x),
                FixMath.Min(startPosition.y, testPos.y),
                FixMath.Abs(startPosition.x - testPos.x),
                FixMath.Abs(startPosition.y - testPos.y)));
            var faceToDifferentWall = queryNodes.Count > 0;
            if (faceToDifferentWall)
            {
                //向逻辑前方碰壁，判断是否横向移动
                isModify = true;
                // Each component becomes its sign, so (0.6, 0.8) gives (1, 1). The retries then
                // move the full delta along one axis: first to (0.5, 0), then to (0, 0.5).
                FixVec2 vec = new FixVec2(
                    forward.X > Fix.Zero ? Fix.One : (forward.X < Fix.Zero ? -Fix.One : Fix.Zero),
                    forward.Y > Fix.Zero ? Fix.One : (forward.Y < Fix.Zero ? -Fix.One : Fix.Zero)
                    );
                forward = new FixVec2(vec.X, Fix.Zero);
                testPos = startPosition + forward * delta;
                queryNodes = QuadTreeHelper.SceneQuadTree.Query(
                new FixRect(FixMath.Min(startPosition.x, testPos.x),
                FixMath.Min(startPosition.y, testPos.y),
                FixMath.Abs(startPosition.x - testPos.x),
                FixMath.Abs(startPosition.y - testPos.y)));
                faceToDifferentWall = queryNodes.Count > 0;
                // 不行，那就纵向移动试试
                if (faceToDifferentWall)
                {
                    forward = new FixVec2(Fix.Zero, vec.Y);
                    testPos = startPosition + forward * delta;
                    queryNodes = QuadTreeHelper.SceneQuadTree.Query(
                        new FixRect(FixMath.Min(startPosition.x, testPos.x),
                        FixMath.Min(startPosition.y, testPos.y),
                        FixMath.Abs(startPosition.x - testPos.x),
                        FixMath.Abs(startPosition.y - testPos.y)));

                    faceToDifferentWall = queryNodes.Count > 0;
                }
            }
            endPosition = testPos;
            if (faceToDifferentWall)
            {
                return 0;
            }
            // Returns 0 when every attempt is blocked, 1 for the straight step and 2 when an axis
            // retry succeeded. endPosition is set in all cases.
            return isModify ? 2 : 1;
        }
    }
}
