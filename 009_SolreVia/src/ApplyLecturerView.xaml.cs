/*
 * Shows the page at Constant.H5Url + "/#/personal" in H5Control with an ApplyBoundObject bound to
 * it. On close it clears Constant.applyLecturerView and raises ApplySuccess only if the page
 * reported success through CloseWindow.
 */
using CommonLibrary.CefSharp.Controls;
using Mvvm.Common.WindowExtensions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolreVia
{
    /// <summary>
    /// ApplyLecturerView.xaml 的交互逻辑
    /// </summary>
    public partial class ApplyLecturerView : Window
    {
        private readonly ApplyBoundObject _bound;
        public ApplyLecturerView()
        {
            this.InitializeComponent();
            this.RegisterTitle("BrTitle").RegisterCloseButton("BtnClose");
            this._bound = new ApplyBoundObject();
            var url =Constant.H5Url + "/#/personal";
            this._bound.Init(this.H5Control, url);
            this.Closed += OnClosed;
        }
        private void OnClosed(object sender, EventArgs e)
        {
            Constant.applyLecturerView = null;
            // A null IsSuccess, meaning the page never sent a result, counts the same as failure.
            if (_bound.IsSuccess == true)
            {
                ApplySuccess?.Invoke();
            }
        }

        public event ApplySuccessHandel ApplySuccess;
    }
    
}
