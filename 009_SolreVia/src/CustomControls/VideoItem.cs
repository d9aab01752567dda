/*
 * Hosts a MediaElement inside a selectable canvas tile and wires up the playback controls it finds
 * by name in its template. On load it finds the template parts, gives the content's move-thumb
 * template to PART_MoveThumb, and starts opening the media. MediaOpened then pauses the clip at
 * 100 ms and sizes the seek slider in milliseconds. While playing, a one-second DispatcherTimer
 * moves the seek slider and the elapsed label, and the drag flags keep timer ticks and volume
 * writes from fighting a thumb drag. Play, pause and seek actions from the user go to the parent
 * DesignerCanvas callbacks with the tile's Guid, while Play and UpdatePlayPosition apply such
 * actions without reporting them again.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SolreVia.Enum;

namespace SolreVia.CustomControls {
    public class VideoItem : System.Windows.Controls.ContentControl {

        #region addEvent
        /// <summary>
        /// Invoked with (true, 2) when a plain click selects the tile; while it is null, that click
        /// also leaves IsSelected unset.
        /// </summary>
        public Action<bool, int> M_ItemSelect;
        #endregion

        #region 变量
        /// <summary>
        /// 关联ID
        /// </summary>
        private Guid id;
        private MediaType _mediaType;
        private string _videoSourcePath;
        /// <summary>
        /// 截图路径
        /// </summary>
        private string _imgSourcePath;
        private string _imgEditPath;
        private int _imgBrightNessValue;
        private int _imgContrastValue;
        private Rect _croprect;
        #endregion

        #region 属性
        /// <summary>
        /// This Guid is the key sent in every canvas callback, so changing it changes how later
        /// play and seek reports are addressed.
        /// </summary>
        public Guid ID {
            get { return id; }
            set { id = value; }
        }

        public MediaType MediaType {
            get {
                return _mediaType;
            }

            set {
                _mediaType = value;
            }
        }

        public string VideoSourcePath {
            get {
                return _videoSourcePath;
            }

            set {
                _videoSourcePath = value;
            }
        }

        public string ImgSourcePath {
            get {
                return _imgSourcePath;
            }

            set {
                _imgSourcePath = value;
            }
        }

        public string ImgEditPath {
            get {
                return _imgEditPath;
            }

            set {
                _imgEditPath = value;
            }
        }

        public int ImgBrightNessValue {
            get {
                return _imgBrightNessValue;
            }

            set {
                _imgBrightNessValue = value;
            }
        }

        public int ImgContrastValue {
            get {
                return _imgContrastValue;
            }

            set {
                _imgContrastValue = value;
            }
        }

        public Rect CropRect {
            get {
                return _croprect;
            }

            set {
                _croprect = value;
            }
        }

        /// <summary>
        /// Backed by IsSelectedProperty, so every change also runs IsSelectedProperty_Changed.
        /// </summary>
        public bool IsSelected {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        #endregion

        #region 依赖属性

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(VideoItem), new FrameworkPropertyMetadata(false,
                    IsSelectedProperty_Changed));

        /// <summary>
        /// Shows or hides the template's PART_DesignerItemDecorator and ButtonClose grid to match
        /// the new value; each part is looked up by name and skipped when absent, and Hidden rather
        /// than Collapsed keeps the close button's layout space.
        /// </summary>
        private static void IsSelectedProperty_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            VideoItem designerItem = (VideoItem)d;
            if ((bool)e.NewValue == true) {
                ResizeDecorator decorator = designerItem.Template.FindName("PART_DesignerItemDecorator", designerItem) as ResizeDecorator;
                if (decorator != null) {
                    decorator.ShowDecorator = true;
                }
                var button = designerItem.Template.FindName("ButtonClose", designerItem) as Grid;
                if (button != null) {
                    button.Visibility = Visibility.Visible;
                }
            } else {
                ResizeDecorator decorator = designerItem.Template.FindName("PART_DesignerItemDecorator", designerItem) as ResizeDecorator;
                if (decorator != null) {
                    decorator.ShowDecorator = false;
                }
                var button = designerItem.Template.FindName("ButtonClose", designerItem) as Grid;
                if (button != null) {
                    button.Visibility = Visibility.Hidden;
                }

            }

        }


        /// <summary>
        /// Attached property read from the tile's content in DesignerItem_Loaded; a content element
        /// that sets it supplies the template used for PART_MoveThumb.
        /// </summary>
        public static ControlTemplate GetMoveThumbTemplate(UIElement element) {
            return (ControlTemplate)element.GetValue(MoveThumbTemplateProperty);
        }

        public static void SetMoveThumbTemplate(UIElement element, ControlTemplate value) {
            element.SetValue(MoveThumbTemplateProperty, value);
        }

        /// <summary>
        /// Makes WPF look up the default style by the VideoItem type, and that style must supply
        /// every named part this class searches for.
        /// </summary>
        static VideoItem() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(VideoItem), new FrameworkPropertyMetadata(typeof(VideoItem)));
        }

        public static readonly DependencyProperty MoveThumbTemplateProperty =
            DependencyProperty.RegisterAttached("MoveThumbTemplate", typeof(ControlTemplate), typeof(VideoItem));

        #endregion

        #region 构造方法
        /// <summary>
        /// A new tile gets a fresh Guid; the other constructor recreates a tile under a known ID so
        /// callbacks carrying that ID still match it.
        /// </summary>
        public VideoItem()
            : this(Guid.NewGuid()) {

        }

        /// <summary>
        /// Template parts only exist after loading, so all wiring waits for DesignerItem_Loaded.
        /// </summary>
        public VideoItem(Guid id) : base() {
            this.id = id;
            this.Loaded += new RoutedEventHandler(this.DesignerItem_Loaded);
        }
        #endregion

        #region 重写方法
        /// <summary>
        /// 鼠标按下Design事件
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e) {
            try {
                base.OnPreviewMouseDown(e);
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                // 设置拉伸框
                DesignerCanvas designer = this.Parent as DesignerCanvas;
                // Selection only changes on an editable canvas; otherwise the press passes through
                // with no selection change.
                if (designer != null
                    && designer.isCanEdit) {
                    // Ctrl or Shift toggles just this tile and leaves other selections alone,
                    // which allows multi-select.
                    if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != ModifierKeys.None) {
                        // 按住Ctrl或者Shift时
                        this.IsSelected = !this.IsSelected;
                    } else if (this.IsSelected == false) {
                        // 如果没有选中，先全部取消选中，然后选中当前设计器对象
                        designer.DeselectAll();
                        // Removing and re-adding moves the tile to the end of Children, so it
                        // draws above siblings that share its ZIndex.
                        designer.Children.Remove(this);
                        // 调整层级关系
                        designer.Children.Add(this);

                        if (M_ItemSelect != null) {
                            this.IsSelected = true;
                        }

                        if (M_ItemSelect != null) {
                            M_ItemSelect(true, 2);
                        }
                        if (designer.M_ItemClick != null){
                            designer.M_ItemClick(id.ToString(), 2);
                        }
                    }
                }

                // Leaving Handled false lets the press continue to the template's controls, such
                // as the move thumb and the playback buttons.
                e.Handled = false;
            } catch(Exception exception) {
            }
        }

        #region 展示工具栏
        /// <summary>
        /// 展示工具栏
        /// </summary>
        private void ShowToolbar() {
            // Expects the tile's DesignerCanvas to sit in a Canvas holding a grid named MediaOpt;
            // the toolbar goes 4 px right of the tile, e.g. left 100 and width 320 give 424, at
            // the same top.
            Grid toolBar = ((this.Parent as DesignerCanvas).Parent as Canvas).FindName("MediaOpt") as Grid;
            // Only a hidden toolbar is repositioned, so a toolbar that is already open keeps its
            // place.
            if (toolBar.Visibility != Visibility.Visible) {
                Canvas.SetLeft(toolBar, Canvas.GetLeft(this) + this.ActualWidth + 4);
                Canvas.SetTop(toolBar, Canvas.GetTop(this));
                toolBar.Visibility = Visibility.Visible;
            }
        }
        #endregion
        #region DesignItem_Loaded
        /// <summary>
        /// Template parts found in DesignerItem_Loaded; each stays null when the template has no
        /// part of that name.
        /// </summary>
        private Slider sliSeek, sliVol;
        private Label lblSeek, lblTotalSeek;
        private Button btnPlayCenter, btnDelete;
        private Grid gridBar;
        private PanelButton btnPlayPause, soundButton;
        private MediaElement mediaItem;
        /// <summary>
        /// Wires the named template parts once the template is applied; each lookup allows a
        /// missing part, and any exception silently stops the rest of the wiring.
        /// </summary>
        private void DesignerItem_Loaded(object sender, RoutedEventArgs e) {
            try {
                if (this.Template != null) {
                    this.Loaded -= new RoutedEventHandler(this.DesignerItem_Loaded);
                    ContentPresenter contentPresenter =
                        this.Template.FindName("PART_ContentPresenter", this) as ContentPresenter;
                    if (contentPresenter != null) {
                        MoveThumb dragThumb = this.Template.FindName("PART_MoveThumb", this) as MoveThumb;
                        if (dragThumb != null) {
                            // The MediaElement is expected to be the first visual child of the
                            // content presenter; InitMedia ignores any other element.
                            UIElement contentVisual = VisualTreeHelper.GetChild(contentPresenter, 0) as UIElement;
                            InitMedia(contentVisual);
                            if (contentVisual != null) {
                                ControlTemplate dragThumbTemplate = GetMoveThumbTemplate(contentVisual);
                                if (dragThumbTemplate != null) {
                                    dragThumb.Template = dragThumbTemplate;
                                }
                            }


                        }
                    }
                    // Resets the drag and mute state and creates a new one-second timer, which
                    // only play and seek actions start.
                    dragStarted = false;
                    volDragStarted = false;
                    vol = 100;
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(1000);
                    timer.Tick += new EventHandler(timer_Tick);
                    btnPlayPause = this.Template.FindName("btnPlayPause", this) as PanelButton;
                    if (btnPlayPause != null) {
                        btnPlayPause.Click += new RoutedEventHandler(this.btnPlayPause_Click);
                    }
                    btnPlayCenter = this.Template.FindName("btnPlayCenter", this) as Button;
                    if (btnPlayCenter != null) {
                        btnPlayCenter.Click += new RoutedEventHandler(this.btnPlayCenter_Click);
                    }
                    lblSeek = this.Template.FindName("lblSeek", this) as Label;
                    lblTotalSeek = this.Template.FindName("lblTotalSeek", this) as Label;
                    sliSeek = this.Template.FindName("sliSeek", this) as Slider;
                    if (sliSeek != null) {
                        sliSeek.Loaded += new RoutedEventHandler(sliSeek_Loaded);
                        sliSeek.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(sliSeek_PreviewMouseLeftButtonDown);
                        sliSeek.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(sliSeek_PreviewMouseLeftButtonUp);
                        Thumb sliSeekThumb = GetThumbFromSlider(sliSeek);
                        sliSeekThumb.DragStarted -= new DragStartedEventHandler(MySlider_DragStarted);
                        sliSeekThumb.DragCompleted -= new DragCompletedEventHandler(MySlider_DragCompleted);
                        sliSeekThumb.DragStarted += new DragStartedEventHandler(MySlider_DragStarted);
                        sliSeekThumb.DragCompleted += new DragCompletedEventHandler(MySlider_DragCompleted);
                    }
                    sliVol = this.Template.FindName("sliVol", this) as Slider;
                    if (sliVol != null) {
                        // The volume handler is attached after this assignment, so the initial 100
                        // is pushed to the MediaElement explicitly below: 100 / 100 gives full
                        // volume 1.0.
                        sliVol.Value = 100;
                        sliVol.Loaded += new RoutedEventHandler(sliVol_Loaded);
                        sliVol.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliVol_ValueChanged);
                        sliVol.MouseEnter += new MouseEventHandler(sliVol_MouseEnter);
                        if (mediaItem != null) {
                            mediaItem.Volume = (double)sliVol.Value / 100;
                        }
                        Thumb sliVolThumb = GetThumbFromSlider(sliVol);
                        sliVolThumb.DragStarted += new DragStartedEventHandler(VolSlider_DragStarted);
                        sliVolThumb.DragCompleted += new DragCompletedEventHandler(VolSlider_DragCompleted);
                    }
                    soundButton = this.Template.FindName("soundButton", this) as PanelButton;
                    if (soundButton != null) {
                        soundButton.Click += new RoutedEventHandler(soundButton_Click);
                    }
                    btnDelete = this.Template.FindName("btnDelete", this) as Button;
                    if (btnDelete != null) {
                        btnDelete.Click += new RoutedEventHandler(btnDelete_Click);
                    }
                    gridBar = this.Template.FindName("barLable", this) as Grid;
                    DesignerCanvas designer = this.Parent as DesignerCanvas;
                    // On a read-only canvas the bar grid starts hidden.
                    if (designer != null && !designer.isCanEdit) {
                        gridBar.Visibility = Visibility.Hidden;
                    }

                }
            } catch(Exception ex) {
            }
        }
        #endregion
        #region initMedia
        /// <summary>
        /// Runs once a second while playing and copies the position into the seek slider and the
        /// elapsed label, e.g. 75,500 ms gives slider value 75500 and "00:01:15".
        /// </summary>
        private void timer_Tick(object sender, EventArgs e) {
            sliSeek.Value = mediaItem.Position.TotalMilliseconds;
            lblSeek.Content = (mediaItem.Position).ToString(@"hh\:mm\:ss");
        }
        private void InitMedia(UIElement contentVisual) {
            try {
                // With Manual behaviour the clip never plays on its own; this Play call starts
                // opening the source so that MediaOpened can fire.
                mediaItem = contentVisual as MediaElement;
                if (mediaItem != null) {
                    mediaItem.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                    mediaItem.UnloadedBehavior = System.Windows.Controls.MediaState.Manual;
                    mediaItem.Play();
                    mediaItem.MediaOpened += new RoutedEventHandler(mediaItem_MediaOpened);
                    mediaItem.MediaEnded += new RoutedEventHandler(mediaItem_MediaEnded);
                }
            } catch {

            }
        }
        /// <summary>
        /// Parks the newly opened clip, paused, at 100 ms and sizes the seek slider in
        /// milliseconds, e.g. a 2:30 clip gives Maximum 150000 and the label "00:02:30". A source
        /// with no fixed duration makes NaturalDuration.TimeSpan throw, and the catch then leaves
        /// the slider and label unchanged.
        /// </summary>
        private void mediaItem_MediaOpened(object sender, RoutedEventArgs e) {
            try {
                mediaItem.Pause();
                mediaItem.Position = TimeSpan.FromMilliseconds(100);
                TimeSpan ts = mediaItem.NaturalDuration.TimeSpan;
                this.sliSeek.Maximum = (double)(ts.TotalMilliseconds);
                this.lblTotalSeek.Content = mediaItem.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss");

            } catch {

            }
        }
        /// <summary>
        /// Returns the tile to its idle state: paused at 100 ms with the timer stopped, the play
        /// button at 0, the centre button shown, and the slider and label at zero.
        /// </summary>
        private void mediaItem_MediaEnded(object sender, RoutedEventArgs e) {
            try {
                mediaItem.Pause();
                timer.Stop();
                mediaItem.Position = TimeSpan.FromMilliseconds(100);
                btnPlayPause.SelectValue = 0;
                btnPlayCenter.Visibility = System.Windows.Visibility.Visible;
                sliSeek.Value = 0;
                lblSeek.Content = "00:00:00";
            } catch {

            }
        }
        #endregion
        #region Play
        /// <summary>
        /// Applies a play or pause command without raising M_VideoItemPlay, so a command received
        /// from elsewhere is not reported back. Playing needs a Source and also hides the bar grid;
        /// pausing runs whether or not a Source is set.
        /// </summary>
        public void Play(bool isPlay) {
            try {
                if (isPlay) {
                    if (mediaItem.Source != null) {
                        mediaItem.Play();
                        timer.Start();
                        btnPlayPause.SelectValue = 1;
                        btnPlayCenter.Visibility = System.Windows.Visibility.Collapsed;
                        if (gridBar != null) {
                            gridBar.Visibility = System.Windows.Visibility.Hidden;
                        }
                    }
                } else {
                    mediaItem.Pause();
                    timer.Stop();
                    btnPlayPause.SelectValue = 0;
                    btnPlayCenter.Visibility = System.Windows.Visibility.Visible;
                }
            } catch {

            }
        }
        #endregion
        #region UpdatePlayPosition
        /// <summary>
        /// Seeks to position in milliseconds, the same unit as sliSeek, without reporting it; the
        /// timer is stopped around the seek and restarted afterwards even when the clip is paused.
        /// </summary>
        public void UpdatePlayPosition(double position) {
            timer.Stop();
            mediaItem.Position = TimeSpan.FromMilliseconds(position);
            timer.Start();
        }
        #endregion
        #region Remove
        /// <summary>
        /// Acts only when the parent is a DesignerCanvas: a loaded source is stopped, cleared and
        /// closed to release the media before a forced collection, then the timer stops and the
        /// tile leaves the canvas.
        /// </summary>
        public void Remove() {
            try {
                DesignerCanvas designer = this.Parent as DesignerCanvas;
                if (designer != null) {
                    if (mediaItem.Source != null) {
                        mediaItem.Stop();
                        mediaItem.Source = null;
                        mediaItem.Close();
                        GC.Collect();
                    }
                    timer.Stop();
                    designer.Children.Remove(this);

                }
            } catch {

            }
        }
        #endregion

        #region PlayPositionSlider
        #region btnPlayPause_Click事件
        /// <summary>
        /// SelectValue 0 means paused and 1 means playing; a click flips the state and reports it
        /// through M_VideoItemPlay with the tile's ID, and with no Source a click in the paused
        /// state does nothing.
        /// </summary>
        private void btnPlayPause_Click(object sender, RoutedEventArgs e) {
            try {
                DesignerCanvas designer = this.Parent as DesignerCanvas;
                if (btnPlayPause.SelectValue == 0) {
                    if (mediaItem.Source != null) {
                        mediaItem.Play();
                        timer.Start();
                        btnPlayPause.SelectValue = 1;
                        btnPlayCenter.Visibility = System.Windows.Visibility.Collapsed;
                        //发送指令
                        if (designer.M_VideoItemPlay != null) {
                            designer.M_VideoItemPlay(id.ToString(), true);
                        }
                    }
                } else if (btnPlayPause.SelectValue == 1) {
                    mediaItem.Pause();
                    timer.Stop();
                    btnPlayPause.SelectValue = 0;
                    btnPlayCenter.Visibility = System.Windows.Visibility.Visible;
                    //发送指令
                    if (designer.M_VideoItemPlay != null) {
                        designer.M_VideoItemPlay(id.ToString(), false);
                    }
                }
            } catch {

            }
        }
        #endregion
        #region btnPlayCenter_Click事件
        /// <summary>
        /// Starts playback the same way the play/pause button does from its paused state, and
        /// reports it the same way.
        /// </summary>
        private void btnPlayCenter_Click(object sender, RoutedEventArgs e) {
            DesignerCanvas designer = this.Parent as DesignerCanvas;
            if (mediaItem.Source != null) {
                mediaItem.Play();
                timer.Start();
                btnPlayPause.SelectValue = 1;
                btnPlayCenter.Visibility = System.Windows.Visibility.Collapsed;
                //发送指令
                if (designer.M_VideoItemPlay != null) {
                    designer.M_VideoItemPlay(id.ToString(), true);
                }
            }
        }
        #endregion
        #region PreviewMouseLeftButtonDown PreviewMouseLeftButtonUp
        /// <summary>
        /// A plain click on the track seeks to the slider value and reports it; during a thumb drag
        /// the seek is left to MySlider_DragCompleted, and the label is updated either way.
        /// </summary>
        private void sliSeek_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            if (mediaItem.Source != null) {
                if (!dragStarted) {
                    mediaItem.Position = TimeSpan.FromMilliseconds(sliSeek.Value);
                    DesignerCanvas designer = this.Parent as DesignerCanvas;
                    //发送指令
                    if (designer.M_VideoItemPlayUpdatePosition != null) {
                        designer.M_VideoItemPlayUpdatePosition(id.ToString(), sliSeek.Value);
                    }
                }
                lblSeek.Content = (mediaItem.Position).ToString(@"hh\:mm\:ss");
            }
        }

        /// <summary>
        /// The preview press runs before the slider moves its value, so the release repeats the
        /// seek with the value the click produced.
        /// </summary>
        private void sliSeek_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (mediaItem.Source != null) {
                if (!dragStarted) {
                    mediaItem.Position = TimeSpan.FromMilliseconds(sliSeek.Value);
                    DesignerCanvas designer = this.Parent as DesignerCanvas;
                    //发送指令
                    if (designer.M_VideoItemPlayUpdatePosition != null) {
                        designer.M_VideoItemPlayUpdatePosition(id.ToString(), sliSeek.Value);
                    }
                }
                lblSeek.Content = (mediaItem.Position).ToString(@"hh\:mm\:ss");
            }
        }
        #endregion
        #region Slider_Loaded
        /// <summary>
        /// Hooks the seek thumb's drag events once the slider's own template is available.
        /// </summary>
        private void sliSeek_Loaded(object sender, RoutedEventArgs e) {
            System.Windows.Controls.Slider view = (System.Windows.Controls.Slider)sender;
            System.Windows.Controls.Primitives.Thumb thumb = GetThumbFromSlider(view);
            thumb.DragStarted -= new DragStartedEventHandler(MySlider_DragStarted);
            thumb.DragCompleted -= new DragCompletedEventHandler(MySlider_DragCompleted);
            thumb.DragStarted += new DragStartedEventHandler(MySlider_DragStarted);
            thumb.DragCompleted += new DragCompletedEventHandler(MySlider_DragCompleted);
        }
        /// <summary>
        /// Returns the Thumb of the slider's PART_Track, or null when the slider's template has no
        /// such part.
        /// </summary>
        private System.Windows.Controls.Primitives.Thumb GetThumbFromSlider(System.Windows.Controls.Slider slider) {
            System.Windows.Controls.Primitives.Track sl_Track = slider.Template.FindName("PART_Track", slider) as System.Windows.Controls.Primitives.Track;
            if (sl_Track != null) {
                return sl_Track.Thumb;
            } else {
                return null;
            }
        }
        #endregion
        #region Thumb_DragCompleted DragStarted
        /// <summary>
        /// Ends a seek drag: clears the flag, seeks to the released value, reports it, and restarts
        /// the one-second updates.
        /// </summary>
        private void MySlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            dragStarted = false;
            mediaItem.Position = TimeSpan.FromMilliseconds(sliSeek.Value);
            DesignerCanvas designer = this.Parent as DesignerCanvas;
            //发送指令
            if (designer.M_VideoItemPlayUpdatePosition != null) {
                designer.M_VideoItemPlayUpdatePosition(id.ToString(), sliSeek.Value);
            }
            timer.Start();
        }
        /// <summary>
        /// Stopping the timer keeps ticks from overwriting the slider value while the thumb is
        /// held.
        /// </summary>
        private void MySlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            dragStarted = true;
            timer.Stop();
        }
        #endregion
        #region Vol
        private void sliVol_Loaded(object sender, RoutedEventArgs e) {
            System.Windows.Controls.Slider view = (System.Windows.Controls.Slider)sender;
            System.Windows.Controls.Primitives.Thumb thumb = GetThumbFromSlider(view);
            thumb.DragStarted += new DragStartedEventHandler(VolSlider_DragStarted);
            thumb.DragCompleted += new DragCompletedEventHandler(VolSlider_DragCompleted);
        }
        /// <summary>
        /// Volume changes made during a drag are applied here: the 0..100 slider maps to 0..1, e.g.
        /// 35 gives 0.35, and soundButton shows 0 when audible and 1 when muted.
        /// </summary>
        private void VolSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e) {
            volDragStarted = false;
            mediaItem.Volume = (double)sliVol.Value / 100;
            if (sliVol.Value > 0) {
                soundButton.SelectValue = 0;
            } else {
                soundButton.SelectValue = 1;
            }
        }
        private void VolSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e) {
            volDragStarted = true;
        }
        /// <summary>
        /// Applies clicks, keyboard and code-driven changes, including the mute toggle, at once;
        /// during a drag it leaves the work to VolSlider_DragCompleted.
        /// </summary>
        private void sliVol_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            if (!volDragStarted) {
                mediaItem.Volume = (double)sliVol.Value / 100;
                if (sliVol.Value > 0) {
                    soundButton.SelectValue = 0;
                } else {
                    soundButton.SelectValue = 1;
                }
            }
        }
        private void sliVol_MouseEnter(object sender, MouseEventArgs e) {
            sliVol.ToolTip = sliVol.Value.ToString();
        }
        /// <summary>
        /// Muting saves the slider value in vol and sets the slider to 0, and unmuting writes vol
        /// back; both changes go through sliVol_ValueChanged, which sets the volume and
        /// soundButton.
        /// </summary>
        private void soundButton_Click(object sender, RoutedEventArgs e) {
            if (soundButton.SelectValue == 0) {
                vol = sliVol.Value;
                sliVol.Value = 0;
            } else {
                sliVol.Value = vol;
            }
        }
        #endregion
        #region btnDelete_Click
        /// <summary>
        /// Stops the media and timer through Remove and detaches the tile from the canvas.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            DesignerCanvas designer = this.Parent as DesignerCanvas;
            if (designer != null) {
                Remove();
                designer.Children.Remove(this);
            }
        }
        /// <summary>
        /// One-second tick that copies the playback position into the seek slider; it is
        /// created on the first load.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// True while the seek thumb is dragged, so click seeks are skipped until the drag
        /// completes.
        /// </summary>
        private bool dragStarted;
        /// <summary>
        /// True while the volume thumb is dragged, so ValueChanged skips volume updates.
        /// </summary>
        private bool volDragStarted;
        /// <summary>
        /// Slider value saved by mute and restored by unmute; set to the initial 100 on load.
        /// </summary>
        private double vol;
        #endregion
        #endregion
        #endregion

    }
}
