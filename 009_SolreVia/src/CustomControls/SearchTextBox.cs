/*
 * Debounces typing. Every text change restarts one shared one-shot 500 ms timer. When the timer
 * finally fires, its callback moves to the UI thread, compares the text with the last reported
 * value and raises the bubbling SearchTextChanged event only if the text differs. A watermark
 * property fills a template TextBlock that is found in OnApplyTemplate; later changes to the
 * property are copied into that block.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace SolreVia.CustomControls
{
    /// <summary>
    /// For Search
    /// </summary>
    [TemplatePart(Name = WateMarkTextBlockName, Type = typeof(TextBlock))]
    public class SearchTextBox : TextBox
    {
        /// <summary>
        /// The control template must give its watermark TextBlock this name.
        /// </summary>
        private const string WateMarkTextBlockName = "PART_WateMarkTextBlock";

        /// <summary>
        /// Stays null until OnApplyTemplate runs.
        /// </summary>
        private TextBlock wateMarkBlock;

        public static DependencyProperty WateMarkProperty = DependencyProperty.Register(
                                                              "WateMark",
                                                              typeof(string),
                                                              typeof(SearchTextBox),
                                                              new FrameworkPropertyMetadata("水印", OnWateMarkChanged));

        public string WateMark
        {
            get { return (string)GetValue(WateMarkProperty); }
            set { SetValue(WateMarkProperty, value); }
        }
        public static readonly RoutedEvent SearchTextChangedEvent = EventManager.RegisterRoutedEvent(
           "SearchTextChanged",//String that specifies the name of the event. This name should be locally unique to the type being declared, since RegisterRoutedEvent enforces unique event names on a per-owner-type basis.
           RoutingStrategy.Bubble,//Value of the enumeration that indicates whether the event instance routes to parent elements, child elements, both, or neither.
           typeof(RoutedEventHandler),//The type of the event handler delegate that the event will use.
           typeof(SearchTextBox));// The type of the owner class that is registering the routed event.

        static SearchTextBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
        }

        static void OnWateMarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SearchTextBox button = d as SearchTextBox;
            if (button == null)
            {
                return;
            }
            // Before the template is applied there is no block, so the change is skipped;
            // OnApplyTemplate copies the current value in later.
            if (null != button.wateMarkBlock)
            {
                button.wateMarkBlock.Text = (string)e.NewValue;
            }
        }

        public event RoutedEventHandler SearchTextChanged
        {
            add { AddHandler(SearchTextChangedEvent, value); }
            remove { RemoveHandler(SearchTextChangedEvent, value); }
        }

        //计时器
        Timer timer;
        /// <summary>
        /// Guards lazy creation of the timer and every reschedule of it.
        /// </summary>
        object createLock;

        string oldText = string.Empty;
        public SearchTextBox()
        {
            this.TextChanged += OnTextChanged;
            timer = null;
            createLock = new object();
            // Starting from the current text means a pause that ends on unchanged text raises
            // nothing.
            oldText = this.Text;
        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            SetWateShow();
            CreateTimer();
        }

        private void CreateTimer()
        {
            lock (createLock)
            {
                // The timer is built once, disarmed (infinite due time), and reused for every
                // keystroke.
                if (timer == null)
                {
                    TimerCallback timerHandler = new TimerCallback((o) => { KeepAliveTick(o); });
                    timer = new Timer(timerHandler, null, Timeout.Infinite, Timeout.Infinite);
                }
                // Each change pushes the due time 500 ms out, with no period. For example, keys
                // typed at 0, 200 and 400 ms give a single firing at 900 ms.
                timer.Change(500, Timeout.Infinite);
            }
        }

        void KeepAliveTick(object state)
        {
            // The timer callback runs on a thread-pool thread. Text and RaiseEvent must be used on
            // the UI thread, hence the dispatcher hop.
            Dispatcher.BeginInvoke(new Action(this.OnNormalButtonClick), null);
        }
        /// <summary>
        /// Click the 查询 button.
        /// </summary>
        private void OnNormalButtonClick()
        {
            var text = this.Text;
            // Example: if "a" was reported, then "b" is typed and deleted within 500 ms, the text
            // is "a" again and no event is raised.
            if (oldText == text) {
                return;
            }
            oldText = text;
            RaiseEvent(new RoutedEventArgs(SearchTextChangedEvent));
        }

        private void SetWateShow()
        {

        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            wateMarkBlock = GetTemplateChild<TextBlock>(WateMarkTextBlockName);
            // GetTemplateChild never returns null, so this assignment works even when the part is
            // missing.
            wateMarkBlock.Text = WateMark;
            
            SetWateShow();
        }

        private T GetTemplateChild<T>(string childName) where T : FrameworkElement, new()
        {
            // Looks the part up by name within this control's template; the as cast gives null
            // when the element is not a T.
            T child = this.Template.FindName(childName, this) as T;
            if (child == null)
            {
                // Falls back to a detached element, so callers need no null checks.
                child = new T();
            }

            return child;
        }
    }
}
