/*
 * Wires the co-host video area to its LiveClassRoomVModel as soon as that view model arrives as
 * DataContext. It hands the view model the media element, a Grid for the large frame, and
 * delegates the view model later calls to move, remove or relayout frames. It then builds four
 * small-stream tiles, each with its own Grid placed in one of the four small controls. Clicking a
 * tile comes back through RelayItemMaxShow, which asks the view model to make that user's stream
 * the large frame.
 */
using MicroLecturerLive.Models;
using MicroLecturerLive.Models.Enums;
using MicroLecturerLive.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturerLive.View.UserControls.LiveClassRoom
{
    /// <summary>
    /// TRTCRelayControls.xaml 的交互逻辑
    /// </summary>
    public partial class TRTCRelayControls : UserControl
    {
        public TRTCRelayControls()
        {
            InitializeComponent();
            
            this.DataContextChanged += TRTCRelayControls_DataContextChanged;
        }

        private void TRTCRelayControls_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.DataContext is LiveClassRoomVModel model)
            {
                // The view model keeps this reference and plays media through the element owned by
                // MediaControl.
                model.Trtc_FFmeMediaElement = MediaControl.ffme_Media;

                // The same Grid instance is held by the view model and shown inside
                // maxRelayControl's border, so whatever the view model draws into it appears in
                // the large frame.
                model.MaxFrameControl.UIElementFrame = new Grid();
                maxRelayControl.br_frame.Child = model.MaxFrameControl.UIElementFrame;
                
                model.SetMaxFrameLayoutAction = SetMaxFrameLayoutCommand;
                model.AddUserFrameAction = AddUserFrameCommand;
                model.RemoveUserFrameAction = RemoveUserFrameCommand;
                model.SetMaxFrameLayoutAction = ResetFrameLayoutCommand;

                // Exactly four small tiles are created, matching the four fixed controls in the
                // switch below; adding a fifth would need another case.
                for (int i = 0; i < 4; i++)
                {
                    // Each tile starts on the small video stream, and clicking it calls
                    // RelayItemMaxShow through MaxDisplay.
                    var itemModel = new RelayItemViewModel
                    {
                        StreamType = ManageLiteAV.TRTCVideoStreamType.TRTCVideoStreamTypeSmall,
                        ConversationModelEnum = ConversationModelEnum.PPTWindow,
                        MaxDisplay = RelayItemMaxShow,
                        UIElementFrame = new Grid(),
                    };
                    model.RelayMinFrameViewModels.Add(itemModel);
                    model.SetStopScreenCaptureICommand();
                    
                    switch (i)
                    {
                        case 0:
                            // Setting DataContext on the tile control fires its DataContextChanged
                            // handler, which caches this model and hides its buttons.
                            minRelayControl1.br_frame.Child = itemModel.UIElementFrame;
                            minRelayControl1.DataContext = itemModel;
                            break;
                        case 1:
                            minRelayControl2.br_frame.Child = itemModel.UIElementFrame;
                            minRelayControl2.DataContext = itemModel;
                            break;
                        case 2:
                            minRelayControl3.br_frame.Child = itemModel.UIElementFrame;
                            minRelayControl3.DataContext = itemModel;
                            break;
                        case 3:
                            minRelayControl4.br_frame.Child = itemModel.UIElementFrame;
                            minRelayControl4.DataContext = itemModel;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// 网络质量改变
        /// </summary>
        /// <param name="obj"></param>
        private void NetworkQualityCommad(int obj)
        {
        }

        /// <summary>
        /// 运行中用户小窗点击事件
        /// </summary>
        /// <param name="obj"></param>
        private void RelayItemMaxShow(RelayItemViewModel obj)
        {
            // Does nothing unless the control is bound to a LiveClassRoomVModel.
            if (this.DataContext is LiveClassRoomVModel model)
            {
                model.SetMaxFrame(obj.UserId, obj.StreamType);
                // The mixed transcoding info is refreshed only when the clicked tile belongs to
                // the local IM user.
                if (obj.UserId.Equals(model.GetIMUserId()))
                {
                    model.SetUpdateMixTranCodeInfo();
                }
            }
        }

        private void SetMaxFrameLayoutCommand(RelayItemViewModel obj)
        {
            // A WPF element can have only one parent, so the tile's Grid must already be detached
            // from its small border before this assignment, otherwise it throws.
            maxRelayControl.br_frame.Child = obj.UIElementFrame;
        }

        /// <summary>
        /// 操作重置Layout方法
        /// </summary>
        /// <param name="obj"></param>
        private void ResetFrameLayoutCommand(RelayItemViewModel obj)
        {
            this.UpdateLayout();
        }

        /// <summary>
        /// 验证用户
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public bool CheckUserControl(object obj, string user)
        {
            // Returns true only for a RelayItemControl whose DataContext is a RelayItemViewModel
            // with the given UserId; any other object gives false.
            if (obj is RelayItemControl stream)
            {
                if (stream.DataContext is RelayItemViewModel viewModel)
                {
                    if (viewModel.UserId.Equals(user))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 删除装载完成的视频控件
        /// </summary>
        /// <param name="obj"></param>
        private void RemoveUserFrameCommand(RelayItemViewModel obj)
        {
            // Removes only the first matching child; breaking out right after Remove also avoids
            // reading shifted indices.
            for (int i = 0; i < sp_usersImage.Children.Count; i++)
            {
                if (CheckUserControl(sp_usersImage.Children[i], obj.UserId))
                {
                    sp_usersImage.Children.Remove(sp_usersImage.Children[i]);
                    break;
                }
            }
        }

        /// <summary>
        /// 添加装载完成的视频控件
        /// </summary>
        /// <param name="obj"></param>
        private void AddUserFrameCommand(RelayItemViewModel obj)
        {
            Dispatcher.Invoke(() =>
            {
            });
        }
    }
}
