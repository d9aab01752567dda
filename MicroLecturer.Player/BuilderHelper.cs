/*
 * Adds PlayerViewModel to an Autofac container; with no lifetime given, each resolve yields a new
 * instance.
 */
using Autofac;
using MicroLecturer.Player.ViewModel;

namespace MicroLecturer.Player
{
    public static class BuilderHelper
    {
        /// <summary>
        /// 注册播放器
        /// </summary>
        public static void BuilderPlayerIOC(ContainerBuilder builder)
        {
            builder.RegisterType<PlayerViewModel>();
        }
    }
}
