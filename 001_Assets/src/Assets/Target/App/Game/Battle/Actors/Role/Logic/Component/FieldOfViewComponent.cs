/*
 * Works out, each logic frame, which roles this role can see, and for self and ally roles also
 * positions two ground-mask meshes that show that view. A role counts as visible in two cases: it
 * lies within selfCircleRadius in any direction, or it lies within rayMaxRadius inside the cone
 * around FaceForward. In both cases the scene quad tree must hold nothing in the rectangle
 * spanning the two positions. The result is mVisibleEnemies, rebuilt every tick and read
 * afterwards by LogicAutoAttackComponent.
 */
using Assets.Plugins.QuadTree;
using Assets.Plugins.SC.Basic.FixNum;
using DALRITRO.Basic;
using DALRITRO.Basic.FixNum;
using DALRITRO.Sync.Controllers;
using System.Collections.Generic;
using UnityEngine;
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Sync.Data;
using Assets.Target.App.Game.Battle.Actors.Logic.Skill.Enum;
using BundleResource = DALRITRO.Basic.BundleResource;

namespace Assets.Target.App.Game.Battle.Actors.Role.Logic.Component
{
    public class FieldOfViewComponent
    {
        public FieldOfViewComponent(LogicRole owner)
        {
            Owner = owner;
            // Only Self or Ally owners get display objects. Others, such as the local robots that
            // LogicRole also gives this component, keep these fields null, so TickLogicFrame skips
            // the display part but still computes visibility.
            if (owner.Session.HasFlag(PlayerSession.Flag.Self) || owner.Session.HasFlag(PlayerSession.Flag.Ally))
            {
                var name = string.Format("Ray_FieldView_{0}", Owner.Session.DisplayName);

                mRayFieldOfViewParentObject = new GameObject();
                mRayFieldOfViewParentObject.name = name;

                mRayFieldOfViewObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                // A cylinder primitive carries a CapsuleCollider; removing it leaves a
                // display-only mesh.
                GameObject.Destroy(mRayFieldOfViewObject.GetComponent<CapsuleCollider>());

                mRayFieldOfViewObject.name = name;

                mRayFieldOfViewParentObject.transform.parent = BundleResource.Agent.roles.transform;
                mRayFieldOfViewObject.transform.parent = mRayFieldOfViewParentObject.transform;

                // Field initializers run before this constructor body, so displayHeight is already
                // 1.1 here. The parent still sits at the world origin, so the cone keeps a local
                // offset of (0, 1.1, 0) and rides that high above its parent as the parent moves.
                mRayFieldOfViewObject.transform.position = new Vector3(0, displayHeight, 0);

                mFieldOfViewComponent = mRayFieldOfViewObject.AddComponent(typeof(FieldOfViewMesh)) as FieldOfViewMesh;
                // Radius and angle are copied once, so later changes to rayMaxRadius or
                // rayMaxAngle do not resize the mesh.
                mFieldOfViewComponent.Radius = (float)rayMaxRadius;
                mFieldOfViewComponent.Angle = (float)rayMaxAngle;
                mFieldOfViewComponent.FieldOfViewType = FieldOfViewType.CIRCLE;
                mFieldOfViewComponent.GetComponent<MeshRenderer>().material = Resources.Load<Material>("StencilMaskOne");

                var nameCircle = string.Format("Circle_FieldView_{0}", Owner.Session.DisplayName);

                // The circle sits directly under the roles container, not under the cone's parent.
                // It follows position in TickLogicFrame but is never turned, which a full 360
                // circle does not need.
                mCircleFieldOfViewObject = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                mCircleFieldOfViewObject.name = nameCircle;
                mCircleFieldOfViewObject.transform.parent = BundleResource.Agent.roles.transform;
                mCircleFieldOfViewObject.transform.position = new Vector3(0, displayHeight, 0);
                mFieldOfViewComponentCircle = mCircleFieldOfViewObject.AddComponent(typeof(FieldOfViewMesh)) as FieldOfViewMesh;
                mFieldOfViewComponentCircle.transform.position = new Vector3(0, displayHeight, 0);
                mFieldOfViewComponentCircle.Radius = (float)selfCircleRadius;
                mFieldOfViewComponentCircle.Divide = 12;
                mFieldOfViewComponentCircle.Angle = 360;
                mFieldOfViewComponentCircle.FieldOfViewType = FieldOfViewType.CIRCLE;
                mFieldOfViewComponentCircle.GetComponent<MeshRenderer>().material = Resources.Load<Material>("StencilMaskOne");
            }
        }
 

        public LogicRole Owner { get; private set; }

        private GameObject mRayFieldOfViewParentObject;
        
        private GameObject mRayFieldOfViewObject;
        private GameObject mCircleFieldOfViewObject;

        private FieldOfViewMesh mFieldOfViewComponent;
        private FieldOfViewMesh mFieldOfViewComponentCircle;
        /// <summary>
        /// 扇形视野范围
        /// </summary>
        public Fix rayMaxRadius = 11;
        /// <summary>
        /// Must stay the square of rayMaxRadius (11 × 11 = 121), just as selfCircleRadiusSquared
        /// must stay the square of selfCircleRadius (2 × 2 = 4). Nothing keeps the pairs in step.
        /// </summary>
        public Fix rayMaxRadiusSquared = 121;

        /// <summary>
        /// 扇形视野角度
        /// </summary>
        public Fix rayMaxAngle = 44;

        /// <summary>
        /// 圆形视野范围
        /// </summary>
        public Fix selfCircleRadius = 2;
        public Fix selfCircleRadiusSquared = 4;


        /// <summary>
        /// 扇形视野角度的cos
        /// </summary>
        public Fix cosHalfAngle = FixMath.Cos(22);

        public float displayHeight = 1.1f;

        public void TickLogicFrame(SyncLogicContext context)
        {
            Vector2 fixToNoneFixposition = FixHelper.ToNoneFix(Owner.Position);

            Vector3 position = new Vector3(fixToNoneFixposition.x, 0, fixToNoneFixposition.y);

            if (mRayFieldOfViewParentObject != null)
            {
                mRayFieldOfViewParentObject.transform.position = position;

                mFieldOfViewComponentCircle.transform.position = position;
            }
            if (mRayFieldOfViewParentObject != null)
            {
                mRayFieldOfViewParentObject.transform.forward = new Vector3((float)Owner.FaceForward.x, 0, (float)Owner.FaceForward.y);
            }

            mVisibleEnemies.Clear();

            System.Action<LogicRole> action =
                (role) =>
                {
                    var deltaX = FixMath.Abs(Owner.Position.x - role.Position.x);
                    var deltaY = FixMath.Abs(Owner.Position.y - role.Position.y);
                    // A cheap per-axis reject: a role more than rayMaxRadius away on either axis
                    // cannot be in range.
                    if (deltaX > rayMaxRadius || deltaY > rayMaxRadius)
                    {
                        return;
                    }

                    // Squared distance avoids a square root. Owner at (0, 0) and role at (3, -4)
                    // give deltas 3 and 4 and s = 25. That is within 121 but not below 4, so the
                    // cone test decides.
                    var s = deltaX * deltaX + deltaY * deltaY;
                    if (s > rayMaxRadiusSquared)
                    {
                        return;
                    }

                    if (s < selfCircleRadiusSquared)
                    {
                        // Inside the small circle facing is ignored. The query box has the two
                        // positions as opposite corners, such as (0, -4, 3, 4) in the example
                        // above, and any node found there blocks sight.
                        var queryNodes = QuadTreeHelper.SceneQuadTree.Query(new FixRect(FixMath.Min(Owner.Position.x, role.Position.x),
                                    FixMath.Min(Owner.Position.y, role.Position.y),
                                    FixMath.Abs(Owner.Position.x - role.Position.x),
                                    FixMath.Abs(Owner.Position.y - role.Position.y)));
                        if (queryNodes.Count == 0)
                        {
                            mVisibleEnemies.Add(role);
                            // The flag is only ever raised here, never cleared.
                            role.isInFieldOfView = true;
                        }
                    }
                    else
                    {
                        var dir = role.Position - Owner.Position;
                        dir = dir.Normalize();
                        // This dot product equals the cosine of the angle to the role only when
                        // FaceForward has unit length. It is compared with FixMath.Cos(22), 22
                        // being half of rayMaxAngle 44, so the role must lie within that
                        // half-angle of the facing direction.
                        var cos = Owner.FaceForward.x * dir.x + Owner.FaceForward.y * dir.y;

                        if (cos > cosHalfAngle)
                        {
                            var queryNodes = QuadTreeHelper.SceneQuadTree.Query(new FixRect(FixMath.Min(Owner.Position.x, role.Position.x),
                                   FixMath.Min(Owner.Position.y, role.Position.y),
                                   FixMath.Abs(Owner.Position.x - role.Position.x),
                                   FixMath.Abs(Owner.Position.y - role.Position.y)));
                            if (queryNodes.Count == 0)
                            {
                                mVisibleEnemies.Add(role);
                                role.isInFieldOfView = true;
                            }
                        }
                    }
                }; 
            Owner.context.LogicObjectMgr.Foreach(action);
        }

        /// <summary>
        /// Public so LogicAutoAttackComponent can read it. LogicRole ticks this component before
        /// auto-attack, so that reader sees the current frame's list.
        /// </summary>
        public List<LogicRole> mVisibleEnemies = new List<LogicRole>();
    }
}
