/*
 * View model for a live-room confirmation popup: it records the chosen PopTipDeal and then closes
 * the window.
 */
using System.Windows.Input;
using Common.Mvvm;
using Common.Mvvm.Model;
using GalaSoft.MvvmLight.Command;
using MicroLecturerLive.Models.Enums;

namespace MicroLecturerLive.ViewModel
{
    /// <summary>
    /// 直播提示窗口（结束直播、退出房间、录制）：Popdeal 为用户的选择，窗口关闭前为 None
    /// </summary>
    public class PopTipViewVModel : VModelBase, IViewClose
    {
        public PopTipViewVModel(PopTipType popTipType)
        {
            Poptype = popTipType;
            PopDealICommand = new RelayCommand<PopTipDeal>(deal =>
            {
                // The choice is recorded before Close, so a caller reading Popdeal after the
                // window closes sees it; closing the window any other way leaves Popdeal as None.
                Popdeal = deal;
                CloseModel.Close();
            });
        }

        public PopTipType Poptype { get; }

        public PopTipDeal Popdeal { get; private set; } = PopTipDeal.None;

        public ICommand PopDealICommand { get; }

        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();
    }
}
