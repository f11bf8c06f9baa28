namespace Assets.Target.App.Game.Battle.Actors.Logic.Skill.Enum
{
    /// <summary>
    /// 视野网格的形状
    /// </summary>
    public enum FieldOfViewType
    {
        // 以Angle为张角的扇形(Angle为360时是整圆)
        CIRCLE,
    }
}
