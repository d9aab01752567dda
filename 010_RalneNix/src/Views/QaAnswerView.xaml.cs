/*
 * Pop-up window that keeps itself centred at the bottom of the work area. It subscribes to its
 * QaAnswerViewModel's QaAnswerDealStatus and moves itself on a QaUiViewPos request; the handler is
 * detached when the window closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using RalneNix.Enums;
using RalneNix.ViewModels;

namespace RalneNix.Views
{
    public partial class QaAnswerView
    {
        public QaAnswerView()
        {
            InitializeComponent();
            DataContextChanged += QaAnswerView_DataContextChanged;
            Closed += QaAnswerViewView_Closed;
        }

        private void QaAnswerViewView_Closed(object sender, EventArgs e)
        {
            if (DataContext is QaAnswerViewModel qaAnswerViewModel)
            {
                qaAnswerViewModel.QaAnswerDealStatus -= LiveDealStatusChange;
            }
        }

        private void QaAnswerView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is QaAnswerViewModel qaAnswerViewModel)
            {
                qaAnswerViewModel.QaAnswerDealStatus += LiveDealStatusChange;
            }
        }

        private async void LiveDealStatusChange(QaAnswerViewModel obj, QaUiState type)
        {
            if (type == QaUiState.QaUiViewPos)
            {
                // Waits 100 ms before reading ActualWidth and ActualHeight, so the size used is
                // the one laid out after the request.
                await Task.Delay(100);

                //设置位置，显示在底部中间
                double width = SystemParameters.WorkArea.Width;
                // For a work area starting at 0 and 1920 wide with the window 600 wide, Left is 0
                // + (1920 - 600) / 2 = 660; Top puts the window's bottom edge on the work area's
                // bottom.
                double left = SystemParameters.WorkArea.Left + (width - ActualWidth) / 2;
                double top = SystemParameters.WorkArea.Bottom - ActualHeight;
                Left = left;
                Top = top;
            }
        }

    }
}
