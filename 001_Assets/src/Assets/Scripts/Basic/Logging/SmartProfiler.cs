namespace DALRITRO.Basic.Logging
{
    /// <summary>
    /// 分类采样点: 标出采样的开始和结束, 不做统计
    /// </summary>
    public class SmartProfiler
    {
        public enum Category
        {
            Update,
            Network,
            Sync,
            Battle,
            AbilitySystem,
            AIPlayer,
        }

        public static readonly SmartProfiler Instance = new SmartProfiler();

        public void BeginSample(Category category, string name)
        {
        }

        public void EndSample(Category category)
        {
        }

        public void EndSample(Category category, string name)
        {
        }
    }
}
