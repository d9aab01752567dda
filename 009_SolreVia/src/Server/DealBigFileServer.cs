/*
 * Exports a file on a background thread by copying it in 1 MB chunks. If the chunked copy throws,
 * it falls back to File.Copy with overwrite. It reports success, or the second failure's message,
 * through M_Action_CopyFile.
 */
using System;
using System.IO;
using System.Threading;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class DealBigFileServer
    {
        /// <summary>
        /// Invoked on the worker thread with (true, "") on success, or with (false, message) when
        /// both copy attempts fail.
        /// </summary>
        public Action<bool,string> M_Action_CopyFile;
        Thread t1;

        //导出媒体
        public void Copy(string fromPath, string toPath)
        {
            t1 = new Thread(() => {

                try
                {
                    CopyFile(fromPath, toPath, 1048576);//每次复制1M
                    M_Action_CopyFile.Invoke(true,"");
                }
                catch (Exception copyEx)
                {
                    //是否因为大小不满1M导致？
                    LogHelper.Info("分块复制失败，原因：" + copyEx.ToString());
                    try
                    {
                        File.Copy(fromPath, toPath, true);
                        M_Action_CopyFile.Invoke(true, "");
                    }
                    catch (Exception ex)
                    {
                        M_Action_CopyFile.Invoke(false, "导出失败，原因：" + ex.Message);
                        LogHelper.Info("导出失败，原因：" + ex.Message);
                    }
                }



            });
            t1.Start();

        }

        private bool CopyFile(string fromPath, string toPath, int eachReadLength)
        {
            using (FileStream sFileStream = new FileStream(fromPath, FileMode.Open, FileAccess.Read))
            using (FileStream tFileStream = new FileStream(toPath, FileMode.Create, FileAccess.Write))
            {
            int r = 0;
            // Sources of 7 bytes or fewer are copied with a single read; larger ones go through
            // the chunk loop.
            if (7 < sFileStream.Length)
            {
                byte[] buffRead = new byte[eachReadLength];
                long index = 0;
                // Copies whole chunks while at least one full chunk remains; for a 2.5 MB file
                // with 1 MB chunks, index goes 0, 1 MB, 2 MB, and the loop stops at 2 MB.
                while (index <= sFileStream.Length - eachReadLength)
                {
                    r = sFileStream.Read(buffRead, 0, eachReadLength);
                    sFileStream.Flush();
                    tFileStream.Write(buffRead, 0, eachReadLength);
                    tFileStream.Flush();
                    // Keeps the target offset equal to the source offset after each chunk.
                    tFileStream.Position = sFileStream.Position;
                    index += r;
                }
                // The tail after the last full chunk, 0.5 MB in the example above; it is below
                // eachReadLength, so it fits in an int, and it is 0 when the length is an exact
                // multiple.
                int leave = (int)(sFileStream.Length - index);
                r = sFileStream.Read(buffRead, 0, leave);
                sFileStream.Flush();
                //最后关闭文件流时，更新元文件
                tFileStream.Write(buffRead, 0, leave);
                tFileStream.Flush();
            }
            else
            {
                byte[] buff = new byte[sFileStream.Length];
                int len = sFileStream.Read(buff, 0, buff.Length);
                sFileStream.Flush();
                tFileStream.Write(buff, 0, buff.Length);
                tFileStream.Flush();
            }

            sFileStream.Close();
            tFileStream.Close();

            return true;
            }
        }

    }

}
