using Common.CefSharp;
using Common.Model;
using CommonLibrary;
using CommonLibrary.Course;
using CommonLibrary.CustomWindows;
using DoubleScreenTransferModel.ShowBoardModel;
using DoubleScreenTransferModel.Whiteboard;
using MicroLecturerLive.Models;
using MicroLecturerLive.IServices;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SolreVia.Common.MobileFileUpload;
using SolreVia.Enum;
using SolreVia.Extensions;
using SolreVia.Library.Model;
using SolreVia.Library.Model.Template;
using SolreVia.Library.Model.VectorPointModel;
using SolreVia.Library.Utils;
using SolreVia.Properties;
using SolreVia.Utils;
using Button = System.Windows.Controls.Button;
using MicroLecturerLive.Common;
using RalneNix;
using MicroLecturerLive.Common.Model.Response;

namespace SolreVia.UserControls
{
    /// <summary>
    ///     DesigenPanelControl.xaml 的交互逻辑
    /// </summary>
    public partial class DesigenPanelControl : UserControl, IShowDownloadLoading, System.Windows.Markup.IComponentConnector
    {
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
                this.userControl = ((SolreVia.UserControls.DesigenPanelControl)(target));
                return;
            case 2:
                this.designCanvas = ((System.Windows.Controls.Canvas)(target));
                return;
            case 3:
                this.grd = ((System.Windows.Controls.Grid)(target));
                return;
            case 4:
                this.gridCanvas = ((System.Windows.Controls.Grid)(target));
                return;
            case 5:
                this.painterCanvas = ((System.Windows.Controls.Canvas)(target));
                return;
            case 6:
                this.ink = ((SolreVia.CustomControls.DesignerCanvas)(target));
                return;
            case 7:
                this.TxtOpt = ((System.Windows.Controls.Grid)(target));
                return;
            case 8:
                this.BtnTxtCopy = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 9:
                this.BtnTxtDelete = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 10:
                this.MediaOpt = ((System.Windows.Controls.Grid)(target));
                return;
            case 11:
                this.BtnMediaOut = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 12:
                this.BtnMediaDelete = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 13:
                this.BrdInkPanel = ((System.Windows.Controls.Grid)(target));
                return;
            case 14:
                this.BtnOCR = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 15:
                this.BtnSizeMin = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 16:
                this.BtnImgOut = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 17:
                this.BtnDelete = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 18:
                this.btnLightSet = ((System.Windows.Controls.Grid)(target));
                return;
            case 19:
                this.picSlider = ((System.Windows.Controls.Slider)(target));
                this.picSlider.PreviewMouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.picSlider_PreviewMouseLeftButtonUp);
                return;
            case 20:
                this.BtnImgSetOK = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 21:
                this.btnImgSetCancel = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 22:
                this.SaveBoardAndUpload = ((System.Windows.Controls.Grid)(target));
                return;
            case 23:
                this.CourseName = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 24:
                this.ChapterName = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 25:
                this.SaveProgress = ((System.Windows.Controls.ProgressBar)(target));
                return;
            case 26:
                this.SaveOkImg = ((System.Windows.Controls.Grid)(target));
                return;
            case 27:
                this.SaveText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 28:
                this.saveOkToolTip = ((System.Windows.Controls.Grid)(target));
                return;
            case 29:
                this.saveToolTipText = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 30:
                this.busyBox = ((SolreVia.CustomControls.BusyBox)(target));
                return;
            case 31:
                this.TitleBar = ((System.Windows.Controls.Border)(target));
                this.TitleBar.MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.TitleBar_MouseDown);
                this.TitleBar.MouseMove += new System.Windows.Input.MouseEventHandler(this.TitleBar_MouseMove);
                this.TitleBar.MouseUp += new System.Windows.Input.MouseButtonEventHandler(this.TitleBar_MouseUp);
                this.TitleBar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.TitleBar_MouseLeftButtonDown);
                this.TitleBar.MouseLeftButtonUp += new System.Windows.Input.MouseButtonEventHandler(this.TitleBar_MouseLeftButtonUp);
                return;
            case 32:
                this.toolbar = ((System.Windows.Controls.DockPanel)(target));
                return;
            case 33:
                this.StackPanelTool3 = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 34:
                this.BtnMin = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 35:
                this.BtnMax = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 36:
                this.BtnClose = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 37:
                this.StackPanelTool = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 38:
                this.Btn_OpenCourse = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 39:
                this.BtnPhoneLineWhitebord = ((System.Windows.Controls.Button)(target));
                return;
            case 40:
                this.cameraChaptureButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 41:
                this.PicOCRButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 42:
                this.AudioOCRButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 43:
                this.CourseNameTitle = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 44:
                this.txtKnowledgeName = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 45:
                this.StackPanelTool2 = ((System.Windows.Controls.StackPanel)(target));
                return;
            case 46:
                this.BtnShowToExtendScreen = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 47:
                this.BtnExtendScreenShowModel = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 48:
                this.ShowSecondNextScreenButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 49:
                this.PrivousButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 50:
                this.PageTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 51:
                this.NextButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 52:
                this.AddPageButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 53:
                this.ShowSecondNextScreenButton2 = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 54:
                this.screenimg = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 55:
                this.ShowSecondSameScreenButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 56:
                this.saveButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 57:
                this.backgroundcolorButton = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 58:
                this.btnCourseQA = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 59:
                this.btnCourseTest = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 60:
                this.PopBlackgroundStyle = ((System.Windows.Controls.Primitives.Popup)(target));
                return;
            case 61:
                this.backgroundcolor1 = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 62:
                this.backgroundcolor2 = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 63:
                this.backgroundcolor3 = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 64:
                this.DesignShade = ((System.Windows.Controls.Border)(target));
                return;
            case 65:
                this.DialogSaveFile = ((System.Windows.Controls.Grid)(target));
                return;
            case 66:
                this.DialogSaveFileClose = ((System.Windows.Controls.Button)(target));
                this.DialogSaveFileClose.Click += new System.Windows.RoutedEventHandler(this.DialogSaveFileClose_Click);
                return;
            case 67:
                this.TxtSaveFileName = ((System.Windows.Controls.TextBox)(target));
                this.TxtSaveFileName.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TxtBox_TextChanged);
                return;
            case 68:
                this.TxtSaveFilePath = ((System.Windows.Controls.TextBox)(target));
                return;
            case 69:
                this.BtnBrower = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 70:
                this.BtnSaveOk = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 71:
                this.BtnSaveCancel = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 72:
                this.DialogAudioOCR = ((System.Windows.Controls.Grid)(target));
                return;
            case 73:
                this.combobox = ((System.Windows.Controls.ComboBox)(target));
                this.combobox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.combobox_SelectionChanged);
                return;
            case 74:
                this.pb_device = ((System.Windows.Controls.ProgressBar)(target));
                return;
            case 75:
                this.BtnDialogAudioOCRClose = ((System.Windows.Controls.Button)(target));
                this.BtnDialogAudioOCRClose.Click += new System.Windows.RoutedEventHandler(this.BtnDialogAudioOCRClose_Click);
                return;
            case 76:
                this.richTxt = ((System.Windows.Controls.RichTextBox)(target));
                return;
            case 77:
                this.BtnAudioRecord = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 78:
                this.BtnStop = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 79:
                this.labRecordTime = ((System.Windows.Controls.Label)(target));
                return;
            case 80:
                this.BtnAddTextToBord = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 81:
                this.Asring = ((System.Windows.Controls.Grid)(target));
                return;
            case 82:
                this.AsrTishi = ((System.Windows.Controls.Label)(target));
                return;
            case 83:
                this.FontStyleTool = ((System.Windows.Controls.Grid)(target));
                return;
            case 84:
                this.fontColorPanel = ((System.Windows.Controls.StackPanel)(target));
                this.fontColorPanel.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new System.Windows.RoutedEventHandler(this.fontColorPanel_OnClick));
                return;
            case 85:
                this.comboboxFontFamily = ((System.Windows.Controls.ComboBox)(target));
                this.comboboxFontFamily.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboboxFontFamily_SelectionChanged);
                return;
            case 86:
                this.comboboxFontSize = ((System.Windows.Controls.ComboBox)(target));
                this.comboboxFontSize.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.comboboxFontSize_SelectionChanged);
                return;
            case 87:
                this.black = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 88:
                this.white = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 89:
                this.red = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 90:
                this.green = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 91:
                this.blue = ((SolreVia.CustomControls.PanelButton)(target));
                return;
            case 92:
                this.OcrToop = ((System.Windows.Controls.Grid)(target));
                return;
            case 93:
                this.BrdInkPanel2 = ((System.Windows.Controls.Border)(target));
                return;
            case 94:
                this.btnLightSet2 = ((System.Windows.Controls.Border)(target));
                return;
            case 95:
                this.mengban = ((System.Windows.Controls.Border)(target));
                return;
            case 96:
                this.tishi = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 97:
                this.btnMenbanClose = ((System.Windows.Controls.Button)(target));
                this.btnMenbanClose.Click += new System.Windows.RoutedEventHandler(this.btn4_Click);
                return;
            case 98:
                this.imgCrop = ((ImgCropControl)(target));
                return;
            case 99:
                this.imgOcrCrop = ((ImgCropControl)(target));
                return;
            case 100:
                this.OCRTishiDig = ((System.Windows.Controls.Grid)(target));
                return;
            case 101:
                this.OCRtishilable = ((System.Windows.Controls.Label)(target));
                return;
            case 102:
                this.TishiDig = ((System.Windows.Controls.Grid)(target));
                return;
            case 103:
                this.tishilable = ((System.Windows.Controls.Label)(target));
                return;
            case 104:
                this.DownloadLoading = ((CommonLibrary.CustomControls.Loading.LoadingControl)(target));
                return;
            }
            this._contentLoaded = true;
        }

        private void OpenUploadAndLocalSaveDialog()
        {
            ShowUploadAndLocalSaveDialog(false, true);
        }

        private sealed class MediaInsertContext
        {
            internal void InsertMedia()
            {
                try
                {
                    if (sourceType == 1)
                    {
                        int imgWidth = 0;
                        int imgHeight = 0;
                        double imgLeft = 0.0;
                        double imgTop = 0.0;
                        BitmapImage bitmapImage = SolreVia.Common.IOHelper.GetBitmapImage(filePath);
                        imgWidth = (int)bitmapImage.Width;
                        imgHeight = (int)bitmapImage.Height;
                        global::Common.CommonLibrary.ImageConverter.CalcThumbnailSize(ref imgWidth, ref imgHeight, Constant.imgMaxWidth, Constant.imgMaxHeight);
                        imgLeft = (Constant.realFullScreenWidth - imgWidth) / 2.0;
                        imgTop = (Constant.realFullScreenHeight - imgHeight) / 2.0;
                        Point imgPosition = panel.getItemPosition(new Point(imgLeft, imgTop));
                        panel.ink.CreateImge(filePath, bitmapImage, imgWidth, imgHeight, imgPosition.X, imgPosition.Y);
                    }
                    else
                    {
                        System.Drawing.Size mediaSize = SolreVia.Common.VideoHelper.CalcVideoThumbnailSize(filePath, 480, 720);
                        double moveLeft = (Constant.realFullScreenWidth - mediaSize.Width) / 2.0;
                        double moveTop = (Constant.realFullScreenHeight - mediaSize.Height) / 2.0;
                        Point movePosition = panel.getItemPosition(new Point(moveLeft, moveTop));
                        panel.ink.CreateMedia(filePath, mediaSize.Width, mediaSize.Height, movePosition.X, movePosition.Y);
                    }
                }
                catch (Exception exp)
                {
                    SolreVia.Common.LogHelper.Error("加载图片视频信息失败", exp);
                }
            }

            public int sourceType;

            public string filePath;

            public DesigenPanelControl panel;
        }

        private delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
    }
}
