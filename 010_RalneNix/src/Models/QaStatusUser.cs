/*
 * Bindable pair of question number and student name; MVVM Light's Set stores a new value and
 * raises PropertyChanged only when it differs from the current one.
 */
using GalaSoft.MvvmLight;

namespace RalneNix.Models
{

    /// <summary>
    /// 题目对应的学生结果
    /// </summary>
    public class QaStatusUser  : ViewModelBase
    {
        private string _number;
        public string _userName;

        /// <summary>
        /// 题目序号
        /// </summary>
        public string Number
        {
            get { return _number; }
            set { Set(ref _number, value); }
        }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { Set(ref _userName, value); }
        }
    }
}
