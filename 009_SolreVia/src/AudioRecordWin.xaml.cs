/*
 * Records microphone audio to a 16 kHz, 16-bit mono WAV file, shows the live input level of the
 * chosen device, and hands the recorded file to BaduASRServer for speech recognition. On load,
 * Init builds the volume monitor and fills the device combo box, and each selection change points
 * the monitor at the new device through BeginMonitor. One click handler starts or stops recording
 * depending on which button raised it: StartRec opens a WaveIn and WaveFileWriter,
 * waveSource_DataAvailable writes buffers and updates the elapsed time, and StopRec or the
 * 300-second limit closes both before Asr runs. The recognized text goes back through
 * M_Action_ReturnValue, or an empty string when the window is closed while idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SolreVia.Common;
using SolreVia.Server;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace SolreVia
{
    /// <summary>
    /// AudioRecordWin.xaml 的交互逻辑
    /// </summary>
    public partial class AudioRecordWin : Window
    {
        /// <summary>
        /// Receives the recognition result from Asr, or "" from the close button; it is invoked
        /// without a null check, so the caller must assign it before either path runs.
        /// </summary>
        public Action<string> M_Action_ReturnValue;
        /// <summary>
        /// 语音识别结果
        /// </summary>
        public string ASRResult { get; set; }
        /// <summary>
        /// 音频
        /// </summary>
        VolumeMonitor volumeMonitor1 = null;
        /// <summary>
        /// 刷新音量
        /// </summary>
        System.Windows.Forms.Timer timer1 = null;
        /// <summary>
        /// 存设备
        /// </summary>
        Dictionary<int, string> audioDevices = new Dictionary<int, string>();
        /// <summary>
        /// Filled by BeginMonitor with each monitored device mapped to 0, and emptied by both
        /// BeginMonitor and StopMonitor.
        /// </summary>
        Dictionary<MMDevice, int> deviceVolume = new Dictionary<MMDevice, int>();

        /// <summary>
        /// 录音对象
        /// </summary>
        private WaveIn waveSource = null;
        /// <summary>
        /// 数据写入录制类
        /// </summary>
        private WaveFileWriter writer = null;
        /// <summary>
        /// 音频存储路径
        /// </summary>
        string recordAudioFilePath = string.Empty;
        /// <summary>
        /// 录制时长控制
        /// </summary>
        Server.DelayDealServer delayDealServer = new Server.DelayDealServer();
        /// <summary>
        /// 录制标志
        /// </summary>
        bool isRecord = false;

        public AudioRecordWin()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 初始加载信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void Init()
        {
            BtnAudioRecord.IsEnabled = true;
            // Clearing first keeps Dictionary.Add in LoadAudioDevices from throwing on keys left
            // over from an earlier Init.
            audioDevices.Clear();
            // AudioVolumeMonitor has to run before LoadAudioDevices. Setting the combo box
            // selection raises combobox_SelectionChanged, which calls BeginMonitor and uses
            // volumeMonitor1. If volumeMonitor1 were still null, that call would throw into
            // BeginMonitor's empty catch and nothing would be monitored.
            AudioVolumeMonitor();
            LoadAudioDevices();
        }

        #region 检测语音设备与音量
        private void LoadAudioDevices()
        {
            try
            {
                combobox.Items.Clear();
                var enumerator = new MMDeviceEnumerator();
                // These Core Audio capture endpoints serve only as candidate display names; the
                // index used for recording comes from the WaveIn loop below.
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active).ToList();
                List<string> list = new List<string>();
                for (var i = 0; i < devices.Count; i++)
                {
                    list.Add(devices[i].FriendlyName);
                }
                for (int i = 0; i < WaveIn.DeviceCount; i++)
                {
                    ComboBoxItem cb = new ComboBoxItem();
                    string deviceName = WaveIn.GetCapabilities(i).ProductName.ToString();
                    // Each WaveIn product name is replaced by the first endpoint name that
                    // contains it, falling back to the product name itself. For example, product
                    // "Mic A" with endpoint "Mic A (USB)" is shown as "Mic A (USB)".
                    string tag = list.Find(x => x.Contains(deviceName)) ?? deviceName;
                    cb.Content = tag;
                    cb.Tag = tag;
                    combobox.Items.Add(cb);
                    // Keys are the WaveIn index plus one. Items are added in this loop's order, so
                    // combo box position p matches WaveIn device p and is looked up as
                    // audioDevices[p + 1] in BeginMonitor.
                    audioDevices.Add(i + 1, tag);
                }
                // A default selection is set only when Core Audio reports at least one active
                // capture endpoint. Each assignment raises combobox_SelectionChanged and so
                // restarts monitoring.
                if (devices.Count > 0)
                {
                    combobox.SelectedIndex = 0;
                    // 选择选项
                    foreach (ComboBoxItem item in combobox.Items)
                    {
                        // The first item whose text contains "麦克风" (microphone) is preferred over
                        // position 0.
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
        /// 声音管理类
        /// </summary>
        private void AudioVolumeMonitor()
        {
            // Each monitor tick drives the level bar through volumeMonitor1_OnTick; which devices
            // the monitor reads is set later by BeginMonitor.
            volumeMonitor1 = new VolumeMonitor();
            volumeMonitor1.ThresholdMaximum = 100;
            volumeMonitor1.ThresholdMinimum = 50;
            volumeMonitor1.UpdateInterval = 250;
            volumeMonitor1.OnTick += volumeMonitor1_OnTick;
        }

        /// <summary>
        /// 声音监测
        /// </summary>
        /// <param name="device"></param>
        /// <param name="volume"></param>
        private void volumeMonitor1_OnTick(MMDevice device, int volume)
        {
            // The reported volume is written into the bar unchanged, with no scaling.
            pb_device.Value = volume;
        }

        /// <summary>
        /// 根据选择的序号，得到音频设备名称
        /// </summary>
        /// <param name="index">设备序号</param>
        /// <returns></returns>
        private string GetDeviceString(int index)
        {
            // A missing key returns string.Empty instead of throwing, because the lookup exception
            // is caught.
            string device = string.Empty;
            try
            {
                device = audioDevices[index];
                return device;
            }
            catch
            {
                return device;
            }
        }
        /// <summary>
        /// 获取麦克风音量设置
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        private int GetDeviceVolumnValue(MMDevice device)
        {
            // Returns the value stored for device in deviceVolume, or 0 when the device has no
            // entry.
            int result = 0, item = 0;
            try
            {
                item = deviceVolume[device];
                result = int.Parse(item.ToString());
                return result;
            }
            catch
            {
                return result;
            }
        }

        public void BeginMonitor()
        {
            try
            {
                // The timer is paused while the device set changes and restarted afterwards; both
                // steps are skipped when it has not been created.
                if (timer1 != null)
                {
                    timer1.Stop();
                }

                // Monitoring is rebuilt on every call: all devices are dropped from the monitor
                // and from deviceVolume before the selected one is added again, so switching
                // devices drops the old one.
                this.volumeMonitor1.Devices.Clear();
                this.volumeMonitor1.RemoveAll();
                this.deviceVolume.Clear();
                this.deviceVolume.Keys.ToList().Clear();

                if (this.volumeMonitor1 != null && audioDevices.Count > 0)
                {
                    // Endpoints of both data flows are enumerated, and only those matching the
                    // selected capture device's name pass the check below.
                    List<MMDevice> devices = this.volumeMonitor1.GetDevices(DataFlow.All, DeviceState.Active);
                    foreach (MMDevice device in devices)
                    {
                        #region 只显示选中项
                        // No selection (-1) is treated as the first item. With SelectedIndex 0,
                        // GetDeviceString(1) returns the name stored for WaveIn device 0, and
                        // every active endpoint whose FriendlyName contains that name is added.
                        int index = combobox.SelectedIndex;
                        if (index == -1)
                        {
                            index = 0;
                        }
                        var tmpDevice = GetDeviceString(index + 1);
                        if (device.FriendlyName.Contains(tmpDevice))
                        {
                            this.volumeMonitor1.Add(device);
                            this.deviceVolume.Add(device, 0);
                        }
                        #endregion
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

        public void StopMonitor()
        {
            try
            {
                //音量监测清空
                this.deviceVolume.Clear();
                this.deviceVolume.Keys.ToList().Clear();
                if (this.volumeMonitor1 != null)
                {
                    // Each active endpoint is removed one by one, then RemoveAll clears whatever
                    // is left in the monitor.
                    List<MMDevice> devices = this.volumeMonitor1.GetDevices(DataFlow.All, DeviceState.Active);
                    foreach (MMDevice device in devices)
                    {
                        this.volumeMonitor1.Remove(device);
                    }
                    this.volumeMonitor1.RemoveAll();
                }

                if (timer1 != null)
                {
                    timer1.Stop();
                }
            }
            catch
            {

            }
        }
        #endregion

        /// <summary>
        /// 声音设备切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Fires both when the user picks a device and when LoadAudioDevices sets the default
            // selection.
            BeginMonitor();
        }

        /// <summary>
        /// 开始和停止录制声音按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnAudioRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both buttons share this handler and the sender's Name picks the action. A sender
                // that is not a PanelButton makes the cast null, and the resulting exception is
                // swallowed by the catch.
                var name = (sender as CustomControls.PanelButton).Name.ToString();
                if (name == "BtnAudioRecord")
                {
                    // A selection is required because CreateWaveInDevice uses SelectedIndex as the
                    // WaveIn device number.
                    if (combobox.SelectedIndex > -1)
                    {
                        StartRec();
                    }
                    else
                    {
                        MessageBox.Show("请先插入音频输入设备");
                    }
                }
                else
                {
                    BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                    BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                    // StopRec must finish before Asr: disposing the WaveFileWriter completes the
                    // WAV file, and Asr then reads that file from recordAudioFilePath.
                    StopRec();
                    #region 语音识别
                    Asr();
                    #endregion
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// 开始录制
        /// </summary>
        public void StartRec()
        {
            try
            {
                // Swapping the buttons and disabling the combo box keeps the device fixed during
                // recording. BtnDialogAudioOCRClose_Click treats a Collapsed BtnAudioRecord as the
                // sign that recording is in progress.
                BtnAudioRecord.Visibility = System.Windows.Visibility.Collapsed;
                BtnStop.Visibility = System.Windows.Visibility.Visible;
                combobox.IsEnabled = false;
                //初始化录音写入文件类
                string saveFileName = string.Format("{0:yyyMMddHHmmss}.wav", DateTime.Now);
                if (!Directory.Exists(Constant.recordAudioPath))
                {
                    Directory.CreateDirectory(Constant.recordAudioPath);
                }
                recordAudioFilePath = Path.Combine(Constant.recordAudioPath, saveFileName);
                // A new WaveIn is created only when none exists. StopRec and
                // waveSource_RecordingStopped both set waveSource to null, so each recording
                // normally gets a fresh device bound to the current selection.
                if (waveSource == null)
                    CreateWaveInDevice();
                // The writer takes the WaveIn format, so the file has the same 16000 Hz, 16-bit
                // mono layout as the captured buffers.
                writer = new WaveFileWriter(recordAudioFilePath, waveSource.WaveFormat);
                waveSource.StartRecording();
            }
            catch (Exception e)
            {
                // On failure a writer that was already opened is disposed, and the controls return
                // to their idle state with the 5-minute hint restored.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消");
                BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Content = "(一次录制最长时间为5分钟)";
            }
        }

        /// <summary>
        /// 停止录制
        /// </summary>
        public void StopRec()
        {
            try
            {
                BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Content = "(一次录制最长时间为5分钟)";
                // The field is read into a local because waveSource_RecordingStopped also disposes
                // waveSource and sets it to null.
                var source = waveSource;
                if (source != null)
                {
                    source.StopRecording();
                    source.Dispose();
                    waveSource = null;
                }
                // Both this method and waveSource_RecordingStopped null-check the writer and clear
                // it after disposing, so whichever runs second skips it.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            catch (Exception e)
            {
                LogHelper.Info("停止声音录制出现异常：" + e.Message);
            }
        }

        /// <summary>
        /// 可用的声音设备的读取
        /// </summary>
        private void CreateWaveInDevice()
        {
            //创建录制对象
            waveSource = new WaveIn();
            //设置录制为16KHz,16bit,单声道
            waveSource.WaveFormat = new WaveFormat(16000, 16, 1);
            //设置一个回调函数，用于处理录制到的数据
            waveSource.DeviceNumber = combobox.SelectedIndex;
            // DeviceNumber is the combo box position, which equals the WaveIn index because
            // LoadAudioDevices adds one item per WaveIn device in index order.
            waveSource.DataAvailable += waveSource_DataAvailable;
            // RecordingStopped releases the WaveIn and the writer and re-enables the combo box
            // however recording ended.
            waveSource.RecordingStopped += waveSource_RecordingStopped;
        }

        /// <summary>
        /// 处理录制到的音频数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                #region
                // Maxminute starts at 300 and is set below to 300 minus the elapsed whole seconds.
                int Maxminute = 300;

                if (writer != null)
                {
                    if (writer != null)
                    {
                        writer.Write(e.Buffer, 0, e.BytesRecorded);
                    }
                    if (writer != null)
                    {
                        // Elapsed whole seconds are bytes written divided by bytes per second. At
                        // 16000 Hz, 16-bit mono that is 32000 bytes per second, so 320000 bytes
                        // gives 10 seconds, a label of "00:00:10" and a Maxminute of 290.
                        var minute = (int)(writer.Length / writer.WaveFormat.AverageBytesPerSecond);
                        Maxminute = 300 - minute;
                        TimeSpan tsTemp = TimeSpan.FromSeconds(minute);
                        var time = tsTemp.ToString(@"hh\:mm\:ss");
                        // The label is updated through its Dispatcher, so the write works
                        // whichever thread raises DataAvailable.
                        this.labRecordTime.Dispatcher.Invoke(new System.Action(() =>
                        {
                            this.labRecordTime.Content = time;
                            this.labRecordTime.UpdateLayout();
                        }));
                    }
                    if (writer != null)
                    {
                        // Flushing after every buffer pushes recorded data to the file as it
                        // arrives.
                        writer.Flush();
                    }

                    // When the count reaches exactly 0, at 300 seconds, recording is stopped and
                    // sent for recognition; this is the 5-minute limit named in labRecordTime.
                    if (Maxminute == 0)
                    {
                        BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                        BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                        StopRec();
                        Asr();
                    }
                }
                #endregion
            }
            catch (Exception j)
            {
                // Any error while writing is logged and shown to the user, and the buttons and
                // combo box go back to their idle state.
                LogHelper.Info("声音录制过程中出现异常：" + j.Message);
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消");
                BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Content = "(一次录制最长时间为5分钟)";
            }
        }

        private void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
                // This handler repeats StopRec's cleanup, so the WaveIn and writer are released
                // even when StopRec did not run.
                if (waveSource != null)
                {
                    waveSource.Dispose();
                    waveSource = null;
                }
                combobox.IsEnabled = true;
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Info("停止声音录制出现异常：" + ex.Message);
                DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消");
                BtnAudioRecord.Visibility = System.Windows.Visibility.Visible;
                BtnStop.Visibility = System.Windows.Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Content = "(一次录制最长时间为5分钟)";
            }
        }

        /// <summary>
        /// 语音转换
        /// </summary>
        private void Asr()
        {
            // When Constant.isNetLink is not true, nothing is recognized, no result is returned
            // and the window stays open.
            if (Constant.isNetLink == true)
            {
                BtnAudioRecord.IsEnabled = false;
                AsrTishi.Content = "正在处理，请稍等......";
                Asring.Visibility = System.Windows.Visibility.Visible;

                // The completion callback is assigned before ConvertWavToMp3 is called, so it is
                // in place when the conversion reports back.
                BaduASRServer baduASRServer = new BaduASRServer();
                baduASRServer.M_Action_ConvertWavToMp3 = (returnStr) =>
                {
                    // The result is passed through Dispatcher.Invoke before any control is
                    // touched. It then hides the progress hint, re-enables recording, returns the
                    // text and closes the window.
                    this.Dispatcher.Invoke(new System.Action(() =>
                    {
                        this.Asring.Visibility = System.Windows.Visibility.Hidden;
                        this.BtnAudioRecord.IsEnabled = true;
                        this.M_Action_ReturnValue.Invoke(returnStr);
                        this.CloseWin();
                    }));
                };
                baduASRServer.ConvertWavToMp3(recordAudioFilePath);
            }
        }
        /// <summary>
        /// 关闭窗体也要停止录制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDialogAudioOCRClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A collapsed record button means recording is in progress, so closing is refused
                // and a hint is shown. delayDealServer's M_Action_Progress callback hides the hint
                // after DelayDeal(1800).
                if (BtnAudioRecord.Visibility == System.Windows.Visibility.Collapsed)
                {
                    AsrTishi.Content = "正在录制声音中，请先停止录制......";
                    Asring.Visibility = System.Windows.Visibility.Visible;
                    delayDealServer.DelayDeal(1800);
                    delayDealServer.M_Action_Progress = (isok) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            this.Asring.Visibility = System.Windows.Visibility.Hidden;
                        }));
                    };
                }
                else
                {
                    // When idle, monitoring stops, the caller receives "" and the window closes.
                    StopMonitor();
                    M_Action_ReturnValue.Invoke("");
                    this.CloseWin();
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 关闭窗体并垃圾回收
        /// </summary>
        private void CloseWin()
        {
            this.Close();
            GC.Collect();
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
    }
}
