/*
 * Answer panel for the student pop-up, with eight single-choice radio buttons, eight
 * multiple-choice check boxes and a true/false pair. Each option click sends its letter and
 * checked state to the QaAnswerModel in DataContext through CheckDeal. The model in turn raises
 * QaDealStatus to tell the panel which option groups to clear. The panel subscribes when a
 * QaAnswerModel becomes the DataContext and unsubscribes when the Closed delegate runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalneNix.Enums;
using RalneNix.ViewModels;
using Common.Mvvm;
using Common.Log;

namespace RalneNix.Views
{
    /// <summary>
    /// Interaction logic for QaAnswer.xaml
    /// </summary>
    public partial class QaAnswer
    {
        /// <summary>
        /// 关闭事件
        /// </summary>
        public Action<Object, EventArgs> Closed { get; private set; }

        public QaAnswer()
        {
            InitializeComponent();

            DataContextChanged += QaAnswer_DataContextChanged;

            // Closed is a delegate property rather than the window event, so invoking it is what
            // detaches the panel from the model's QaDealStatus.
            Closed += QaAnswer_Closed;
        }

        private void QaAnswer_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a QaAnswerModel context is wired; any other DataContext leaves the panel
            // without reset notifications.
            if (DataContext is QaAnswerModel qaAnswerModel)
            {
                qaAnswerModel.QaDealStatus += QaDealStatusChange;
            }
        }

        private void QaAnswer_Closed(object sender, EventArgs e)
        {
            if (DataContext is QaAnswerModel qaAnswerModel)
            {
                qaAnswerModel.QaDealStatus -= QaDealStatusChange;
            }
        }

        /// <summary>
        /// Maps a reset request to the option groups whose IsChecked is set to false; the model
        /// argument is not used.
        /// </summary>
        private void QaDealStatusChange(QaAnswerModel obj, QaUiState type)
        {
            bool InitSingleOptions = false;
            bool InitMultiOptions = false;
            bool InitRightOptions = false;
            switch (type)
            {
                case QaUiState.QaUiResetAll:
                    InitRightOptions = InitMultiOptions = InitSingleOptions = true;
                    break;
                case QaUiState.QaUiResetSingle:
                    InitSingleOptions = true;
                    // InitRightOptions is still false here, so a single-choice reset also clears
                    // the multiple-choice boxes while leaving the true/false pair as it is.
                    InitMultiOptions = !InitRightOptions;
                    break;
                case QaUiState.QaUiResetMulti:
                    InitMultiOptions = true;
                    InitSingleOptions = InitRightOptions = false;
                    break;
                case QaUiState.QaUiResetRightCheck:
                    InitRightOptions = true;
                    InitSingleOptions = InitMultiOptions = false;
                    break;
                // Any other state, such as QaUiViewPos, clears nothing.
                default:
                    break;
            }
            if (InitSingleOptions)
            {
                sbtnA.IsChecked = false;
                sbtnB.IsChecked = false;
                sbtnC.IsChecked = false;
                sbtnD.IsChecked = false;
                sbtnE.IsChecked = false;
                sbtnF.IsChecked = false;
                sbtnG.IsChecked = false;
                sbtnH.IsChecked = false;
            }

            if (InitMultiOptions)
            {
                mbtnA.IsChecked = false;
                mbtnB.IsChecked = false;
                mbtnC.IsChecked = false;
                mbtnD.IsChecked = false;
                mbtnE.IsChecked = false;
                mbtnF.IsChecked = false;
                mbtnG.IsChecked = false;
                mbtnH.IsChecked = false;
            }

            if (InitRightOptions)
            {
                cbtnR.IsChecked = false;
                cbtnF.IsChecked = false;
            }
        }

        #region 选项点击

        private void btn_singlecheck(object sender, RoutedEventArgs e)
        {
            CheckStatus(sender);
        }

        private void btn_multicheck(object sender, RoutedEventArgs e)
        {
            CheckStatus(sender);
        }

        private void btn_rightcheck(object sender, RoutedEventArgs e)
        {
            CheckStatus(sender);
        }
        /// <summary>
        /// 检测选择题选项
        /// </summary>
        /// <param name="sender"></param>
        public void CheckStatus(object sender)
        {
            // With no QaAnswerModel as DataContext, a click changes only the control's own checked
            // state.
            QaAnswerModel qaAnswerModel = this.DataContext as QaAnswerModel;

            // The sender is cast to both control types, and for a click from one of the panel's
            // options exactly one cast succeeds. That gives one CheckDeal call with the option
            // letter from Content (A to H, R or F) and the nullable IsChecked.
            CheckBox singlebtn = sender as CheckBox;
            RadioButton multibtn = sender as RadioButton;

            if (qaAnswerModel != null)
            {
                if (singlebtn != null)
                {
                    qaAnswerModel.CheckDeal(singlebtn.Content.ToString(), singlebtn.IsChecked);
                }

                if (multibtn != null)
                {
                    qaAnswerModel.CheckDeal(multibtn.Content.ToString(), multibtn.IsChecked);
                }

                // Holding Ctrl while clicking steps Qacounttype to the next enum value; if its
                // number then exceeds 8, for example 8 becoming 9, it wraps back to QaCountTwo.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    qaAnswerModel.Qacounttype = (QaCountType)((int)qaAnswerModel.Qacounttype + 1);
                    if ((int)qaAnswerModel.Qacounttype > 8)
                    {
                        qaAnswerModel.Qacounttype = QaCountType.QaCountTwo;
                    }
                }
            }
        }
        #endregion
    }
}
