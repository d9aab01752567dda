using SolreVia.Model;

namespace SolreVia.Converter
{
    /// <summary>
    /// 扩展屏幕
    /// </summary>
    public interface IDoubleScreenPlay
    {
        /// <summary>
        /// 改变展开和收缩状态
        /// </summary>
        /// <param name="showMode"></param>
        void ChangeShowMode(ExScreenShowMode showMode);

        /// <summary>
        /// 切换上一页，下一页可见性
        /// </summary>
        void ChangePptControlVisible();
    }
}
