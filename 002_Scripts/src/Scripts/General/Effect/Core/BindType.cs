namespace CyneTra
{
    /// <summary>
    /// 特效绑定的类型
    /// </summary>
    public enum BindType
    {
        //播放时放到目标的位置, 之后不动
        master,
        //每帧跟随绑定的骨骼
        follow,
        //追踪目标
        track,
    }
}
