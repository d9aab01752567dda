namespace MicroLecturer.Views
{
    using GalaSoft.MvvmLight; 
    using GalaSoft.MvvmLight.Command;  
    using GalaSoft.MvvmLight.Messaging;  
    using MicroLecturer.Model;  
    using System.Windows; 
    using System.Windows.Media.Effects;
     

    public partial class MessageHintView : Window
    {
        /// <summary>
        /// 构造参数
        /// </summary>
        public MessageHintView()
        {
            //初始化界面组件
            InitializeComponent(); 
        }        

    }
}
