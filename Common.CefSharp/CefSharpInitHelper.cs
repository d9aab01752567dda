/*
 * Autofac registration hook for H5 browser handling; it returns the same builder, so calls can be
 * chained.
 */
using Autofac;

namespace CommonLibrary.CefSharp
{
    public static class CefSharpInitHelper
    {
        /// <summary>
        /// 注册H5页面使用的浏览器处理（H5Control）
        /// </summary>
        public static ContainerBuilder RegisterCefSharpHandel(this ContainerBuilder builder)
        {
            return builder;
        }
    }
}
