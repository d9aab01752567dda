/*
 * A module navigation bar that listens on Messenger so other code can ask it to close its
 * network-status popup.
 */
using Common.CustomControls;
using GalaSoft.MvvmLight.Messaging;
using MicroLecturer.Model;
using MicroLecturer.Model.Base;
using MicroLecturer.Model.Enums;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace MicroLecturer.Views.UserControls
{
    public partial class AppModelBar : UserControl
    {
        public AppModelBar()
        {
            InitializeComponent();
            // The token keys the subscription, and passing false for keepTargetAlive lets
            // Messenger hold the action weakly, so the registration does not keep this control
            // alive.
            Messenger.Default.Register<object>(this, MessengTokenOfUI.AppModelBar_Close_SetUserNetStatus, new Action<object>(this.CloseSetUserNetStatusPopup), false);
        }

        private void PanelButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CloseSetUserNetStatusPopup(object obj)
        {
        }
    }
}
