/*
 * Question-creation window that closes on Cancel and hands itself to a QaEventInfo whose Key is
 * "GetWindow". It keeps the editable time box limited to positive whole numbers.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using RalneNix.ViewModels;

namespace RalneNix.Views
{
    /// <summary>
    /// QaCreateNewView.xaml 的交互逻辑
    /// </summary>
    public partial class QaCreateNewView
    {
        public QaCreateNewView()
        {
            InitializeComponent();
            RalneNixHelper.SetFunctionEntity(this);
        }
        /// <summary>
        /// 接收消息
        /// </summary>
        /// <param name="info"></param>
        public void ReceiveQaEventInfo(QaEventInfo info)
        {
            if (info.Key == "GetWindow")
            {
                info.GetWindow(this);
            }
        }
        /// <summary>
        /// Matches digits only with at least one non-zero digit: "30" and "007" pass, while "0",
        /// "-5" and "1.5" fail.
        /// </summary>
        public bool RegexInteger(string IInteger)
        {
            Regex regex = new Regex(@"^[0-9]*[1-9][0-9]*$");
            return regex.IsMatch(IInteger);
        }

        private void BtnCannel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void timeCmb_KeyUp(object sender, KeyEventArgs e)
        {
            // Null or blank text is left alone so the box can be emptied; any other text that is
            // not a positive integer is wiped after each key release.
            this.Dispatcher.Invoke(() =>
            {
                if (this.timeCmb.Text == null)
                {
                    return;
                }
                if (string.IsNullOrEmpty(this.timeCmb.Text.Trim()))
                {
                    return;
                }
                if (!RegexInteger(this.timeCmb.Text))
                {
                    this.timeCmb.Text = "";
                }
            });
        }
    }
}
