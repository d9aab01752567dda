/*
 * Runs the board's toolbars: voice recording with speech-to-text, the text, picture and video item
 * tools, starting an OCR crop, exporting files, and second-screen display. A recording runs from
 * StartRec through WaveIn, which feeds waveSource_DataAvailable; that handler writes to writer and
 * counts down until StopRec, and the saved file then goes to a recognition server whose callback
 * appends text to richTxt. waveSource and writer are shared fields that StopRec, RecordingStopped
 * and the error paths each dispose and set to null. Short-lived hints are hidden by a callback
 * that designPanelServer.DelayDeal fires after a delay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SolreVia.Common;
using SolreVia.Common.DoubleScreen;
using SolreVia.CustomControls;
using SolreVia.Enum;
using SolreVia.Server;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ComboBox = System.Windows.Controls.ComboBox;
using Cursors = System.Windows.Input.Cursors;
using DataFormats = System.Windows.DataFormats;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;
using Screen = System.Windows.Forms.Screen;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Interop;
using SolreVia.UserControls;
using SolreVia.Common.MobileFileUpload;
using System.Windows.Documents;
using System.Windows.Ink;
using ComboBoxItem = System.Windows.Controls.ComboBoxItem;
using Path = System.IO.Path;
using Size = System.Windows.Size;
using Cursor = System.Windows.Input.Cursor;
using NAudio.Codecs;
using SolreVia.Model;

namespace SolreVia.UserControls
{
    /// <summary>
    /// DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading
    {
        #region 私有方法 

        //獲取音頻設備
        private string GetDeviceString(int index)
        {
            // Any failure, such as an index outside audioDevices, returns an empty string instead
            // of throwing.
            string str = string.Empty;
            try
            {
                str = audioDevices[index];
                return str;
            }
            catch
            {
                return str;
            }

        }

        //獲取設備音量
        private int GetDeviceVolumnValue(MMDevice device)
        {
            // Returns 0 when the device has no cached volume or reading it fails.
            int i=0;
            try
            {
                int value = deviceVolume[device];
                i = int.Parse(value.ToString());
                return i;
            }
            catch
            {
                return i;
            }
            
        }

        /// <summary>
        /// Empties the cached volumes, removes every active device from volumeMonitor1, clears the
        /// monitor and stops timer1. Exceptions are swallowed, so a partial stop is not reported.
        /// </summary>
        public void StopMonitor()
        {
            try
            {
                deviceVolume.Clear();
                deviceVolume.Keys.ToList().Clear();

                if (volumeMonitor1 != null)
                {
                    foreach (var definition in volumeMonitor1.GetDevices(DataFlow.All, DeviceState.Active))
                    {
                        volumeMonitor1.Remove(definition);
                    }
                    volumeMonitor1.RemoveAll();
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

        private void addOutput(string text)
        {

        }

        /// <summary>
        /// A different input device restarts volume monitoring through BeginMonitor.
        /// </summary>
        private void combobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            BeginMonitor();
        }

        /// <summary>
        /// Swaps Record for Stop and locks the device list while recording. Then it builds a file
        /// path from the current time, creates the input device if needed, opens a WaveFileWriter
        /// in the device's format and starts capturing.
        /// </summary>
        public void StartRec()
        {
            try
            {
                BtnAudioRecord.Visibility = Visibility.Collapsed;
                BtnStop.Visibility = Visibility.Visible;
                combobox.IsEnabled = false;

                // The file name is the current time to the second with a .wav extension, placed in
                // Constant.recordAudioPath, which is created if missing.
                string fileName = string.Format("{0:yyyMMddHHmmss}.wav", DateTime.Now);
                if (!Directory.Exists(Constant.recordAudioPath))
                {
                    Directory.CreateDirectory(Constant.recordAudioPath);
                }
                recordAudioFilePath = Path.Combine(Constant.recordAudioPath, fileName);
                // The device is created only when needed. StopRec and RecordingStopped set it to
                // null, so each new recording rebuilds it from the current combobox selection.
                if (waveSource == null)
                    CreateWaveInDevice();
                writer = new WaveFileWriter(recordAudioFilePath, waveSource.WaveFormat);
                waveSource.StartRecording();
            }
            catch (Exception)
            {
                // On failure, a writer that was already opened is disposed, and the buttons,
                // device list and time label go back to their idle state.
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                SolreVia.Common.DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消", null);
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    labRecordTime.Content = "(一次录制最长时间为60秒)";
                    labRecordTime.UpdateLayout();
                }));
            }
        }

        /// <summary>
        /// Restores the idle UI first, then stops and disposes the input device and the writer.
        /// Disposing the WaveFileWriter completes the WAV header before the file is sent for
        /// recognition.
        /// </summary>
        public void StopRec()
        {
            try
            {
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    labRecordTime.Content = "(一次录制最长时间为60秒)";
                    labRecordTime.UpdateLayout();
                }));
                if (waveSource != null)
                {
                    waveSource.StopRecording();
                    waveSource.Dispose();
                    waveSource = null;
                }
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Info("声音录制出现异常：" + ex.Message);
            }
        }

        private void CreateWaveInDevice()
        {
            // 16 kHz, 16-bit mono, so AverageBytesPerSecond = 16000 * 2 * 1 = 32000, the value the
            // countdown divides by. The device number is the combobox's selected index.
            waveSource = new WaveIn();
            waveSource.WaveFormat = new WaveFormat(16000, 16, 1);
            waveSource.DeviceNumber = combobox.SelectedIndex;
            waveSource.DataAvailable += waveSource_DataAvailable;
            waveSource.RecordingStopped += waveSource_RecordingStopped;
        }

        /// <summary>
        /// Called by WaveIn each time a buffer of captured audio is ready. It appends the buffer to
        /// the file, updates the countdown, and ends the recording at the limit.
        /// </summary>
        void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
            try
            {
                // Countdown: elapsed whole seconds = writer.Length / 32000. For example, 640000
                // bytes gives 20 seconds and shows 38. When elapsed reaches 58, second becomes 0
                // and the automatic stop below runs.
                int second = 58;
                if (writer != null)
                {
                    if (writer != null)
                    {
                        writer.Write(e.Buffer, 0, e.BytesRecorded);
                    }
                    if (writer != null)
                    {
                        int currentSecond = (int)(writer.Length / writer.WaveFormat.AverageBytesPerSecond);
                        second = 58 - currentSecond;
                        string time = "倒计时： " + second.ToString();
                        // Invoke blocks this capture callback until the label has been updated on
                        // the UI thread.
                        labRecordTime.Dispatcher.Invoke(new System.Action(() =>
                        {
                            labRecordTime.Content = time;
                            labRecordTime.UpdateLayout();
                        }));
                    }
                    if (writer != null)
                    {
                        writer.Flush();
                    }
                    if (second == 0)
                    {
                        // The automatic stop at the limit repeats the Stop button's flow: stop,
                        // then send the file for recognition if a network is present.
                        StopRec();
                        //5.0增加判断是否有否网络
                        if (Constant.isNetLink)
                        {
                            BtnAudioRecord.IsEnabled = false;
                            AsrTishi.Content = "正在识别语音，请稍等......";
                            Asring.Visibility = Visibility.Visible;
                            BaduASRServer _server = new BaduASRServer();
                            //获取百度语音识别后的字符串
                            _server.BaiduASR(recordAudioFilePath);

                            // The result is handled on the UI thread. Non-empty text containing
                            // the failure marker is shown in a dialog, any other non-empty text is
                            // appended to richTxt, and an empty result only re-enables the Record
                            // button.
                            _server.M_Action_BaiduAsrStr = (string returnStr) =>
                            {
                                this.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    Asring.Visibility = Visibility.Hidden;
                                    BtnAudioRecord.IsEnabled = true;
                                    if (returnStr != "")
                                    {
                                        if (returnStr.Contains("识别失败"))
                                        {
                                            SolreVia.Common.DialogHelper.ShowDialog(returnStr, "提示", true, false, "确定", "取消", null);
                                        }
                                        else
                                        {
                                            richTxt.AppendText(returnStr);
                                        }
                                    }
                                }));
                            };
                        }
                        else
                        {
                            // Without a network the recorded file is kept and a two-second-range
                            // hint is shown instead of recognition.
                            OptTiShi("没有检测到网络，无法语音识别文字");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any error while writing resets the UI to idle and tells the user to check the
                // input device. The writer and device are not disposed on this path.
                LogHelper.Info("声音录制过程中出现异常：" + ex.Message);
                SolreVia.Common.DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消", null);
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    labRecordTime.Content = "(一次录制最长时间为60秒)";
                    labRecordTime.UpdateLayout();
                }));
            }
        }

        /// <summary>
        /// Raised by WaveIn when capture ends. It disposes and nulls both the device and the
        /// writer, whichever path stopped the recording, and unlocks the device list.
        /// </summary>
        void waveSource_RecordingStopped(object sender, StoppedEventArgs e)
        {
            try
            {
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
            catch (System.Exception ex)
            {
                LogHelper.Info("停止声音录制出现异常：" + ex.Message);
                SolreVia.Common.DialogHelper.ShowDialog("声音录制出现异常，请检查声音输入设备是否可用", "提示", true, false, "确定", "取消", null);
                BtnAudioRecord.Visibility = Visibility.Visible;
                BtnStop.Visibility = Visibility.Collapsed;
                combobox.IsEnabled = true;
                labRecordTime.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    labRecordTime.Content = "(一次录制最长时间为60秒)";
                    labRecordTime.UpdateLayout();
                }));
            }
        }

        #endregion

        #region 事件
        //5.0新录音OCR关闭
        private void BtnDialogAudioOCRClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A collapsed Record button means a recording is running. In that case the dialog
                // stays open and a warning is shown, hidden again by the DelayDeal callback after
                // 2000 ms.
                if (BtnAudioRecord.Visibility == Visibility.Collapsed)
                {
                    AsrTishi.Content = "正在录制声音中，请先停止录制......";
                    Asring.Visibility = Visibility.Visible;
                    designPanelServer.DelayDeal(2000);
                    // M_Action_DelayDeal is a single slot on the shared designPanelServer, so each
                    // delayed hint that assigns it replaces the previous callback.
                    designPanelServer.M_Action_DelayDeal = (int returnStr) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Asring.Visibility = Visibility.Hidden;
                        }));
                    };
                }
                else
                {
                    // When not recording, the dialog closes only after StopMonitor has released
                    // the volume monitoring.
                    StopMonitor();
                    DialogAudioOCR.Visibility = Visibility.Hidden;
                    DesignShade.Visibility = Visibility.Hidden;
                }
            }
            catch
            {
            }
        }

        //录音开始
        private void BtnAudioRecord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Record and Stop share this handler and are told apart by the sender's name; any
                // other name counts as stop. A sender that is not a PanelButton gives null, and
                // the resulting exception is swallowed.
                if ((sender as PanelButton).Name == "BtnAudioRecord")
                {
                    // SelectedIndex -1 means no input device is selected, so recording is refused
                    // with a dialog.
                    if (combobox.SelectedIndex > -1)
                    {
                        StartRec();
                    }
                    else
                    {
                        SolreVia.Common.DialogHelper.ShowDialog("请先插入音频输入设备", "提示", true, false, "确定", "取消", null);
                    }
                }
                else
                {
                    // Manual stop: the file is finished before recognition starts, because StopRec
                    // disposes the writer first.
                    StopRec();
                    //5.0增加判断是否有否网络
                    if (Constant.isNetLink)
                    {
                        BtnAudioRecord.IsEnabled = false;
                        AsrTishi.Content = "正在识别语音，请稍等......";
                        Asring.Visibility = Visibility.Visible;
                        BaduASRServer _server = new BaduASRServer();
                        //获取百度语音识别后的字符串
                        _server.BaiduASR(recordAudioFilePath);
                        _server.M_Action_BaiduAsrStr = (string returnStr) =>
                        {
                            // Unlike the automatic path, this result callback is queued with
                            // BeginInvoke and does not block the caller.
                            this.Dispatcher.BeginInvoke(new System.Action(() =>
                            {
                                Asring.Visibility = Visibility.Hidden;
                                BtnAudioRecord.IsEnabled = true;
                                if (returnStr != "")
                                {
                                    if (returnStr.Contains("识别失败"))
                                    {
                                        SolreVia.Common.DialogHelper.ShowDialog(returnStr, "提示", true, false, "确定", "取消", null);
                                    }
                                    else
                                    {
                                        richTxt.AppendText(returnStr);
                                    }
                                }
                            }));
                        };
                    }
                    else
                    {
                        OptTiShi("没有检测到网络，无法语音识别文字");
                    }
                }
            }
            catch
            {
            }
        }

        //添加到板书
        private void BtnAddTextToBord_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same guard as the close button: while recording, adding text is refused and a
                // warning is shown for 2000 ms.
                if (BtnAudioRecord.Visibility == Visibility.Collapsed)
                {
                    AsrTishi.Content = "正在录制声音中，请先停止录制......";
                    Asring.Visibility = Visibility.Visible;
                    designPanelServer.DelayDeal(2000);
                    designPanelServer.M_Action_DelayDeal = (int returnStr) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Asring.Visibility = Visibility.Hidden;
                        }));
                    };
                }
                else
                {
                    // Closes the dialog, then turns the whole recognised text into one text item
                    // through the canvas with the values 200 and 60. richTxt is cleared afterwards
                    // in either case.
                    StopMonitor();
                    DialogAudioOCR.Visibility = Visibility.Hidden;
                    DesignShade.Visibility = Visibility.Hidden;
                    TextRange textRange = new TextRange(richTxt.Document.ContentStart, richTxt.Document.ContentEnd);
                    if (!string.IsNullOrEmpty(textRange.Text))
                    {
                        ink.CreateText(textRange.Text, 200, 60);
                    }
                    richTxt.Document.Blocks.Clear();
                }
            }
            catch
            {
            }
        }
        #endregion

        #region 文字工具条
        //选择字体
        private void comboboxFontFamily_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first selected text item changes. With no text item selected, changing the
            // font list has no effect on the board.
            if (ink.SelectedTextItems.Count() != 0)
            {
                TextItem textItem = ink.SelectedTextItems.First();
                textItem.ItemFontFamily = new FontFamily(comboboxFontFamily.SelectedItem.ToString());
                textItem.UpdateText();
            }
        }

        //选择字体大小
        private void comboboxFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ink.SelectedTextItems.Count() != 0)
            {
                TextItem textItem = ink.SelectedTextItems.First();
                // The font size list items must parse as whole numbers, because int.Parse throws
                // on anything else.
                textItem.ItemFontSize = int.Parse(comboboxFontSize.SelectedItem.ToString());
                textItem.UpdateText();
            }
        }

        //选择字体颜色
        private void fontColorPanel_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's name picks one of five brushes and marks only that colour
            // button selected. The button marks change even when no text item is selected, and an
            // unknown name changes nothing.
            TextItem textItem = null;
            if (ink.SelectedTextItems.Count() != 0)
            {
                textItem = ink.SelectedTextItems.First();
            }
            var name = (e.OriginalSource as System.Windows.Controls.Button);
            if (name == null)
            {
                return;
            }
            try
            {
                switch (name.Name)
                {
                    case "black":
                        black.IsSelect = true;
                        white.IsSelect = false;
                        red.IsSelect = false;
                        green.IsSelect = false;
                        blue.IsSelect = false;
                        if (textItem != null)
                        {
                            textItem.ItemForeground = System.Windows.Media.Brushes.Black;
                        }
                        break;
                    case "white":
                        black.IsSelect = false;
                        white.IsSelect = true;
                        red.IsSelect = false;
                        green.IsSelect = false;
                        blue.IsSelect = false;
                        if (textItem != null)
                        {
                            textItem.ItemForeground = System.Windows.Media.Brushes.White;
                        }
                        break;
                    case "red":
                        black.IsSelect = false;
                        white.IsSelect = false;
                        red.IsSelect = true;
                        green.IsSelect = false;
                        blue.IsSelect = false;
                        if (textItem != null)
                        {
                            textItem.ItemForeground = System.Windows.Media.Brushes.Red;
                        }
                        break;
                    case "green":
                        black.IsSelect = false;
                        white.IsSelect = false;
                        red.IsSelect = false;
                        green.IsSelect = true;
                        blue.IsSelect = false;
                        if (textItem != null)
                        {
                            textItem.ItemForeground = System.Windows.Media.Brushes.Green;
                        }
                        break;
                    case "blue":
                        black.IsSelect = false;
                        white.IsSelect = false;
                        red.IsSelect = false;
                        green.IsSelect = false;
                        blue.IsSelect = true;
                        if (textItem != null)
                        {
                            textItem.ItemForeground = System.Windows.Media.Brushes.Blue;
                        }
                        break;
                }
                // UpdateText is called once after the brush change so the item redraws with the
                // new foreground.
                if (textItem != null)
                {
                    textItem.UpdateText();
                }
            }
            catch (Exception exception)
            {

            }
        }

        //删除文字
        private void BtnDeleteText_Click(object sender, RoutedEventArgs e)
        {
            //遍历画布上所有text类型的控件
            foreach (var selectedTextItem in ink.SelectedTextItems.ToList())
            {
                //删除文字
                ink.Children.Remove(selectedTextItem);
                // The selection is snapshotted with ToList before removal, and the two canvases
                // are resynced after each removed text item.
                SetTwoInkSameXmlData();
            }
            // Hides the text option panel and the font toolbar after deletion.
            TxtOpt.Visibility = Visibility.Hidden;
            FontStyleTool.Visibility = Visibility.Hidden;

        }

        //复制文本框内容
        private void BtnCopyText_Click(object sender, RoutedEventArgs e)
        {
            var f = ink.SelectedTextItems.ToList();
            if (f.Count > 0)
            {
                // Joins the text of every selected item with newlines; two items "a" and "b" give
                // "a\r\nb". With no item selected the clipboard is left unchanged.
                System.Windows.Forms.Clipboard.SetText(string.Join(Environment.NewLine, f.Select(item => item.TextContent)));
            }
        }
        #endregion

        #region 图片工具
        /// <summary>
        /// 点击图片OCR
        /// </summary>
        private void PicOCRButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With an empty login list, OCR does not start; the login request is raised with
                // true and "PicOCRButton".
                if (Constant.Login_UserList.Count == 0)
                {
                    M_Action_OpenUserLogin(true, "PicOCRButton");
                    return;
                }
                else
                {
                    ClickPicOCRButton();
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// With a picture selected, opens the OCR crop overlay much like BtnSizeMin_Click, but the
        /// overlay is unrotated, the selection starts empty and the OCR button styles are used.
        /// With no picture selected, it shows the OCR tip for 2800 ms.
        /// </summary>
        public void ClickPicOCRButton()
        {
            {
                DesignerItem item = null;
                var list = ink.SelectedItems.ToList();
                if (list.Count > 0)
                {
                    item = list[0];
                }
                if (item != null)
                {
                    M_Action_CropImage(ActionMessage.HidenToolbar); //截图前隐藏工具栏

                    mengban.Visibility = Visibility.Visible;
                    mengban.Width = Constant.realFullScreenWidth;
                    mengban.Height = Constant.realFullScreenHeight + 50;
                    Canvas.SetLeft(mengban, 0);
                    Canvas.SetTop(mengban, 0);

                    // The image is opened only to read its pixel size and is disposed before
                    // imgOcrCrop loads the same file.
                    Image imgSource = Image.FromFile(item.ImgSourcePath);
                    var path = item.ImgSourcePath;


                    int widthNew = imgSource.Width;
                    int heightNew = imgSource.Height;
                    imgSource.Dispose();


                    double leftnew = 0;
                    double topnew = 0;

                    // Same clamping as the picture crop: height first, then width, so the result
                    // fits both Constant.imgMaxHeight and Constant.imgMaxWidth.
                    if (heightNew > Constant.imgMaxHeight)
                    {
                        widthNew = Constant.imgMaxHeight * widthNew / heightNew;
                        heightNew = Constant.imgMaxHeight;
                    }
                    if (widthNew > Constant.imgMaxWidth)
                    {
                        heightNew = Constant.imgMaxWidth * heightNew / widthNew;
                        widthNew = Constant.imgMaxWidth;
                    }
                    //5.02改
                    leftnew = (Constant.realFullScreenWidth - widthNew) / 2;
                    topnew = (Constant.realFullScreenHeight - heightNew) / 2;

                    imgOcrCrop.Visibility = Visibility.Visible;
                    imgOcrCrop.Width = widthNew;
                    imgOcrCrop.Height = heightNew;
                    tishi.Visibility = Visibility.Visible;
                    tishi.Text = "请在图片上框选识别区域";
                    Canvas.SetLeft(imgOcrCrop, leftnew);
                    Canvas.SetTop(imgOcrCrop, topnew);
                    if (ConvertObject(item) != null)
                    {
                        var angle = ConvertObject(item).Angle;
                    }
                    // A zero rotation is applied, so the OCR overlay shows the source image
                    // unrotated whatever the item's angle on the board.
                    var trangroup = new TransformGroup();
                    var rotate = new RotateTransform(0);
                    trangroup.Children.Add(rotate);

                    imgOcrCrop.RenderTransformOrigin = new Point(0.5, 0.5);
                    imgOcrCrop.RenderTransform = trangroup;
                    imgOcrCrop.SetImage(item.ImgSourcePath);

                    //添加机切面板确认和取消按钮
                    if (imgOcrCrop.CroppingAdorner != null)
                    {
                        //添加确认按钮
                        PanelButton btnOk = new PanelButton();
                        // Confirm goes to Btn1_Click and cancel to btn4_Click; both are added
                        // hidden rather than collapsed, unlike the picture crop buttons.
                        btnOk.Click += new RoutedEventHandler(Btn1_Click);
                        btnOk.Name = "btnOk";
                        btnOk.Style = this.Resources["OcrOkButtonStyle"] as System.Windows.Style;
                        //添加取消按钮
                        PanelButton btnCannel = new PanelButton();
                        btnCannel.Click += new RoutedEventHandler(btn4_Click);
                        btnCannel.Name = "btnCannel";
                        btnCannel.Style = this.Resources["OcrCannelButtonStyle"] as System.Windows.Style;
                        btnOk.Visibility = Visibility.Hidden;
                        btnCannel.Visibility = Visibility.Hidden;
                        imgOcrCrop.CroppingAdorner.AddControl(btnOk);
                        imgOcrCrop.CroppingAdorner.AddControl(btnCannel);
                    }
                    // Rect.Empty starts the OCR crop with no preselected area.
                    imgOcrCrop.UpdateRectangle(Rect.Empty);


                }
                else
                {
                    OcrToop.Visibility = Visibility.Visible;
                    // designPanelServer is created on first use, because this path and OptTiShi
                    // can run before anything else has created it.
                    if (designPanelServer == null)
                    {
                        designPanelServer = new DesigenPanelServer();
                    }
                    designPanelServer.DelayDeal(2800);
                    designPanelServer.M_Action_DelayDeal = (int currentValue) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OcrToop.Visibility = Visibility.Hidden;
                        }));
                    };
                }
            }
        }

        #endregion

        #region 视频工具条
        /// <summary>
        /// 视频删除
        /// </summary>
        private void BtnMediaDelete_Click(object sender, RoutedEventArgs e)
        {
            //遍历画布上所有视频控件
            foreach (var selectedVideoItem in ink.SelectedVideoItems.ToList())
            {
                // Each selected video removes itself, and the two canvases are resynced after each
                // removal.
                selectedVideoItem.Remove();
                SetTwoInkSameXmlData();
            }
            MediaOpt.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 视频旋转
        /// </summary>
        private void BtnMediaDelete_Click1(object sender, RoutedEventArgs e)
        {
            //遍历画布上所有视频控件
            foreach (var selectedVideoItem in ink.SelectedVideoItems.ToList())
            {
                var me = selectedVideoItem.Content as MediaElement;

                var trangroup = new TransformGroup();
                var rotate = new RotateTransform();
                // The MediaElement's Tag keeps the total angle, starting at 0 and growing by 90
                // per click (90, 180, 270, 360, ...) without wrapping. The rotation uses
                // LayoutTransform, so layout uses the turned bounds. Content that is not a
                // MediaElement makes this throw.
                var angle = 0;
                if (me.Tag == null)
                {
                    me.Tag = 0;
                }
                angle = (int)me.Tag;
                angle = angle + 90;
                rotate.Angle = angle;
                trangroup.Children.Add(rotate);
                me.Tag = angle;
                me.LayoutTransform = trangroup;
            }
        }


        //导出视频
        private void BtnMediaOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the last selected video's path is kept. With none selected, the path stays
                // empty and the dialog opens with an empty name and filter.
                string mediaPath = string.Empty;
                //遍历画布上所有视频控件
                foreach (var selectedVideoItem in ink.SelectedVideoItems.ToList())
                {
                    mediaPath = selectedVideoItem.VideoSourcePath;
                }
                //获取源文件的扩展名
                string fileExtension = System.IO.Path.GetExtension(mediaPath);
                string filename = System.IO.Path.GetFileName(mediaPath);
                // Configure save file dialog box
                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = filename;// Default file name
                dlg.DefaultExt = fileExtension; // Default file extension
                // For ".mp4" the filter becomes "(.mp4)|*.mp4", so the dialog offers only the
                // source's own extension.
                dlg.Filter = "(" + fileExtension + ")|*" + fileExtension; // Filter files by extension
                var initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.InitialDirectory = initialDirectory;
                // Show save file dialog box
                bool? result = dlg.ShowDialog();
                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    string savePath = dlg.FileName;
                    // The copy runs through DealBigFileServer, and its completion callback shows a
                    // success or failure hint on the UI thread.
                    DealBigFileServer _server = new DealBigFileServer();
                    _server.Copy(mediaPath, savePath);
                    _server.M_Action_CopyFile = (bool isOk, string msg) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            if (isOk)
                            {
                                OptTiShi("导出成功");
                            }
                            else
                            {
                                OptTiShi("导出失败");
                            }
                        }));
                    };
                }

            }
            catch
            {
            }
        }
        /// <summary>
        /// Shows msg in the hint dialog and hides it after 2400 ms through the shared
        /// designPanelServer, which is created here if needed.
        /// </summary>
        public void OptTiShi(string msg)
        {
            tishilable.Content = msg;
            TishiDig.Visibility = Visibility.Visible;
            if (designPanelServer == null)
            {
                designPanelServer = new DesigenPanelServer();
            }
            designPanelServer.DelayDeal(2400);
            designPanelServer.M_Action_DelayDeal = (int currentValue) =>
            {
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    TishiDig.Visibility = Visibility.Hidden;
                }));
            };
        }
        //关闭提示窗口
        private void tishiClose_Click(object sender, RoutedEventArgs e)
        {
            // Hides the hint at once; the pending DelayDeal callback later sets the same Hidden
            // state again, which is harmless.
            TishiDig.Visibility = Visibility.Hidden;
        }
        #endregion

        #region 图片工具条
        /// <summary>
        /// 图片导出
        /// </summary>
        private void BtnImgOut_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exports the edited image (ImgEditPath) of the last selected picture; with none
                // selected the path stays empty, as in the video export.
                string imgPath = string.Empty;
                //遍历画布上所有图片控件
                foreach (var selectedImageItem in ink.SelectedItems.ToList())
                {
                    imgPath = selectedImageItem.ImgEditPath;
                }
                //获取源文件的扩展名
                string fileExtension = System.IO.Path.GetExtension(imgPath);
                string filename = System.IO.Path.GetFileName(imgPath);
                // Configure save file dialog box
                var dlg = new Microsoft.Win32.SaveFileDialog();
                dlg.FileName = filename;// Default file name
                dlg.DefaultExt = fileExtension; // Default file extension
                dlg.Filter = "(" + fileExtension + ")|*" + fileExtension; // Filter files by extension
                var initialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dlg.InitialDirectory = initialDirectory;
                // Show save file dialog box
                bool? result = dlg.ShowDialog();
                // Process save file dialog box results
                if (result == true)
                {
                    // Save document
                    string savePath = dlg.FileName;
                    // Copies through DealBigFileServer, and the callback shows "导出成功" or "导出失败" on
                    // the UI thread.
                    DealBigFileServer _server = new DealBigFileServer();
                    _server.Copy(imgPath, savePath);
                    _server.M_Action_CopyFile = (bool isOk, string msg) =>
                    {
                        this.Dispatcher.Invoke(new System.Action(() =>
                        {
                            if (isOk)
                            {
                                OptTiShi("导出成功");
                            }
                            else
                            {
                                OptTiShi("导出失败");
                            }
                        }));
                    };
                }

            }
            catch
            {
            }
        }
        #endregion

        #region 双屏展示
        private void BtnShowToExtendScreen_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // When extend mode is off: with fewer than two screens, M_Action_SetExtendScreen(true)
            // is raised if set; with two or more, extend mode is turned on. When it is on: both
            // buttons are reset, the mode Tag goes back to 0, and any second-screen window is
            // closed.
            if (BtnShowToExtendScreen.IsSelect == false)
            {
                Constant.isTwoScreen = DoubleScreenHelper.GetIsMultiScreen();
                if (Screen.AllScreens.Count() < 2)
                {
                    if (M_Action_SetExtendScreen != null)
                    {
                        M_Action_SetExtendScreen(true);
                    }
                }
                else
                {
                    ShowExtendScreenBorder();
                }
            }
            else
            {
                BtnShowToExtendScreen.IsSelect = false;
                BtnExtendScreenShowModel.Tag = 0;
                BtnExtendScreenShowModel.IsSelect = false;
                BtnExtendScreenShowModel.Visibility = Visibility.Collapsed;
                if (Constant.wSecondPreScreen != null)
                {
                    Constant.wSecondPreScreen.Close();
                    Constant.wSecondPreScreen = null;
                }
            }
        }

        public void ShowExtendScreenBorder()
        {
            // Turns extend mode on with Tag 0 (next-page mode) and then triggers the add-page and
            // show-next-screen handlers with null sender and event args, so those handlers must
            // not read either argument.
            BtnShowToExtendScreen.IsSelect = true;
            BtnExtendScreenShowModel.Tag = 0;
            BtnExtendScreenShowModel.IsSelect = true;
            BtnExtendScreenShowModel.Visibility = Visibility.Visible;
            AddPageButton_PreviewMouseUp(null, null);
            ShowSecondNextScreenButton_PreviewMouseUp(null, null);
        }

        private void BtnExtendScreenShowModel_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tag is set as an int but compared through ToString. Tag 0 switches to same-content
            // display and sets Tag to 1; Tag 1 switches back to the next-page display and sets Tag
            // to 0.
            if (BtnExtendScreenShowModel.Tag.ToString() == "0")
            {
                BtnExtendScreenShowModel.Tag = 1;
                ShowSecondSameScreenButton_PreviewMouseUp(null, null);
            }
            else
            {
                BtnExtendScreenShowModel.Tag = 0;
                ShowSecondNextScreenButton_PreviewMouseUp(null, null);
            }
        }

        //展示在第2屏
        private void ShowSecondNextScreenButton_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Showing needs at least two screens and a current page other than 1; when _totalPage
            // or _curPage is 1, a dialog is shown instead. With fewer than two screens the click
            // does nothing.
            if (ShowSecondNextScreenButton.IsSelect == false)
            {
                Constant.isTwoScreen = DoubleScreenHelper.GetIsMultiScreen();
                if (Screen.AllScreens.Count() >= 2)
                {
                    if (_totalPage == 1 || _curPage == 1)
                    {
                        SolreVia.Common.DialogHelper.ShowDialog("当前已经是第1页了", "提示", true, false, "确定", "取消", null);
                    }
                    else
                    {
                        Constant.IsShowSameContent = false;
                        ShowSecondNextScreenButton.IsSelect = true;
                        ShowSecondScreen();
                    }
                }
            }
            else
            {
                // When already showing, the click clears the window's items, closes it, releases
                // the reference and forces a garbage collection before deselecting the button.
                if (Constant.wSecondPreScreen != null)
                {
                    Constant.wSecondPreScreen.RemoveItem();
                    Constant.wSecondPreScreen.Close();
                    Constant.wSecondPreScreen = null;
                    GC.Collect();
                }
                ShowSecondNextScreenButton.IsSelect = false;
            }
        }

        //同屏展示
        private void ShowSecondSameScreenButton_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Three cases. If next-page display is on, it switches to same-content. Else, if
            // same-content is on, it turns it off and closes the window. Else, it turns
            // same-content on. screenimg.Tag is 2 while same-content is on and 0 after it is
            // turned off.
            if (ShowSecondNextScreenButton.IsSelect == true)
            {
                ShowSecondSameScreenButton.IsSelect = true;
                screenimg.Tag = 2;
                Constant.IsShowSameContent = true;
                ShowSecondNextScreenButton.IsSelect = false;
                ShowSecondScreen();
            }
            else if (ShowSecondSameScreenButton.IsSelect == true)
            {
                if (Constant.wSecondPreScreen != null)
                {
                    Constant.wSecondPreScreen.Close();
                    Constant.wSecondPreScreen = null;
                }
                ShowSecondSameScreenButton.IsSelect = false;
                Constant.IsShowSameContent = false;
                screenimg.Tag = 0;
            }
            else
            {
                ShowSecondSameScreenButton.IsSelect = true;
                screenimg.Tag = 2;
                Constant.IsShowSameContent = true;
                ShowSecondScreen();
            }
        }


        #endregion
    }
}
