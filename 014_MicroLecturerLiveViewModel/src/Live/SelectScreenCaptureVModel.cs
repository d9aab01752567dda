/*
 * Builds the list of screen-share sources from the TRTC engine, each paired with its name, and
 * closes with the picked source stored in SelectedInfo.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Common.Mvvm;
using Common.Mvvm.Model;
using GalaSoft.MvvmLight.Command;
using ManageLiteAV;
using MicroLecturerLive.Models;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 选择屏幕分享源的窗口：列出引擎的分享源（名称，源）；选中后关闭，SelectedInfo 为选中的源（未选为 null）
    /// </summary>
    public class SelectScreenCaptureVModel : VModelBase, IViewClose
    {
        public SelectScreenCaptureVModel()
        {
            // Requests a thumbnail size of 160 by 90 and an icon size of 32 by 32, passed by ref
            // as the engine's API takes them.
            var thumbSize = new SIZE { cx = 160, cy = 90 };
            var iconSize = new SIZE { cx = 32, cy = 32 };
            var sources = TXTRTCHelper.Instance.getScreenCaptureSources(ref thumbSize, ref iconSize);
            // The index is a uint to match getCount and getSourceInfo, and each source is read
            // once, in the engine's order.
            for (uint i = 0; i < sources.getCount(); i++)
            {
                var info = sources.getSourceInfo(i);
                Sources.Add(new KeyValuePair<string, ScreenCaptureInfo>(info.sourceName, new ScreenCaptureInfo { SourseInfo = info }));
            }
            // The engine's source list is released after every entry has been read.
            sources.release();
            SelectICommand = new RelayCommand<ScreenCaptureInfo>(info =>
            {
                // The pick is stored before Close, so the caller, reading SelectedInfo after the
                // window returns, gets it.
                SelectedInfo = info;
                CloseModel.Close();
            });
        }

        public List<KeyValuePair<string, ScreenCaptureInfo>> Sources { get; } = new List<KeyValuePair<string, ScreenCaptureInfo>>();

        public ScreenCaptureInfo SelectedInfo { get; private set; }

        public ICommand SelectICommand { get; }

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
    }
}
