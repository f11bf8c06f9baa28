/*
 * Declares a Data record tagged "asset"; its three [Field] members are the values each entry
 * carries.
 */
namespace DALRITRO.Basic.Config
{
    /// <summary>
    /// 资源配置: 按id创建Agent时的镜像路径, 缓存数量和延迟释放时间
    /// </summary>
    [Data("asset")]
    public class AssetConfig : Data
    {
        [Field]
        public string path;

        [Field]
        public int cacheCapcity;

        [Field]
        public double delayTime;
    }
}
