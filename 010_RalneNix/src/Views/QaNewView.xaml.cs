/*
 * Code-behind for a window that sets up a new QA item. It hands itself to a "GetWindow" event and
 * closes on cancel. On each key release it checks two inputs: the time box is cleared unless it
 * holds a positive whole number, and the option count is forced into the range 2 to 8.
 */
using Common.CommonLibrary.FunctionControl;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using RalneNix.ViewModels;

namespace RalneNix.Views
{
    /// <summary>
    /// QaNewView.xaml 的交互逻辑
    /// </summary>
    public partial class QaNewView : Window
    {
        public QaNewView()
        {
            InitializeComponent();
            RalneNixHelper.SetFunctionEntity(this);
        }

        public void ReceiveQaEventInfo(QaEventInfo info)
        {
            if (info.Key == "GetWindow")
            {
                info.GetWindow(this);
            }
        }

        /// <summary>
        /// True only for strings made entirely of digits with at least one nonzero digit: "5" and
        /// "007" match, while "0", "" and "-3" do not.
        /// </summary>
        public bool RegexInteger(string IInteger)
        {
            Regex regexObj = new Regex(@"^[0-9]*[1-9][0-9]*$");
            return regexObj.IsMatch(IInteger);
        }

        private void BtnCannel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Invalid text is wiped rather than corrected, and empty or blank text is left as it is.
        /// </summary>
        private void timeCmb_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (timeCmb.Text == null) return;
                if (string.IsNullOrEmpty(timeCmb.Text.Trim()))
                    return;
                if (!RegexInteger(timeCmb.Text))
                    timeCmb.Text = "";
            });
        }

        /// <summary>
        /// Blank or non-matching text becomes "2". After that, "12" becomes "8", "1" becomes "2",
        /// and a digit string too long for an int fails TryParse and also becomes "8".
        /// </summary>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (TxtOptionCount.Text == null) return;
                if (string.IsNullOrEmpty(TxtOptionCount.Text.Trim()))
                {
                    TxtOptionCount.Text = "2";
                    return;
                }
                if (!RegexInteger(TxtOptionCount.Text))
                {
                    TxtOptionCount.Text = "2";
                    return;
                }
                int count;
                if (!Int32.TryParse(TxtOptionCount.Text, out count) || count > 8)
                    TxtOptionCount.Text = "8";
                else if (count < 2)
                    TxtOptionCount.Text = "2";
            });
        }
    }
}
