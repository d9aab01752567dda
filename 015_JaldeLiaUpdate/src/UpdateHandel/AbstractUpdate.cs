/*
 * Base for update handlers: subclasses implement StartCheckUpdate and use the protected helpers,
 * which all forward to the UpdateViewModel passed to the constructor. OpenWindow must be assigned
 * before ShowUpdateView runs, because it is invoked without a null check.
 */
using System.Threading.Tasks;
using Mvvm.Common;
using JaldeLia.Update.Common;
using JaldeLia.Update.Model;
using JaldeLia.Update.ViewModels;
using JaldeLia.Update.Views;

namespace JaldeLia.Update.UpdateHandel
{
    public  abstract class AbstractUpdate:IOpenWindow
    {
        protected UpdateViewModel _updateModel;

       
        public   abstract void StartCheckUpdate();

        public OpenWindowRequest OpenWindow { get; set; }

        protected AbstractUpdate(UpdateViewModel updateModel)
        {
            _updateModel = updateModel;
        }

        protected void ShowUpdateView()
        {
            // The name argument is the literal text "_updateModel"; App's window opener ignores it
            // and only uses the view model.
            OpenWindow.Invoke(nameof(_updateModel), _updateModel);
        }

        protected Task<UpdateStatus> GetUpdateResult()
        {
            return _updateModel.GetUpdateResult();       
        }

        
        public  DownloadFileInfo  GetDownloadFileInfo()
        {
            return _updateModel.GetDownloadFileInfo();
        }

        protected void ShutDown()
        {
            _updateModel.ShutDown();    
        }
    }
}
