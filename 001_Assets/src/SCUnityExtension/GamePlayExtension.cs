using UnityEngine;

namespace DALRITRO.UnityExtention
{
    /// <summary>
    /// Extension of Unity.GamePlay
    /// </summary>
    public static class GamePlayExtension
    {
        /// <summary>
        /// 获取指定图层指定位置的高度
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static float GetHeight(string layer, float x, float z)
        {
            RaycastHit hit;
            // The ray runs down from y=1000 for 2000 units, to y=-1000. Surfaces above 1000 are
            // missed. An unknown layer gives 1 << -1, which C# reduces to 1 << 31, so only layer
            // 31 is tested.
            bool onTerrain = Physics.Raycast(new Vector3(x, 1000.0f, z), -Vector3.up, out hit, 2000.0f, 1 << LayerMask.NameToLayer(layer));
            if (onTerrain)
            {
                // The height is 1000 minus the hit distance. For example, distance 990 gives 10,
                // and distance 1200 gives -200.
                return 1000.0f - hit.distance;
            }
            // A miss returns 0, which cannot be told apart from ground at height 0.
            return 0.0f;
        }

        /// <summary>
        /// 获取指定位置处的法线
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Vector3 GetNormal(string layer, float x, float z)
        {
            RaycastHit hit;
            bool onTerrain = Physics.Raycast(new Vector3(x, 1000.0f, z), -Vector3.up, out hit, 2000.0f, 1 << LayerMask.NameToLayer(layer));
            if (onTerrain)
            {
                return hit.normal;
            }
            // A miss returns straight up, the normal of flat ground.
            return Vector3.up;
        }

        /// <summary>
        /// 获取指定位置处的地表坐标位置
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        public static Vector3 GetTerrainPosition(string layer, float x, float z)
        {
            // x and z pass through unchanged. y is 0 when nothing on the layer is hit.
            float y = GetHeight(layer, x, z);
            return new Vector3(x, y, z);
        }
    }
    
}
