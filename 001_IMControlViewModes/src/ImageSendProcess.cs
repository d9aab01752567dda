/*
 * Connects a chat input RichTextBox and two buttons to file picking. A button click opens a file
 * dialog. A drag onto the box is checked first and then dropped. Both paths end the same way:
 * image paths go to InsertImage, and every other path goes to the send callback one at a time
 * through SendFile. DragEnter stores its check result in the shared isFile flag, and DragOver
 * reads that flag to show or refuse the drop cursor. The constructor wires all handlers and
 * Dispose removes them.
 */
using MicroLecturer.ViewModel.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;

namespace IMControl.ViewModes
{
    class ImageSendProcess : IDisposable
    {
        RichTextBox inputRichtext;

        FrameworkElement imgbtnElement;
        FrameworkElement filebtnElement;

        /// <summary>
        /// Called once per non-image path; it may be null, in which case SendFile sends nothing.
        /// </summary>
        Action<string> SendFileAction;

        /// <summary>
        /// 保存文件的目录
        /// </summary>
        string fileSaveDir;

        public ImageSendProcess(RichTextBox input,FrameworkElement imgbtn,FrameworkElement filebtn, Action<string> sendaction)
        {
            this.inputRichtext = input;
            this.imgbtnElement = imgbtn;
            this.filebtnElement = filebtn;
            this.SendFileAction = sendaction;

            // 图片保存目录
            if (this.fileSaveDir == null)
            {
                // Path.GetTempPath returns the current user's temp folder, which InsertImage
                // passes on as the save directory for every inserted image.
                this.fileSaveDir = Path.GetTempPath();
            }
 
            this.RegisterEvent(input);
        }
        /// <summary>
        /// 插入图片
        /// </summary>
        /// <param name="files"></param>
        void InsertImage(IEnumerable<string> files)
        {
 
            foreach (var item in files)
            {
                // Each path is inserted separately in the order given, so a multi-selection
                // appears in the box in dialog or drop order.
                InputRichboxEncoderHelper.InsertImageEx(this.inputRichtext, item, this.fileSaveDir);
            }
        }
        void SendFile(string[] docPath)
        {
            if (docPath == null || docPath.Length == 0)
            {
                return;
            }

            foreach (var item in docPath)
            {
                if (this.SendFileAction != null)
                    this.SendFileAction(item);
            }
             
        }
        bool IsAllImage(IEnumerable<string> files)
        {
            // All returns true for an empty sequence, so an empty list counts as all images and
            // InsertImage then adds nothing.
            return files.All(CheckIsImageType);
        }
        protected bool CheckIsImageType(string filePath)
        {
            bool result = false;
            // The extension check ignores case and the leading dot: "photo.JPG" gives "jpg" and
            // matches, while a file with no extension gives an empty string and falls to default.
            var extend = Path.GetExtension(filePath).TrimStart('.').ToLower();
            switch (extend)
            {
                case "bmp":
                case "gif":
                case "jpg":
                case "jpeg":
                case "png":
                    result = true;
                    break;
                default:
                    result = false;
                    break;
            }
            return result;
        }
        /// <summary>
        /// 捕获事件
        /// </summary>
        /// <param name="MyMessageBox"></param>
        void RegisterEvent(RichTextBox MyMessageBox)
        {
            (this.imgbtnElement as System.Windows.Controls.Button).Click += BtnSendFileClick;
            (this.filebtnElement as System.Windows.Controls.Button).Click += BtnSendFileClick;

            // Passing true for handledEventsToo lets DragOver and DragEnter run even when the
            // RichTextBox's own drag handling has already marked the event handled; Drop is
            // registered with false, so it runs only if the event is still unhandled.
            MyMessageBox.AddHandler(UIElement.DragOverEvent, new System.Windows.DragEventHandler(MyMessageBox_DragOver), true);

            MyMessageBox.AddHandler(UIElement.DropEvent, new System.Windows.DragEventHandler(MyMessageBox_Drop), false);

            MyMessageBox.AddHandler(UIElement.DragEnterEvent, new System.Windows.DragEventHandler(MyMessageBox_DragEnter), true);
        }
        private void BtnSendFileClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Both buttons share this handler; the sender decides between the image filter with
            // inline insertion and the all-files filter with SendFile.
            bool isSendImg = sender == this.imgbtnElement;
            var filter = isSendImg ? "图像文件(*.bmp;*.gif;*.jpg;*.jpeg;*.png)|*.bmp;*.gif;*.jpg;*.jpeg;*.png" : "All Files|*.*";
            var dialog = new Microsoft.Win32.OpenFileDialog() { Title = "请选择要发送的文件", Filter = filter, Multiselect = true };
            var selectResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed, continues, while cancel gives false.
            if (selectResult != null && selectResult == true)
            {
                var files = dialog.FileNames;
                if (files == null || !files.Any()) return;

                if (isSendImg)
                {
                    InsertImage(files);
                }
                else
                {
                    SendFile(files);
                }
            }
        }

        private void MyMessageBox_DragOver(object sender, DragEventArgs e)
        {
            // isFile was set by DragEnter for the current drag; DragOver fires repeatedly as the
            // mouse moves, so the check runs once on entry and is reused here.
            if (this.isFile)
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled keeps later handlers that don't ask for handled events
            // from resetting the Effects chosen here.
            e.Handled = true;
        }

        private void MyMessageBox_Drop(object sender, DragEventArgs e)
        {
            string[] docPath = (string[])e.Data.GetData(DataFormats.FileDrop);
            // A drop goes inline only when every path has an image extension; one non-image in the
            // set sends all of them, images included, through SendFile.
            if (IsAllImage(docPath))
            {
                this.InsertImage(docPath);
            }
            else
            {
                this.SendFile(docPath);
            }
        }

        private void MyMessageBox_DragEnter(object sender, DragEventArgs e)
        {
            bool isFile = e.Data.GetDataPresent(DataFormats.FileDrop);
            if (isFile)
            {
                var files = e.Data.GetData(DataFormats.FileDrop) as string[];
                // Example: 3 existing files pass; 21 existing files, or any path that isn't an
                // existing file such as a folder, give false, so DragOver shows no drop effect.
                isFile = CheckSendFile(files);
            }

            this.isFile = isFile;
        }
        private bool CheckSendFile(string[] files)
        {
            return CheckIsSendFile(files);
        }
        protected bool IsFile(string filePath)
        {
            return File.Exists(filePath);
        }
        /// <summary>
        /// Virtual, so a subclass can change which dropped sets are accepted; the existence loop
        /// stops at the first missing path, and the count limit is checked only after all paths
        /// exist.
        /// </summary>
        protected virtual bool CheckIsSendFile(string[] files)
        {
            bool result = true;

            foreach (var file in files)
            {
                if (!IsFile(file))
                {
                    result = false;
                    break;
                }
            }

            if (result)
            {
                result = files.Count() <= 20;
            }
            return result;
        }
        bool isFile;

        public void Dispose()
        {
            if (this.inputRichtext != null)
            {
                // A new delegate instance still removes the handler, because delegates compare
                // equal when their target and method match.
                this.inputRichtext.RemoveHandler(UIElement.DragOverEvent, new System.Windows.DragEventHandler(MyMessageBox_DragOver));

                this.inputRichtext.RemoveHandler(UIElement.DropEvent, new System.Windows.DragEventHandler(MyMessageBox_Drop));

                this.inputRichtext.RemoveHandler(UIElement.DragEnterEvent, new System.Windows.DragEventHandler(MyMessageBox_DragEnter));
            }

            if (this.imgbtnElement != null)
            {
                (this.imgbtnElement as System.Windows.Controls.Button).Click -= BtnSendFileClick;
            }

            if (this.filebtnElement is System.Windows.Controls.Button)
            {
                (this.filebtnElement as System.Windows.Controls.Button).Click -= BtnSendFileClick;
            }

            // Clearing the references after unhooking leaves the object holding no controls or
            // callback.
            this.imgbtnElement = null;

            this.filebtnElement = null;

            this.inputRichtext = null;

            this.SendFileAction = null;
        }
    }
}
