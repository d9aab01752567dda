/*
 * Loads .cur files packed as resources of the MelteLio assembly into WPF cursors.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace SolreVia.Common
{
    /// <summary>
    /// 从程序资源（Resources/名称.cur）创建鼠标光标；资源不在时返回null，调用处用系统光标
    /// </summary>
    public static class CursorCreater
    {
        public static Cursor GetCursorFromResource(string name)
        {
            try
            {
                var info = Application.GetResourceStream(new Uri($"pack://application:,,,/MelteLio;component/Resources/{name}.cur"));
                // A missing resource can come back as null or as an IOException; both give null.
                return info == null ? null : new Cursor(info.Stream);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
