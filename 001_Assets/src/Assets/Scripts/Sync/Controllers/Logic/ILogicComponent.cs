namespace DALRITRO.Sync.Controllers.Logic
{
    /// <summary>
    /// 逻辑对象的组件(标记接口)
    /// </summary>
    public interface ILogicComponent
    {
    }
}
