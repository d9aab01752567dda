/*
 * Contract for switching an implementer to a new address string.
 */
using System;

namespace SolreVia.Converter
{
    /// <summary>
    /// 切换地址接口
    /// </summary>
    public interface IChangeUrl
    {
         void ChangeUrl(string url);
    }
}
