/*
 * Opens the class Q&A window. The panel model creates one OpenClassQAHelper on its first Open and
 * reuses it afterwards. The helper lets only one Open run at a time and registers itself with
 * FunctionEntityManager before it resolves the view. When the window closes, the helper
 * unregisters and drops the view, so the next Open builds a fresh one.
 */
using Common.CommonLibrary.FunctionControl;
using Common.ServiceLocator;
using MicroLecturer.Views;
using System;
using System.Threading;
using System.Windows;
using Autofac;
using SolreVia.Common;
using SolreVia.Model;
using SolreVia.ViewModel.ControlModel;

namespace SolreVia.ViewModel.PanelModel
{
    public class ClassAnswerPanelModel : AbstractPanelModel
    {
        private readonly DragWindowViewModel _dragModel;
        private OpenClassQAHelper _helper;
        public override PanelType PanelType => PanelType.ClassAnswer;

        protected override void Initialize()
        {
            base.Initialize();
            Content = "班级答疑";
            ToolTip = "班级答疑";
        }

        public ClassAnswerPanelModel(DragWindowViewModel dragModel)
        {
            _dragModel = dragModel;

        }

        public override void Open(object param)
        {
            if (_helper == null)
            {
                _helper = new OpenClassQAHelper(true);
            }
            _helper.Open(_dragModel);

        }
    }

    /// <summary>
    /// 班级答疑打开
    /// </summary>
    public class OpenClassQAHelper : IFunctionEntity
    {
        private readonly bool _isLive;

        /// <summary>
        /// Created only when Open first runs; with a count and maximum of one, concurrent Open
        /// calls wait for each other, so two quick clicks cannot both create a view.
        /// </summary>
        private readonly Lazy<SemaphoreSlim> _slim;

        private IMMsgMainView _view;

        public OpenClassQAHelper(bool isLive)
        {
            _isLive = isLive;
            _slim = new Lazy<SemaphoreSlim>(CreateSlim);
        }

        private SemaphoreSlim CreateSlim()
        {
            return new SemaphoreSlim(1, 1);
        }

        public async void Open(DragWindowViewModel dragModel)
        {
            try
            {
                // Every exit from the try, including the early return after a failed registration,
                // passes through the finally that releases this semaphore.
                await _slim.Value.WaitAsync();
                if (_view == null)
                {
                    FunctionEntityManager manager = AutofacLocator.Current.Resolve<FunctionEntityManager>();
                    if (!await manager.AddEntity(this, true))
                    {
                        DialogHelper.ShowDialog("登录失败!", "提示", true, false, "确定", "取消", dragModel.DragWindow);
                        return;
                    }
                    // The Closed handler below undoes the registration and clears _view, which
                    // makes the next Open register and resolve again.
                    _view = AutofacLocator.Current.Resolve<IMMsgMainView>();
                    ((Window)_view).Closed += (sender, args) =>
                    {
                        manager.RemoveEntity(this);
                        _view = null;
                    };
                    _view.RunMode(1);
                }
                ((Window)_view).Show();
                ((Window)_view).Activate();
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex);
            }
            finally
            {
                _slim.Value.Release();
            }
        }

        public void CloseEntity()
        {
            _view?.CloseEntity();
        }
    }
}
