/*
 * Starts the updater: it exits at once when OnlyLoginOne.CheckCanRun returns false. Otherwise it
 * reads the update type from the command-line arguments, resolves the matching AbstractUpdate
 * handler from the Autofac container, hands it the window-opening callback and starts its update
 * check.
 */
using System;
using System.Windows;
using Autofac;
using Mvvm.Common.WindowExtensions;
using JaldeLia.Update.Common;
using JaldeLia.Update.Model;
using JaldeLia.Update.UpdateHandel;

namespace JaldeLia.Update
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            var isCanRun = OnlyLoginOne.CheckCanRun();
            if (!isCanRun)
            {
                Environment.Exit(0);
                return;
            }

            var updateType = UpdateHelper.GetUpdateType(e.Args);
            var container = BuilderExtensions.InitContainer();
            // The handler is resolved by key, so each update type value needs a keyed registration
            // in the container built by InitContainer.
            var updateHandle = container.ResolveKeyed<AbstractUpdate>(updateType);
            updateHandle.RegisterOpenChildWindow(OpenUpdateWindow);
            updateHandle.StartCheckUpdate();
        }

        private void OpenUpdateWindow(string targetname, Mvvm.Common.ViewModelBase viewmodel)
        {
            // Shows MainWindow for the given view model and wires the named XAML elements as the
            // close button, minimise button and drag area; targetname is not used.
            var window = viewmodel.CreateWindow<Views.MainWindow>()
                .RegisterCloseButton(@"BtnClose")
                .RegisterMinButton(@"BtnMin")
                .RegisterDrag(@"BrTitle");
            window.Topmost = true;
            window.Show();
        }
    }
}
