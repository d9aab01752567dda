/*
 * Records speech from a chosen capture device into a 16 kHz mono WAV file, sends the file for
 * speech recognition and hands the recognised text back to whoever opened the window. Loading the
 * window fills the device list and creates the volume monitor. Each selection change points the
 * monitor at the matching endpoint, so pb_device shows that device's level. The record and stop
 * buttons share one handler: start opens a WaveIn plus a WaveFileWriter, and stop (or the
 * 58-second limit in the data callback) closes both and calls Asr, which appends the result to
 * richTxt. Both closing buttons refuse while a recording runs; otherwise they stop monitoring,
 * pass the text or an empty string through M_Action_ReturnValue and close.
 */
using System.Windows;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Linq;
using SolreVia.Common;
using SolreVia.Server;
using System.Windows.Controls;
using System.Windows.Documents;
namespace SolreVia
{
    public partial class ASRWin : Window
    {
        /// <summary>
        /// Display names of WaveIn input devices keyed by WaveIn index plus one, so key 1 is device
        /// 0; BeginMonitor looks up the selected entry with SelectedIndex + 1.
        /// </summary>
        private Dictionary<int, string> audioDevices = new Dictionary<int, string>();
        /// <summary>
        /// Devices currently added to the volume monitor, each stored with 0; it is cleared and
        /// refilled on every BeginMonitor call and emptied by StopMonitor.
        /// </summary>
        private Dictionary<MMDevice, int> deviceVolume = new Dictionary<MMDevice, int>();
        private VolumeMonitor volumeMonitor1;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Created lazily by StartRec and set back to null by StopRec, so each new recording builds
        /// a WaveIn bound to the device selected at that moment.
        /// </summary>
        private WaveIn waveSource;//wave录音对象
        /// <summary>
        /// Open only between StartRec and StopRec or RecordingStopped; the data callback checks it
        /// for null before each step because those paths can dispose and clear it.
        /// </summary>
        private WaveFileWriter writer;//录音文件对象
        /// <summary>
        /// Set by StartRec and read by Asr, so recognition always uses the file of the most recent
        /// recording.
        /// </summary>
        private string recordAudioFilePath = string.Empty;
        private bool isRecord;
        /// <summary>
        /// The opener must assign this before either closing button is used; it receives the editor
        /// text, or an empty string when the window is dismissed. If it is left null the invocation
        /// throws, the handler's catch swallows the exception and the window stays open.
        /// </summary>
        public Action<string> M_Action_ReturnValue;
        public string ASRResult { get; set; }
        /// <summary>
        /// Shared by both closing buttons to hide the "still recording" notice after a delay.
        /// </summary>
        DelayDealServer delayDealServer = new DelayDealServer();
        public ASRWin()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Init();

        }
        private void Init()
        {
            BtnAudioRecord.IsEnabled = true;
            audioDevices.Clear();
            // The monitor is created before the device list is filled because selecting a default
            // item fires combobox_SelectionChanged, and BeginMonitor then needs volumeMonitor1.
            AudioVolumeMonitor();
            LoadAudioDevices();
        }
        /// <summary>
        /// 加载音频设备
        /// </summary>
        private void LoadAudioDevices()
        {
            try
            {
                combobox.Items.Clear();
                MMDeviceEnumerator de = new MMDeviceEnumerator();
                // Core Audio endpoints supply the full friendly names; the WaveIn loop below
                // supplies the numbering that recording uses.
                var devices = de.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToList();
                List<string> devicesFrName = new List<string>();
                for (int i = 0; i < devices.Count; i++)
                {
                    devicesFrName.Add(devices[i].FriendlyName);
                }
                // Items are added in WaveIn index order, so a combobox index equals the WaveIn
                // DeviceNumber set in CreateWaveInDevice.
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                {
                    var newItem = new ComboBoxItem();
                    string deviceName = WaveIn.GetCapabilities(i).ProductName;
                    // This is a substring match: if an endpoint's friendly name contains the
                    // WaveIn product name, the first such endpoint's name is used; otherwise the
                    // WaveIn name is kept unchanged.
                    string deviceNameNew = devicesFrName.Find(t => t.Contains(deviceName)) ?? deviceName;
                    newItem.Content = deviceNameNew;
                    newItem.Tag = deviceNameNew;  //设备名称
                    combobox.Items.Add(newItem);
                    audioDevices.Add(i + 1, deviceNameNew);  //序号从1开始存储，用于后续比较
                }
                //默认选中一个
                if (devices.Count > 0)
                {
                    // A default is chosen only when Core Audio reports at least one active capture
                    // endpoint: index 0 first, then the first item whose text contains the word
                    // for microphone, if there is one.
                    combobox.SelectedIndex = 0;
                    foreach (ComboBoxItem item in combobox.Items)
                    {
                        if (item.Content.ToString().Contains("麦克风"))
                        {
                            combobox.SelectedItem = item;
                            break;
                        }
                    }
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// 初始化音量监视
        /// </summary>
        private void AudioVolumeMonitor()
        {
            volumeMonitor1 = new VolumeMonitor();
            volumeMonitor1.ThresholdMaximum = 100;
            volumeMonitor1.ThresholdMinimum = 50;
            volumeMonitor1.UpdateInterval = 250; //步长
            // On each tick the reported level is written straight into pb_device; any exception
            // from that assignment is ignored.
            volumeMonitor1.OnTick += volumeMonitor1_OnTick;
        }
        /// <summary>
        /// 进度条变更方法
        /// </summary>
        /// <param name="device"></param>
        /// <param name="volume"></param>
        private void volumeMonitor1_OnTick(MMDevice device, int volume)
        {
            try
            {
                pb_device.Value = volume;
            }
            catch { }
        }
        /// <summary>
        /// 获取该设备
        /// </summary>
        /// <param name="index"></param>
        private string GetDeviceString(int index)
        {
            string dn = string.Empty;
            try
            {
                // A missing key gives an empty string instead of throwing.
                dn = audioDevices[index];
                return dn;
            }
            catch
            {
                return dn;
            }
        }
        /// <summary>
        /// 获取该设备值
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private int GetDeviceVolumnValue(MMDevice device)
        {
            int vo = 0;
            try
            {
                // A device that is not being monitored gives 0.
                vo = deviceVolume[device];
                return int.Parse(vo.ToString());
            }
            catch
            {
                return vo;
            }
        }
        #region 录音相关
        /// <summary>
        /// 开始监视
        /// </summary>
        public void BeginMonitor()
        {
            // The monitored set is rebuilt from scratch: everything is removed first, so switching
            // devices never leaves the previous one being tracked.
            try
            {
                if (timer1 != null)
                {
                    timer1.Stop();
                }
                volumeMonitor1.Devices.Clear();
                volumeMonitor1.RemoveAll();
                deviceVolume.Clear();
                var keys = deviceVolume.Keys.ToList();
                keys.Clear();
                // This runs only when the device list was filled; with no WaveIn devices nothing
                // is monitored.
                if (volumeMonitor1 != null && audioDevices.Count > 0)
                {
                    // DataFlow.All means render endpoints are checked as well; only those whose
                    // friendly name contains the selected device name are added.
                    var devices = volumeMonitor1.GetDevices(DataFlow.All, DeviceState.Active); //获取当前活动的音频设备
                    foreach (var item in devices)
                    {
                        // An unselected list (-1) falls back to the first entry, which is key 1 in
                        // audioDevices.
                        int index = combobox.SelectedIndex;
                        if (index == -1)
                        {
                            index = 0;
                        }
                        string dname = GetDeviceString(index + 1);
                        // Name containment decides the match, not identity, so several endpoints
                        // are added if several friendly names contain the selected name.
                        if (item.FriendlyName.Contains(dname))
                        {
                            volumeMonitor1.Add(item); //添加监视对象
                            deviceVolume.Add(item, 0);
                        }
                    }
                }
                if (timer1 != null)
                {
                    timer1.Start();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 停止监视
        /// </summary>
        public void StopMonitor()
        {
            try
            {
                // The bookkeeping is cleared first, then every active device is removed from the
                // monitor one by one before the final RemoveAll.
                deviceVolume.Clear();
                var keys = deviceVolume.Keys.ToList();
                keys.Clear();
                if (volumeMonitor1 != null)
                {
                    var devices = volumeMonitor1.GetDevices(DataFlow.All, DeviceState.Active); //获取当前活动的音频设备
                    foreach (var item in devices)
                    {
                        volumeMonitor1.Remove(item);//清除监听波动
                    }
                    volumeMonitor1.RemoveAll();
                }
                if(timer1!=null)
                {
                    timer1.Stop();
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// 录音设备
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This also runs when LoadAudioDevices sets the default selection, so the level bar
            // follows the chosen device from the first load.
            BeginMonitor();
        }
        /// <summary>
        /// 录音
        /// </summary>
        private void BtnAudioRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The record and stop buttons share this handler; the button name decides which
                // way it goes, and any other button is treated as stop.
                if ((sender as CustomControls.PanelButton).Name == "BtnAudioRecord")
                {
                    // SelectedIndex stays -1 when nothing was selected, for example when no
                    // capture endpoint was active at load.
                    if (combobox.SelectedIndex > -1)
                    {
                        StartRec();
                    }
                    else
                    {
                        DialogHelper.ShowDialog("请先插入音频输入设备", "提示");
                    }
                }
                else
                {
                    BtnAudioRecord.Visibility = Visibility.Visible;
                    BtnStop.Visibility = Visibility.Collapsed;
                    // Recording must be stopped and the writer disposed before Asr reads the file.
                    StopRec();
                    Asr();
                }
            }
            catch { }

        }
        /// <summary>
        /// 插入视图
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAddTextToBord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The record button is collapsed only while a recording runs (StartRec hides it;
                // StopRec and the error paths show it again), so this is the "still recording"
                // test.
                if (BtnAudioRecord.Visibility == Visibility.Collapsed)
                {
                    AsrTishi.Content = "正在录制声音中，请先停止录制......";
                    Asring.Visibility = Visibility.Visible;
                    // The notice stays visible until delayDealServer reports back through
                    // M_Action_Progress after the 1800 delay.
                    delayDealServer.DelayDeal(1800);
                    delayDealServer.M_Action_Progress = (isok) =>
                    {
                        this.Dispatcher.Invoke(() => {

                            Asring.Visibility = Visibility.Hidden;
                        });
                    };
                    return;
                }
                StopMonitor();
                // The range spans the whole document, so the text from every recognition in this
                // session is returned at once.
                TextRange textRange = new TextRange(richTxt.Document.ContentStart, richTxt.Document.ContentEnd);
                ASRResult = textRange.Text;
                M_Action_ReturnValue(ASRResult);
                richTxt.Document.Blocks.Clear();
                CloseWin();
            }
            catch { }
        }

        /// <summary>
        /// 开始录音
        /// </summary>
        public void StartRec()
        {
            try
            {
                // The UI switches to the recording state first so the catch below can restore it
                // if a later step fails; the device list is locked because the WaveIn device
                // number comes from its selection.
                BtnAudioRecord.Visibility = Visibility.Collapsed;
                BtnStop.Visibility = Visibility.Visible;
                combobox.IsEnabled = false;
                // The name is the current time down to the second, placed under
                // Constant.recordAudioPath, which is created on first use.
                string newFileName = string.Format("{0:yyyMMddHHmmss}.wav", DateTime.Now);
                if (!System.IO.Directory.Exists(Constant.recordAudioPath))
                {
                    System.IO.Directory.CreateDirectory(Constant.recordAudioPath);
                }
                recordAudioFilePath = System.IO.Path.Combine(Constant.recordAudioPath, newFileName);
                // StopRec leaves waveSource null, so a new WaveIn is made here for the currently
                // selected device.
                if (waveSource == null)
                    CreateWaveInDevice();
                // The writer copies the WaveIn format, so the file is 16 kHz, 16-bit, mono PCM.
                writer = new WaveFileWriter(recordAudioFilePath, waveSource.WaveFormat);
                waveSource.StartRecording();
            }
            catch (Exception )
            {
                // A writer opened before the failure is closed here so the partly created file is
                // released.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用");
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new Action(() => { labRecordTime.Content = "(一次录制最长时间为60秒)"; labRecordTime.UpdateLayout(); }), null);
            }

        }
        /// <summary>
        /// 停止录音
        /// </summary>
        public void StopRec()
        {
            try
            {
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new Action(() => { labRecordTime.Content = "(一次录制最长时间为60秒)"; labRecordTime.UpdateLayout(); }), null);
                if (waveSource != null)
                {
                    // waveSource is cleared right after StopRecording, so if RecordingStopped
                    // arrives later it no longer matches, and that handler only disposes the
                    // device.
                    waveSource.StopRecording();
                    waveSource = null;
                }
                if (writer != null)
                {
                    // Disposing the writer completes the WAV file, which is why both stop paths
                    // call StopRec before Asr.
                    writer.Dispose();
                    writer = null;
                }

            }
            catch (Exception e)
            {
                LogHelper.Info("停止声音录制出现异常：" + e.Message);
            }
        }
        private void CreateWaveInDevice()
        {
            waveSource = new WaveIn();
            // 16000 samples per second × 2 bytes × 1 channel gives an AverageBytesPerSecond of
            // 32000, the divisor used for the countdown.
            waveSource.WaveFormat = new WaveFormat(16000, 16, 1);  //采样频率，位数，声道
            // This relies on the combobox items being in WaveIn index order, as LoadAudioDevices
            // builds them.
            waveSource.DeviceNumber = combobox.SelectedIndex;
            waveSource.DataAvailable += new EventHandler<WaveInEventArgs>(waveSource_DataAvailable);
            waveSource.RecordingStopped += new EventHandler<StoppedEventArgs>(waveSource_RecordingStopped);
        }
        /// <summary>
        /// 录音中触发方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                // 58 is the limit in seconds; the countdown starts there so the stop check below
                // fails when no writer is open.
                int countdown = 58;
                if (writer != null)
                {
                    if (writer != null)
                    {
                        writer.Write(e.Buffer, 0, e.BytesRecorded);
                    }
                    if (writer != null)
                    {
                        // This counts whole seconds written so far: at 32000 bytes per second,
                        // 1,600,000 bytes gives 50 and a countdown of 8, and 1,856,000 bytes gives
                        // 58 and a countdown of 0.
                        int second = (int)(writer.Length / writer.WaveFormat.AverageBytesPerSecond);
                        countdown = 58 - second;
                        string str = "倒计时： " + countdown.ToString();
                        // Invoke runs the label update on the label's dispatcher and waits for it
                        // before continuing.
                        labRecordTime.Dispatcher.Invoke(new Action(() => { labRecordTime.Content = str; labRecordTime.UpdateLayout(); }));
                    }
                    if (writer != null)
                    {
                        // Flushing after each buffer keeps the file on disk current with the audio
                        // received so far.
                        writer.Flush();
                    }
                    // Only an exact 0 triggers the automatic stop; StopRec then clears writer, so
                    // the null check skips any later buffers.
                    if (countdown == 0)
                    {
                        StopRec();
                        Asr();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("声音录制过程中出现异常：" + ex.Message);
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用");
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new Action(() => { labRecordTime.Content = "(一次录制最长时间为60秒)"; labRecordTime.UpdateLayout(); }), null);
            }
        }
        /// <summary>
        /// 录音结束触发方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                // The WaveIn that raised the event is disposed in every case, even when it is no
                // longer the current source.
                var stoppedSource = sender as WaveIn;
                if (stoppedSource != null)
                {
                    stoppedSource.Dispose();
                }
                // A source that StopRec has already cleared or replaced needs nothing more; only
                // the current source resets state here.
                if (sender != waveSource)
                {
                    return;
                }
                if (waveSource != null)
                {
                    waveSource = null;
                }
                combobox.IsEnabled = true;
                // This closes the file when recording ends without StopRec, for example after a
                // device error.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("停止声音录制出现异常：" + ex.Message);
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用");
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new Action(() => { labRecordTime.Content = "(一次录制最长时间为60秒)"; labRecordTime.UpdateLayout(); }), null);
                return;
            }
        }
        /// <summary>
        /// 语音识别
        /// </summary>
        private void Asr()
        {
            // Without a network link nothing happens: the file stays on disk and no text is added.
            if (Constant.isNetLink)
            {
                // Recording stays blocked until the callback runs, so a new recording cannot
                // replace recordAudioFilePath while recognition is in progress.
                BtnAudioRecord.IsEnabled = false;
                AsrTishi.Content = "正在识别语音，请稍等......";
                Asring.Visibility = Visibility.Visible;
                BaduASRServer baduASRServer = new BaduASRServer();
                // The callback switches to the window's dispatcher before it touches any controls.
                baduASRServer.M_Action_BaiduAsrStr = (string returnStr) =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        Asring.Visibility = Visibility.Hidden;
                        BtnAudioRecord.IsEnabled = true;
                        // An empty result is ignored. A result containing the recognition-failed
                        // text is shown in a dialog instead of being appended. Anything else goes
                        // to the end of richTxt, so several recordings build up there.
                        if (returnStr != "")
                        {
                            if (returnStr.Contains("识别失败"))
                            {
                                DialogHelper.ShowDialog(returnStr);
                                return;
                            }
                            richTxt.AppendText(returnStr);
                        }
                    });
                };
                baduASRServer.BaiduASR(recordAudioFilePath);
            }
        }
        #endregion
        private void BtnDialogAudioOCRClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This is the same "still recording" guard as in BtnAddTextToBord_Click.
                if (BtnAudioRecord.Visibility == Visibility.Collapsed)
                {
                    AsrTishi.Content = "正在录制声音中，请先停止录制......";
                    Asring.Visibility = Visibility.Visible;
                    delayDealServer.DelayDeal(1800);
                    delayDealServer.M_Action_Progress = (isok) =>
                    {
                        this.Dispatcher.Invoke(() => {

                            Asring.Visibility = Visibility.Hidden;
                        });
                    };
                    return;
                }
                StopMonitor();
                // An empty string tells the opener the window was dismissed without inserting
                // text.
                M_Action_ReturnValue("");
                CloseWin();
            }
            catch { }
        }
        /// <summary>
        /// 关闭子窗口
        /// </summary>
        private void CloseWin()
        {
            Close();
            // Forces a garbage collection right after the window closes.
            GC.Collect();
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
    }
}
