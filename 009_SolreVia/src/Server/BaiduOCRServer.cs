/*
 * Runs text recognition on an image file in a background thread, passes the result to
 * M_Action_CutPic, and then requests a credit update with type=1.
 */
using Common.Model;
using System;
using System.IO;
using System.Threading;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class BaiduOCRServer
    {
        public Action<string> M_Action_CutPic;
        Thread t1;

        public void PicOCR(string picPath)
        {
            t1 = new Thread(() =>
            {
                bool isRecognized = false;
                try
                {
                    // When the file is missing, recognition and the result callback are skipped,
                    // and only the credit request below is made.
                    if (File.Exists(picPath))
                    {
                        BaiduOCR baidu = new BaiduOCR();

                        string result = baidu.GeneralBasicDemo("file", picPath);

                        M_Action_CutPic.Invoke(result);
                        isRecognized = true;
                    }


                    //增加图片识别成功几次加积分
                    string fileUrl = Constant.RedirectUrl;
                    ServiceHelper.GetjsonModel<UserLogPostResult>(ServiceHelper.GetJson(fileUrl + "/" + "comms/microLecturer/updateUserIntegral" + "?type=1" + "&userId=" + Constant.Login_UserList[0].UserId + "&hasHardware=" + (Constant.IsHardware ? "1" : "0") + "&access_token=" + ServiceHelper.GetToken()));

                }
                catch 
                {
                    // An empty string is sent only if the exception came before the result
                    // callback, so a failing credit request never causes a second callback.
                    if (!isRecognized)
                        M_Action_CutPic.Invoke("");
                }
            });
            t1.Start();

        }
    }
}
