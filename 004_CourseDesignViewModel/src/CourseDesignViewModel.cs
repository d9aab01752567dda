/*
 * View model for course design that keeps the log passed to its constructor and has a Loaded
 * method with an empty body.
 */
using Log.Common;
using Mvvm.Common;

namespace CourseDesign.ViewModel
{
    public class CourseDesignViewModel : ViewModelBase
    {
        /// <summary>构造函数。</summary>
        public CourseDesignViewModel(ILog log)
        {
            _log = log;
        }
        public void Loaded()
        {

        }
    }
}
