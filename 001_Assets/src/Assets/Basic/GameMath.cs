/*
 * Static math helpers for angles and geometry: wrapping degrees into a ±180 range, finding a
 * heading in radians from a 2D direction, and intersecting a ray with a plane.
 */
using System;
using UnityEngine;

namespace DALRITRO.Basic.GameMath
{
    public class Helper
    {
        /// <summary>
        /// 规范化到180范围
        /// </summary>
        public static float ClampAngle180(float value)
        {
            // C# % keeps the dividend's sign, so the value is now in (-360, 360) and one shift is
            // enough. For example, 270 becomes -90, -200 becomes 160, and 180 and -180 stay as
            // they are, so the result lies in [-180, 180].
            value %= 360f;
            if (value > 180)
                value -= 360f;
            else if (value < -180)
                value += 360;
            return value;
        }

        /// <summary>
        /// 计算X和Y对应的弧度值
        /// </summary>
        public static float YawRadian(float fX, float fY)
        {
            // A zero vector has no direction, so 0 is returned before normalizing.
            if (fX == 0 && fY == 0)
                return 0;
            Vector3 v = new Vector3(fX, 0, fY);
            v.Normalize();
            // fY is used as the z axis, so the angle is measured from +Z in the XZ plane. Acos
            // gives 0..π and the sign comes from x: (1,0) gives π/2, (-1,0) gives -π/2 and (0,-1)
            // gives π.
            float yaw = Mathf.Acos(v.z);
            if (v.x < 0)
                yaw = -yaw;
            return yaw;
        }
        
        /// <summary>
        /// 求射线与平面的交点
        /// </summary>
        /// <param name="point">射线上的一个点</param>
        /// <param name="forward">射线方向向量</param>
        /// <param name="origin">平面上的一个点</param>
        /// <param name="normal">平面的法向量</param>
        /// <returns>交点</returns>
        public static Vector3 Intersection(Vector3 point, Vector3 forward, Vector3 origin, Vector3 normal)
        {
            // The ray parameter is t = n·(origin − point) / n·forward, and forward must not be
            // parallel to the plane. For example, point (0,5,0), forward (0,-1,0) and a ground
            // plane through the origin with normal (0,1,0) give t = 5 and the hit (0,0,0).
            return point + forward * (Vector3.Dot(normal, origin) - Vector3.Dot(normal, point)) / Vector3.Dot(normal, forward);
        }
    }
}
