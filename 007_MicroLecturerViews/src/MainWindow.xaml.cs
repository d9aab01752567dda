/*
 * A test chat window: the constructor hooks the send event of imctrl, gives it an empty observable
 * collection of Message and adds a sample text message and an image message to it. IMMessageModel
 * objects wrap a Message through IMMessage and carry the file-transfer state in FileTaskId and
 * FileInfoModel, but the view collection takes the raw Message objects. Three forbid buttons share
 * one click handler, which sets the input mode of imctrl from the button that was clicked.
 */
namespace MicroLecturer.Views
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using Common.IM.TIMEntity.Message.Elem;
	using GalaSoft.MvvmLight.Messaging;
	using IMControl;
	using IMControl.MsgElems;
	using MicroLecturer.Model;
	using Newtonsoft.Json;
	using System.Windows;
	using System.Windows.Controls.Primitives;
	using Common.IM.TIMEntity.Message;
	using Common.IM.TIMEntity.UserProfile;
	using System.Text.RegularExpressions;
	using Common.IM.Enums;
	using Common.IM.TIMEnum;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
		public MainWindow ()
		{
			InitializeComponent ();

			// The handler only writes a marker line to the console, so pressing send shows whether
			// the event fires.
			imctrl.OnSendClicked += OnSendClickHander;
			// This must be set before the Add calls at the end of the constructor, which append to
			// this collection; as an ObservableCollection it lets the bound view show each added
			// item.
			imctrl.ViewItemSource = new System.Collections.ObjectModel.ObservableCollection<Message> ();

			// 文本
			var txtmsg = new Message () {
				Sender = "Test1",
				ServerTime = 1605008440,
				IsFromSelf = true,
				SenderProfile = new UserProfile () { NickName = "张三" },
				Elems = new Elem[] { new TextElem () { Content = "{\"Content\":\"[微笑][微笑][微笑]是一个树形[委屈]列表，右边[酷]\"}", Type = TIMElemType.Text } }
			};

			// The embedded '\n' tests how a line break inside one text element is shown; Type is
			// left unset here, unlike the first message.
			var msg = new Message () {
				Sender = "Test2",
				IsFromSelf = false,
				ServerTime = 1605008640,
				SenderProfile = new UserProfile () { NickName = "李四" },
				Elems = new Elem[] { new TextElem () { Content = "换行测试AAAAAAAAAAA\n第二行" } }
			};

			// Each wrapper takes its Message through IMMessage; the view is filled from the
			// Message objects, not from these wrappers.
			var imsg = new IMMessageModel ();
			var imsg2 = new IMMessageModel ();

			imsg.IMMessage = txtmsg;
			imsg2.IMMessage = msg;


			// 图片消息
			var imgElem = new ImageElem () {
				OrigPath = "D:\\junk\\headimg\\2s.jpg",
				ThumbPicWidth = 40,
				ThumbPicHeight = 40
			};

			var imagemsg = new Message () {
				Elems = new Elem[] { imgElem },
				Sender = "Test2",
				IsFromSelf = false,
				ServerTime = 1605008750,
				SenderProfile = new UserProfile () { NickName = "李四" },
			};

			var fileM = new IMMessageModel ();
			fileM.IMMessage = imagemsg;
			// A fresh GUID string gives each run a distinct transfer id.
			fileM.FileTaskId = Guid.NewGuid ().ToString ();
			fileM.FileInfoModel.FilePath = imgElem.OrigPath;
			fileM.FileInfoModel.TransferStatus = FileTransferStatus.SendComplete;
			// StatusText exists only on the image-specific model, so the general FileInfoModel is
			// cast to IMImageInfoModel before it is set.
			var m = fileM.FileInfoModel as IMControl.Model.IMImageInfoModel;
			m.StatusText = "已发送";
			// Items appear in the order they are added: the text message, then the image.
			imctrl.ViewItemSource.Add ( txtmsg );
			imctrl.ViewItemSource.Add ( imagemsg );
		}

		/// <summary>
		/// Builds a received file message whose info model copies the name and the 4000 size from
		/// its FileElem and sets progress 40 with status Receiving.
		/// </summary>
		void AddFileTest() {

			var msg = new Message () {
				Sender = "Test2",
				IsFromSelf = false,
				ServerTime = 1605008740,
				SenderProfile = new UserProfile () { NickName = "李四" },
			};
			var fileE = new FileElem () { FileName = "install.log", FilePath = @"D:\install.log", FileSize = 4000 };
			msg.Elems = new Elem[]
			{
				fileE
			};

			var fileM = new IMMessageModel ();
			fileM.IMMessage = msg;
			fileM.FileTaskId = "testfile";

			var fm = fileM.FileInfoModel;
			fm.FileName = fileE.FileName;
			fm.TotalSize = fileE.FileSize;
			fm.TransferProgress = 40;
			fm.TransferStatus = FileTransferStatus.Receiving;

			imctrl.ViewItemSource.Add ( msg );
		}

		private async void OnSendClickHander ( object sender, RoutedEventArgs args ) {

			 Console.WriteLine ( "#####work#####" );

		}

		private void btn1_Click ( object sender, RoutedEventArgs e ) {


		}

		private void btnregtest_Click ( object sender, RoutedEventArgs e ) {

			// The lazy .*? stops at the first ']', so adjacent tags split apart:
			// "正AA[器][哭2]表达[大笑]式测" gives three matches, "[器]", "[哭2]" and "[大笑]", not one long
			// span.
			var pattern = @"\[.*?\]";
		
			Regex rg = new Regex ( pattern );

			var t = "正AA[器][哭2]表达[大笑]式测";
			foreach (Match match in rg.Matches(t)) {
				var groups = match.Groups;
				var value = match.Value;
			}

		}

		/// <summary>
		/// The handler compares sender with each button: allfobidbtn gives Forbid, onefobidbtn
		/// gives UnSpecifiedForbid, and any other sender gives Normal.
		/// </summary>
		private void allfobidbtn_Click ( object sender, RoutedEventArgs e ) {
			if (sender == allfobidbtn) {
				imctrl.InputMessageType = IMUIInputMsgType.Forbid;
			} else if (sender == onefobidbtn) {
				imctrl.InputMessageType = IMUIInputMsgType.UnSpecifiedForbid;
			} else {
				imctrl.InputMessageType = IMUIInputMsgType.Normal;
			}
		}
	}

}
