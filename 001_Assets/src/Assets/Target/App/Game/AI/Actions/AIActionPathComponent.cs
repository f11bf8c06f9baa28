/*
 * Plans a route for the AI player's role with Unity's NavMesh and then steers it along that route
 * step by step. findAPathToTarget clears the old route and resets stuck tracking. It then queues
 * the path corners as fixed-point waypoints. moveForwardAlongPath is then called repeatedly and
 * returns the direction to the front waypoint, dropping that waypoint once the role is close
 * enough. The same call counts how many times in a row the role's position has not changed, which
 * isStuck reads.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Target.App.Game.AI;
using DALRITRO.Basic;
using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using UnityEngine;
namespace Assets.Target.App.Game.AI.Actions
{
    public class AIActionPathComponent
    {
        /// <summary>
        /// Eight neighbour offsets, checked in order: the upper row left to right, then left and
        /// right, then the lower row. The first unblocked one is the one used.
        /// </summary>
        protected static List<FixVec2> TileAround8;

        private AIPlayer mAIPlayer;
        public Queue<FixVec2> mPath = new Queue<FixVec2>();

        private FixVec2 mLastPosition = new FixVec2();

        /// <summary>
        /// Counts consecutive moveForwardAlongPath calls in which the role's position equals
        /// mLastPosition. It returns to 0 when the role moves, on a new path search, or on reset.
        /// </summary>
        public int SameLastPositionTimes;

        static AIActionPathComponent()
        {
            List<FixVec2> poss = new List<FixVec2>();
            poss.Add(new FixVec2(-1 , 1));
            poss.Add(new FixVec2(0 , 1));
            poss.Add(new FixVec2(1 , 1));
            poss.Add(new FixVec2(-1 , 0));
            poss.Add(new FixVec2(1 , 0));
            poss.Add(new FixVec2(-1 , -1));
            poss.Add(new FixVec2(0 , -1));
            poss.Add(new FixVec2(1 , -1));
            TileAround8 = poss;
        }

        public AIActionPathComponent(AIPlayer player)
        {
            mAIPlayer = player;
        }

        public void reset()
        {
            mPath.Clear();
            mLastPosition = FixVec2.Zero;
            SameLastPositionTimes = 0;
        }

        public void onRemoveComponent()
        {
            mPath.Clear();
        }

        public bool isStuck()
        {
            // The role counts as stuck only after 11 or more consecutive unchanged-position calls.
            return SameLastPositionTimes > 10;
        }

        /// <summary>
        /// Returns pos plus the first unblocked offset, or null when all eight neighbours are
        /// blocked. For example, at (5,5) the tile (4,6) is tried first.
        /// </summary>
        public FixVec2? getNoBlockTileAround(FixVec2 pos)
        {
            foreach (var t in TileAround8)
            {
                var turePos = t + pos;
                if (!Map.Instance.IsBlocked(turePos))
                {
                    return turePos;
                }
            }
            return null;
        }

        public bool findAPathToTarget(Vector2 target)
        {
            SmartProfiler.Instance.BeginSample(SmartProfiler.Category.AIPlayer, "Astar search");
            mPath.Clear();
            SameLastPositionTimes = 0;
            mLastPosition = FixVec2.Zero;
            FixVec2 start = mAIPlayer.GetRole().Position;
            // A blocked start is moved to a free neighbour if one exists. Otherwise the blocked
            // start is kept and handed to the NavMesh as is.
            if (Map.Instance.IsBlocked(start))
            {
                FixVec2? enableSpot = getNoBlockTileAround(start);
                if (enableSpot != null)
                {
                    start = enableSpot.Value;
                }
            }
    
            // The float target is converted to fixed point so that blocking checks use the same
            // type as the map. It is converted back to float for the NavMesh query.
            FixVec2 end = new FixVec2(FixHelper.Float2Fix(target.x), FixHelper.Float2Fix(target.y));
            if (Map.Instance.IsBlocked(end))
            {
                FixVec2? enableSpot = getNoBlockTileAround(end);
                if (enableSpot != null)
                {
                    end = enableSpot.Value;
                }
            }
            var startp = FixHelper.ToNoneFix(start);
            var endp = FixHelper.ToNoneFix(end);
            var newPath = new UnityEngine.AI.NavMeshPath();
            // The NavMesh lies in the XZ plane, so map y becomes z at height 0. An area mask of -1
            // allows every area.
            UnityEngine.AI.NavMesh.CalculatePath(new Vector3(startp.x , 0 , startp.y) , new Vector3(endp.x, 0 , endp.y) ,-1 , newPath);
            SmartProfiler.Instance.EndSample(SmartProfiler.Category.AIPlayer, "Astar search");
            // Partial paths are accepted as well as complete ones. Each corner, including the
            // first one near the start, becomes a waypoint.
            if (newPath.status != UnityEngine.AI.NavMeshPathStatus.PathInvalid)
            {
                for (int i = 0; i < newPath.corners.Length; i++)
                {
                    mPath.Enqueue(new FixVec2(FixHelper.Float2Fix(newPath.corners[i].x),FixHelper.Float2Fix(newPath.corners[i].z)));
                }
                return true;
            }
            // On failure the queue stays empty, so moveForwardAlongPath returns null until a new
            // path is found.
            SCLogger.LogError("maiplayer {4}, nav mesh error, startp{0},{1}, endpt{2},{3}" , startp.x , startp.y , endp.x , endp.y, mAIPlayer.GetName());
            return false;
            

        }

        /// <summary>
        /// 沿路径前进，返回追寻的移动方向
        /// </summary>
        public FixVec2? moveForwardAlongPath(out Fix magnitude)
        {
            // Stuck tracking runs on every call, even when the path is empty.
            if (mLastPosition.x == mAIPlayer.GetRole().Position.x && mLastPosition.y == mAIPlayer.GetRole().Position.y)
            {
                SameLastPositionTimes ++;
            }
            else
            {
                SameLastPositionTimes = 0;
                mLastPosition = mAIPlayer.GetRole().Position;
            }
            if (mPath.Count > 0)
            {
                FixVec2 wp = mPath.First();
                FixVec2 dir = wp - mAIPlayer.GetRole().Position;
                magnitude = dir.GetMagnitude();
                var minMagnitude = Fix.Ratio(7, 10);
                // A waypoint within 0.7 is dequeued, but its direction is still returned on this
                // call. Example: waypoint (3,0), role at (2.5,0): dir is (0.5,0), magnitude 0.5 ≤
                // 0.7, so the waypoint is removed and (0.5,0) is returned.
                if (magnitude <= minMagnitude)
                {
                    mPath.Dequeue();
                }
                return dir;
            }
            // An empty path gives null and zero magnitude, which tells the caller there is nowhere
            // left to move.
            magnitude = Fix.Zero;
            return null;
        }


    }
}
