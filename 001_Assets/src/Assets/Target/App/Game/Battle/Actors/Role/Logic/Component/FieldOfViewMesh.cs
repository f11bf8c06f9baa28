/*
 * Data-only MonoBehaviour: its four public fields are serialized and set in the inspector or by
 * other code, and it defines no methods.
 */
using Assets.Target.App.Game.Battle.Actors.Logic.Skill.Enum;
using UnityEngine;

namespace Assets.Target.App.Game.Battle.Actors.Role.Logic.Component
{
    /// <summary>
    /// 视野范围的显示网格: 半径Radius, 张角Angle(度), 圆弧分Divide段
    /// </summary>
    public class FieldOfViewMesh : MonoBehaviour
    {
        public float Radius;
        public float Angle;
        public int Divide;
        public FieldOfViewType FieldOfViewType;
    }
}
