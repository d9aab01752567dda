/*
 * Inserts a picture into a chat RichTextBox. The file is first copied into saveDir under a fresh
 * GUID name that keeps its extension, and the copy, not the source, is shown and stored in the
 * Image's Tag.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace MicroLecturer.ViewModel.Helper
{
    /// <summary>聊天输入框的内容编辑</summary>
    public static class InputRichboxEncoderHelper
    {
        /// <summary>把图片复制到保存目录后插入到输入框光标处</summary>
        public static void InsertImageEx(RichTextBox richTextBox, string path, string saveDir)
        {
            Directory.CreateDirectory(saveDir);
            var file = Path.Combine(saveDir, Guid.NewGuid().ToString("N") + Path.GetExtension(path));
            File.Copy(path, file);
            var image = new System.Windows.Controls.Image { Source = new BitmapImage(new Uri(file)), Tag = file, MaxWidth = 200 };
            // The InlineUIContainer constructor places itself at that position, so nothing else
            // has to add it to the document.
            new InlineUIContainer(image, richTextBox.CaretPosition.GetInsertionPosition(LogicalDirection.Forward));
            richTextBox.Focus();
        }
    }
}
