/*
 * Wraps the current scene's blocker data and an A* Pathfinder behind a lazily created singleton.
 * LoadMap finds the object named "blocker" under the scenes root, keeps its BlockerBehavior and
 * sizes a Pathfinder to that map's width and height. Scene calls LoadMap after instantiating that
 * object and calls Destroy on teardown. IsBlocked, FindPathAsQueue and CanPass are usable only
 * between those two calls, because both fields are null otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using DALRITRO.Basic.BundleResource;
using DALRITRO.Basic.FixNum;
using DALRITRO.Basic.Logging;
using DALRITRO.UnityExtention;
using UnityEngine.SceneManagement;
using DALRITRO.App;
using DALRITRO.Basic.Navigation.AStar;


namespace DALRITRO.Basic.BundleResource
{
    public class Map
    {
        public static Map Instance
        {
            get
            {
                // Created on first access; the constructor is private, so this getter is the only
                // way to obtain a Map.
                if (mInstance == null)
                {
                    mInstance = new Map();
                }
                return mInstance;
            }
        }



        /// <summary>
        /// 读取地图配置
        /// </summary>
        public bool LoadMap()
        {
            // Relies on Scene.OnLoadComplete having already named the instantiated blocker prefab
            // "blocker" and parented it under the scenes root.
            GameObject go = Scene.scenes.GetGameObject("blocker");

            BlockerBehavior blocker = go.GetComponent<BlockerBehavior>();

            mMapBlocker = blocker;

            mPathFinder = new Pathfinder(mMapBlocker.mapWidth, mMapBlocker.mapHeight);

            return true;
        }

        public BlockerBehavior MapBlocker { get { return mMapBlocker; } set { mMapBlocker = value; } }


        public void Destroy()
        {
            mPathFinder = null;
            mMapBlocker = null;
        }

        public Boolean IsBlocked(FixVec2 global)
        {
            // Converts the world position to grid coordinates first, because isBlock works on grid
            // cells.
            FixVec2 grid = mMapBlocker.global2GridFix(global);
            return mMapBlocker.isBlock(grid);
        }

        public bool FindPathAsQueue(
            Queue<FixVec2> result,
            FixVec2 start,
            FixVec2 end,
            bool recordGrid)
        {
            return mPathFinder.FindPathAsQueue(result, start, end, recordGrid);
        }

        public bool CanPass(
            FixVec2 from,
            FixVec2 to)
        {
            return mPathFinder.CanPass(from, to);
        }

        private static Map mInstance = null;

        private Map()
        {

        }

        private BlockerBehavior mMapBlocker = null;

        private Pathfinder mPathFinder = null;
    }
}
