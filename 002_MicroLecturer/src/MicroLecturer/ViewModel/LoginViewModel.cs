/*
 * Login view model that plugs into the MVVM base class and the view-loaded and view-close
 * interfaces. Its load hook and its Initialize override add nothing beyond the base class's own
 * behaviour.
 */
using System.Windows;

using System.Windows.Threading;



using GalaSoft.MvvmLight;

using GalaSoft.MvvmLight.Command;



using Common.Model;

using Common.Mvvm;

using Common.Mvvm.Model;

using Common.Log;



namespace MicroLecturer.ViewModel

{
    public class LoginViewModel : VModelBase, IViewLoaded, IViewClose

    {

        #region 实现 IViewClose

        //在视图中 把自己设成 ViewCloseModel.cs 的构造参数 

        //例如 ：new ViewCloseModel(this, true) //是否强制关闭

        IViewCloseModel IViewClose.CloseModel { get; set; }



        #endregion



        #region 实现 IViewLoaded



        //视图 控件加载完后理调用此函数

        //不能把该函数放入 构造函数里，因为那样调用运行就会报错，

        public void LoadedAsync()

        {

            

        }



        #endregion



        #region VModelBase



        /// <summary>
        /// Only delegates to the base class; add login setup after the base call.
        /// </summary>
        protected override void Initialize()

        {

            base.Initialize();

          



           

        }

        #endregion



    }

}
