/*
 * Starts the hook process for the whiteboard. The whiteboard's process id arrives as the first
 * argument and goes into ConfigInfo. The Autofac container wires the logger, message transfer,
 * global mouse hook, MoveHook, MultiTouchHelper and TouchHook as single instances. Start runs from
 * the WPF Startup event, so the Application and its dispatcher exist before the touch objects are
 * built. The message transfer starts last, after the hooks are in place, and MoveHook's request to
 * bring the cursor back is handled here.
 */
using System;
using System.Drawing;
using System.Windows;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using DoubleScreenHookCore.Hooks;
using DoubleScreenHookCore.Model;
using DoubleScreenTransferModel;
using Gma.System.MouseKeyHook;
using Log.Common;
using Log.Common.Log4Net;

namespace DoubleScreenHookCore
{
    /// <summary>
    /// 启动：DoubleScreenHookCore.exe &lt;白板进程ID&gt;
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // OnExplicitShutdown keeps the process alive with no window open; it runs until
            // Shutdown is called.
            var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            app.Startup += (sender, e) => Start(args);
            app.Run();
        }

        /// <summary>
        /// 注册配置与钩子，创建手势识别和触摸窗口（TouchHook 需要 WPF Application），然后启动管道服务
        /// </summary>
        private static void Start(string[] args)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<Log4NetLog>().As<ILog>().SingleInstance();
            // args[0] must be present and an integer, otherwise Start throws.
            builder.RegisterInstance(new ConfigInfo { ParentProcessId = int.Parse(args[0]) });
            builder.RegisterType<MessageTransfer>().AsSelf().As<IMessageTransfer>().SingleInstance();
            builder.RegisterInstance(Hook.GlobalEvents()).As<IMouseEvents>();
            builder.RegisterType<MoveHook>().SingleInstance();
            builder.RegisterType<MultiTouchHelper>().SingleInstance();
            builder.RegisterType<TouchHook>().SingleInstance();
            var container = builder.Build();
            // The locator is set before any resolve, since code such as TouchForm reaches
            // MultiTouchHelper through ServiceLocator.Current.
            ServiceLocator.SetLocatorProvider(() => new AutofacServiceLocator(container));
            var moveHook = container.Resolve<MoveHook>();
            moveHook.MoveMouseToMainScreen += () => MoveMouseToMainScreen(moveHook.ChangePointMessageInfo.MainScreenArea);
            // Resolved only so the singletons are created now.
            container.Resolve<MultiTouchHelper>();
            container.Resolve<TouchHook>();
            container.Resolve<MessageTransfer>().StartTransfer();
        }

        /// <summary>
        /// 切换点位因主屏上的窗口结束时，光标不在主屏区域内就移到其中心
        /// </summary>
        private static void MoveMouseToMainScreen(Rectangle area)
        {
            var position = System.Windows.Forms.Cursor.Position;
            // Example: with area (1920, 0, 1920, 1080) and the cursor outside it, the cursor moves
            // to (2880, 540).
            if (!ChangePointHelper.PointInArea(position.X, position.Y, area, 0))
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point(area.X + area.Width / 2, area.Y + area.Height / 2);
        }
    }
}
