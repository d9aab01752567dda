/*
 * Builds and wires up WPF windows for view models through chainable extension methods that return
 * the same window. CreateWindow creates a window and binds its model. Most Register methods attach
 * Loaded handlers that use FindVisualChildByName to search the visual tree by name and hook up
 * title-bar dragging, double-click maximize, and the minimize, maximize and close buttons. The
 * RegisterOpenChildWindow overloads install the model's window-open delegate. The private dialog
 * helpers move onto the window's dispatcher and resolve an IShowDialog through the service
 * locator.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommonServiceLocator;

// ReSharper disable once CheckNamespace
namespace Mvvm.Common.WindowExtensions
{
    /// <summary>
    /// Like the model's two-argument open request, but also receives the parent window;
    /// RegisterOpenChildWindow passes the window it was called on.
    /// </summary>
    public delegate void OpenWindowRequestInParent(string targetName, IViewModel viewModel,
        Window parentWindow);

    public static partial class WindowExtensions
    {
        #region 创建窗体，绑定视图-ViewModel，注册窗体事件

        /// <summary>
        ///     创建窗口，并绑定ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="model"></param>
        /// <returns></returns>
        public static T CreateWindow<T>(this IViewModel model) where T : Window
        {
            // T needs a public parameterless constructor; otherwise Activator throws and no window
            // is returned.
            T view = Activator.CreateInstance<T>();
            view.DataContext = model;

            #region 注册窗体事件

            // Called after DataContext is set, with the same model instance.
            view.RegisterContext(model);

            #endregion

            return view;
        }

        /// <summary>
        ///     注册拖拽事件-旧版，建议使用RegisterTitle替代
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="uiElementName"></param>
        /// <param name="isSupportDoubleClick"></param>
        /// <returns></returns>
        [Obsolete("弃用，建议使用RegisterTitle方法")]
        public static T RegisterDrag<T>(this T t, string uiElementName = "BrTitle", bool isSupportDoubleClick = false)
            where T : Window
        {
            // The lookup waits for Loaded because the named element is searched in the visual
            // tree, which is not built yet when the window is constructed; if no element has that
            // name, nothing is hooked up.
            t.Loaded += (sender, args) =>
            {
                UIElement partTitle = t.FindVisualChildByName<UIElement>(uiElementName);
                if (partTitle == null)
                    return;
                partTitle.MouseLeftButtonDown += (s, e) =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                        t.DragMove();
                };
            };
            return t;
        }

        /// <summary>
        ///     注册拖拽事件和双击最大化按钮，同时支持
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="titleName"></param>
        /// <param name="isAllowDrag"></param>
        /// <param name="isAllowDoubleClick"></param>
        /// <returns></returns>
        public static T RegisterTitle<T>(this T t, string titleName = "BrTitle", bool isAllowDrag = true,
            bool isAllowDoubleClick = false) where T : Window
        {
            // If both features are off, no handler is attached and the window is returned
            // unchanged.
            if (!isAllowDrag && !isAllowDoubleClick)
                return t;
            t.Loaded += (sender, args) =>
            {
                UIElement partTitle = t.FindVisualChildByName<UIElement>(titleName);
                if (partTitle == null)
                    return;
                partTitle.MouseLeftButtonDown += (s, e) =>
                {
                    // A drag starts on every press, including the first press of a double click;
                    // the maximize toggle below runs only when ClickCount is 2 or more.
                    if (isAllowDrag && e.LeftButton == MouseButtonState.Pressed)
                        t.DragMove();
                    if (isAllowDoubleClick == false)
                        return;
                    if (e.ClickCount < 2)
                        return;
                    // Example: double-clicking the title of a window in Normal state maximizes it,
                    // and a second double click restores it to Normal.
                    if (t.WindowState == WindowState.Maximized)
                        t.WindowState = WindowState.Normal;
                    else
                        t.WindowState = WindowState.Maximized;
                };
            };
            return t;
        }

        /// <summary>
        ///     注册最小化按钮
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="minButtonName"></param>
        /// <returns></returns>
        public static T RegisterMinButton<T>(this T t, string minButtonName = "BtnMin") where T : Window
        {
            t.Loaded += (sender, args) =>
            {
                Button btnMin = t.FindVisualChildByName<Button>(minButtonName);
                if (btnMin == null)
                    return;
                btnMin.Click += (s, e) => { t.WindowState = WindowState.Minimized; };
            };
            return t;
        }

        /// <summary>
        ///     注册最大化按钮
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="minButtonName"></param>
        /// <returns></returns>
        public static T RegisterMaxButton<T>(this T t, string minButtonName = "BtnMax") where T : Window
        {
            t.Loaded += (sender, args) =>
            {
                // The parameter named minButtonName holds the maximize button's name, which
                // defaults to BtnMax.
                Button btnMax = t.FindVisualChildByName<Button>(minButtonName);
                if (btnMax == null)
                    return;
                btnMax.Click += (s, e) =>
                {
                    if (t.WindowState == WindowState.Maximized)
                        t.WindowState = WindowState.Normal;
                    else
                        t.WindowState = WindowState.Maximized;
                };
            };
            return t;
        }

        /// <summary>
        ///     注册关闭按钮
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="closeButtonName"></param>
        /// <returns></returns>
        public static T RegisterCloseButton<T>(this T t, string closeButtonName = "BtnClose") where T : Window
        {
            t.Loaded += (sender, args) =>
            {
                Button btnMin = t.FindVisualChildByName<Button>(closeButtonName);
                if (btnMin == null)
                    return;
                // The window is closed through Close, so its usual Closing and Closed events still
                // run.
                btnMin.Click += (s, e) => { t.Close(); };
            };
            return t;
        }

        #endregion

        #region 打开子窗口

        /// <summary>
        ///     注册窗口打开
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="openRequest"></param>
        /// <returns></returns>
        public static T RegisterOpenChildWindow<T>(this T t, OpenWindowRequest openRequest) where T : IOpenWindow
        {
            // Replaces any delegate already stored on the target instead of adding to it.
            t.OpenWindow = openRequest;
            return t;
        }

        /// <summary>
        ///     打开子窗口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public static T RegisterOpenChildWindow<T>(this T t, OpenWindowRequestInParent request) where T : Window
        {
            // Acts only if DataContext already implements IOpenWindow when this is called, so bind
            // the model first, for example with CreateWindow; otherwise nothing is installed.
            if (t.DataContext is IOpenWindow model)
                model.OpenWindow = (targetName, viewModel) => { request(targetName, viewModel, t); };
            return t;
        }

        #endregion

        #region 弹窗供ViewModel中使用

        private static bool ShowDialog(this Window window, string message, string caption, string okButtonStr)
        {
            // On the window's UI thread the dialog is shown directly; on any other thread the call
            // is marshaled below.
            if (window.CheckAccess()) // dispatcher thread
            {
                IShowDialog dialogService;
                // Any exception from resolving through the service locator falls back to the
                // MessageBox-based default.
                try
                {
                    dialogService = ServiceLocator.Current.GetInstance<IShowDialog>();
                }
                catch (Exception)
                {
                    dialogService = new DefaultShowDialog();
                }

                return dialogService.ShowDialog(window, message, caption, okButtonStr);
            }
            // Dispatcher.Invoke blocks the calling thread until the UI thread has run this same
            // method, where CheckAccess succeeds, and then returns its result.
            return window.Dispatcher.Invoke(() => ShowDialog(window, message, caption, okButtonStr));
        }

        private static bool? ShowDialogResult(this Window window, string message, string caption, string okButtonStr,
            string cancelButtonStr)
        {
            // Uses the same thread check, service resolution and fallback as ShowDialog, but
            // returns the nullable OK/Cancel result.
            if (window.CheckAccess()) // dispatcher thread
            {
                IShowDialog dialogService;
                try
                {
                    dialogService = ServiceLocator.Current.GetInstance<IShowDialog>();
                }
                catch (Exception)
                {
                    dialogService = new DefaultShowDialog();
                }

                return dialogService.ShowDialogResult(window, message, caption, okButtonStr, cancelButtonStr);
            }
            return window.Dispatcher.Invoke(() =>
                ShowDialogResult(window, message, caption, okButtonStr, cancelButtonStr));
        }

        #endregion

        #region 查找子控件

        /// <summary>
        ///     查找名称为name的控件，效果可以类比为 xaml的FindName
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sourde"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T FindName<T>(this FrameworkElement sourde, string name)
            where T : DependencyObject => sourde.FindName(name) as T;

        /// <summary>
        ///     判断是否是设计器模式
        /// </summary>
        /// <param name="control"></param>
        /// <returns></returns>
        public static bool GetIsInDesignMode(this DependencyObject control)
            => DesignerProperties.GetIsInDesignMode(control);

        /// <summary>
        ///     查找父对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <returns></returns>
        public static T FindVisualParent<T>(this DependencyObject source) where T : DependencyObject
        {
            // Starts from source itself, so source is returned if its type is exactly T. The match
            // is by exact type, so a subclass of T is skipped, and null is returned once the root
            // is passed.
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source as T;
        }

        /// <summary>
        ///     查找'类型'为T的第一个子对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            // Searches depth-first: each child is tested before its own descendants, and an
            // earlier sibling's whole subtree is searched before later siblings. The match is by
            // exact type, so subclasses of T are not found, and null is returned if nothing
            // matches.
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(parent, i);
                if (o.GetType() == typeof(T))
                    return o as T;
                T item = FindVisualChild<T>(o);
                if (item != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        ///     查找'name'为name的第一个子对象,建议配合 FindVisualChild 使用
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static T FindVisualChildByName<T>(this DependencyObject parent, string name) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject o = VisualTreeHelper.GetChild(parent, i);
                // Unlike FindVisualChild, the as cast also accepts subclasses of T, but the node's
                // Name must equal name as well.
                T t = o as T;
                // A node of the right type with a different name is not returned, but its
                // descendants are still searched.
                if (t != null && t.GetValue(FrameworkElement.NameProperty) as string == name)
                    return o as T;
                T item = FindVisualChildByName<T>(o, name);
                if (item != null)
                    return item;
            }
            return null;
        }

        #endregion
    }
}
