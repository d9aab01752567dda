/*
 * Wraps a QaAnswerModel for its window. On load it asks for the window to be positioned through
 * QaAnswerDealStatus and subscribes to the model's QaDealViewStatus. When the model reports
 * QaUiViewClose, it unsubscribes, closes the view through CloseModel and clears
 * RalneNixHelper.QaWindow.
 */
using Common.Mvvm;
using Common.Mvvm.Model;
using Enums = RalneNix.Enums;
using System;

namespace RalneNix.ViewModels
{
    public class QaAnswerViewModel : VModelBase, IViewLoaded, IViewModel, IViewClose, IViewClosing, IViewCloseCompleted
    {

        public QaAnswerModel QaModel
        {
            get { return qaModel; }
            set { Set("QaModel", ref qaModel, value); }
        }
        private QaAnswerModel qaModel;


        public Action<QaAnswerViewModel, Enums.QaUiState> QaAnswerDealStatus { get; set; }


        public bool IsCloseCompleted { get; set; }
        public IViewCloseModel CloseModel { get; set; } = new DefaultCloseModel();


        public async void LoadedAsync()
        {
            QaAnswerDealStatus?.Invoke(this, Enums.QaUiState.QaUiViewPos);

            if (QaModel != null)
            {
                // Only the model assigned at load time is subscribed; a model set later gets no
                // close handling.
                QaModel.QaDealViewStatus += QaDealViewStatusDeal;
            }
        }

        public bool IsCancelCloseView()
        {
            // Closing is never cancelled by this view model.
            return false;
        }

        public void CloseCompleted()
        {
            IsCloseCompleted = true;
        }


        public QaAnswerViewModel()
        {
        }


        /// <summary>
        /// Re-raises the same position request that LoadedAsync sends.
        /// </summary>
        public void UpdatePos()
        {
            QaAnswerDealStatus?.Invoke(this, Enums.QaUiState.QaUiViewPos);
        }

        #region ui deal

        private void QaDealViewStatusDeal(QaAnswerModel obj, Enums.QaUiState type)
        {
            if (type == Enums.QaUiState.QaUiViewClose)
            {
                if (QaModel != null)
                {
                    // Unsubscribing first means the model no longer calls back into this closed
                    // view model.
                    QaModel.QaDealViewStatus -= QaDealViewStatusDeal;
                }

                //close explicit,not reclose
                CloseModel.Close();

                //curr reset-null if ifself call
                RalneNixHelper.QaWindow = null;
            }
        }
        #endregion
    }
}
