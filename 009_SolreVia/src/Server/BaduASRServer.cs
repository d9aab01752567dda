/*
 * Runs speech recognition and WAV-to-MP3 conversion on background threads and reports results
 * through the two callback fields. BaiduASR fills a SpeechModel for one audio file, gets an access
 * token with GetStrAccess, posts the file with GetStrText, hands the text or error message to
 * M_Action_BaiduAsrStr, and then requests a credit update. ConvertWavToMp3 encodes with Media
 * Foundation and, if that throws, runs ffmpeg through cmd.exe before passing the target path to
 * M_Action_ConvertWavToMp3. GetStrAccess and GetStrText share the speechModel field, so BaiduASR
 * must assign it first.
 */
using Autofac;
using Common.Model;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class BaduASRServer
    {
        /// <summary>
        /// Receives the recognized text, one of GetStrText's error messages, or an empty string
        /// when the thread fails before any result. It is invoked on the worker thread, not the
        /// caller's.
        /// </summary>
        public Action<string> M_Action_BaiduAsrStr;
        public Action<string> M_Action_ConvertWavToMp3;
        /// <summary>
        /// Holds only the most recently started thread, because each BaiduASR or ConvertWavToMp3
        /// call replaces it.
        /// </summary>
        Thread t1;
        /// <summary>
        /// Read by GetStrAccess and GetStrText for the key, secret, token and file path, so both
        /// only work after BaiduASR has assigned it.
        /// </summary>
        SpeechModel speechModel;

        public void BaiduASR(string audioFile)
        {
            t1 = new Thread(() => 
            {
                // Set once the callback has fired, so a later failure in the credit request does
                // not cause a second, empty callback.
                bool isRecognized = false;
                try
                { 
                   
                    speechModel = new SpeechModel();
                    //语音文件
                    speechModel.APIRecord = audioFile;
                    // The token must be stored before GetStrText runs, because GetStrText puts
                    // APIAccessToken into its query string.
                    speechModel.APIAccessToken = GetStrAccess();
                    string text = GetStrText();

                    M_Action_BaiduAsrStr.Invoke(text);
                    isRecognized = true;

                    //增加语音识别成功几次加积分
                    string fileUrl = Constant.RedirectUrl;
                    // Credit update with type=2 for the first logged-in user; it runs after the
                    // callback, so the caller already has its text if this throws.
                    ServiceHelper.GetjsonModel<UserLogPostResult>(ServiceHelper.GetJson(fileUrl + "/" + "comms/microLecturer/updateUserIntegral" + "?type=2" + "&userId=" + Constant.Login_UserList[0].UserId + "&hasHardware=" + (Constant.IsHardware ? "1" : "0") + "&access_token=" + ServiceHelper.GetToken()));
                }
                catch 
                {
                    if (!isRecognized)
                        M_Action_BaiduAsrStr.Invoke("");
                }


            });
            t1.Start();

        }

        public void ConvertWavToMp3(string wavFile)
        {
            t1 = new Thread(() =>
            {
                // Replaces the last three characters with "mp3", so "rec\a.wav" becomes
                // "rec\a.mp3" in the same folder.
                string targetFile = wavFile.Substring(0, wavFile.Length - 3) + "mp3";

                try
                {
                    // Media Foundation must be started before MediaFoundationEncoder can encode;
                    // 192000 is the requested bit rate in bits per second.
                    NAudio.MediaFoundation.MediaFoundationApi.Startup();

                    using (var reader = new NAudio.Wave.WaveFileReader(wavFile))
                    {
                        NAudio.Wave.MediaFoundationEncoder.EncodeToMp3(reader, targetFile, 192000);
                    }
                    M_Action_ConvertWavToMp3.Invoke(targetFile);
                }
                catch (Exception ex)
                {
                    LogHelper.Info("转换wav为mp3失败，用ffmpeg转换");
                    // ffmpeg writes the same target path, and the callback below runs after
                    // ConvertToMp3 returns, which is once the cmd.exe process has exited.
                    ConvertToMp3(wavFile, targetFile);
                    LogHelper.Info("开始回调");
                    M_Action_ConvertWavToMp3.Invoke(targetFile);
                }

            });
            t1.Start();
        }

        public void ConvertToMp3(string fileName, string targetFilName)
        {
            string path = global::Common.ServiceLocator.AutofacLocator.Current.Resolve<MicroLecturerLive.IServices.IConfigService>().GetFFmpegPath();
            // The trailing &exit closes cmd.exe after ffmpeg finishes, which lets PrintDoc's
            // WaitForExit return; -y overwrites an existing target.
            string command = "\"" + path + "\" -i \"" + fileName + "\" -f mp3 -acodec libmp3lame -y \"" + targetFilName + "\" &exit";
            LogHelper.Info(command);
            PrintDoc(command);
        }
        
        /// <summary>
        /// Writes one command line to the standard input of a hidden cmd.exe and blocks until the
        /// shell exits; a Win32Exception is swallowed, so the caller returns normally.
        /// </summary>
        private static void PrintDoc(string command)
        {
            System.Diagnostics.Process p = new System.Diagnostics.Process();
            try
            {
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.RedirectStandardInput = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.FileName = "cmd.exe";
                p.Start();
                // 读走转换程序的输出，管道写满时它会停住，WaitForExit 就一直等下去
                p.BeginOutputReadLine();
                p.BeginErrorReadLine();
                p.StandardInput.WriteLine(command);
                p.StandardInput.AutoFlush = true;
                p.WaitForExit();
                p.Close();
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }

        //获取access_token
        public string GetStrAccess()
        {
            string str = null;
            // Client-credentials request built from the model's key and secret; the JSON
            // response's access_token field is returned.
            string s = "https://openapi.baidu.com/oauth/2.0/token?grant_type=client_credentials&client_id=" + speechModel.APIKey + "&client_secret=" + speechModel.APISecretKey;
            try
            {
                HttpWebRequest webRequest = WebRequest.Create(s) as HttpWebRequest;
                webRequest.ContentType = "multipart/form-data";
                webRequest.Accept = "*/*";
                webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727)";
                webRequest.Timeout = 60000;
                webRequest.Method = "post";
                using (StreamReader streamReader = new StreamReader((webRequest.GetResponse() as HttpWebResponse).GetResponseStream(), Encoding.UTF8))
                {
                    str = streamReader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
            }
            // If the request threw a WebException, str is still null and this parse throws, so
            // BaiduASR's catch reports an empty string.
            return (JObject.Parse(str)["access_token"]).ToString();
        }

        //获取转换成文字后的字符串
        public string GetStrText()
        {
            HttpWebRequest httpWebRequest = WebRequest.Create("http://vop.baidu.com/server_api?lan=" + speechModel.APILanguage + "&cuid=" + speechModel.APIID + "&token=" + speechModel.APIAccessToken) as HttpWebRequest;
            // The content type carries format and sample rate; for example, APIFormat "wav" and
            // APIFrequency 16000 give "audio/wav;rate=16000".
            httpWebRequest.ContentType = "audio/" + speechModel.APIFormat + ";rate=" + speechModel.APIFrequency;
            httpWebRequest.ContentLength = new FileInfo(speechModel.APIRecord).Length;
            httpWebRequest.Method = "post";
            httpWebRequest.Accept = "*/*";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727)";
            httpWebRequest.Timeout = 60000;
            // The whole file is read into memory and sent as the raw body, matching the
            // ContentLength set above.
            FileStream fileStream = new FileStream(speechModel.APIRecord, FileMode.Open);
            byte[] numArray = new byte[fileStream.Length];
            fileStream.Read(numArray, 0, numArray.Length);
            fileStream.Close();

            using (Stream requestStream = httpWebRequest.GetRequestStream())
            { 
                requestStream.Write(numArray, 0, numArray.Length);
            }

            HttpWebResponse httpWebResponse;
            string end;
            try
            {
                httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
            }
            catch (Exception ex)
            {
                // Any failure of GetResponse returns this fixed message as the recognized text
                // instead of throwing.
                return "识别失败,出现错误: 声音文件太大!";
            }
            var str = "";
            using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
            {
                str = streamReader.ReadToEnd();
            }
                
            var Json = JObject.Parse(str);
            if (Json["err_msg"].Value<string>() == "success.")
            {
                return (Json["result"][0]).ToString();
            }else
            {
                // Maps each listed err_no to its own message and any other code to the default;
                // for example, err_no 3308 returns the audio-too-long message.
                switch (Json["err_no"].Value<int>())
                {
                    case 3300:
                        end = "识别失败,输入参数不正确！";
                        break;
                    case 3301:
                        end = "识别失败,音频质量过差或没有清晰语音";
                        break;
                    case 3302:
                        end = "识别失败,验证失败！";
                        break;
                    case 3303:
                        end = "识别失败,语音服务器后端问题！";
                        break;
                    case 3304:
                        end = "识别失败,请求 GPS 过大，超过限额！";
                        break;
                    case 3305:
                        end = "识别失败,产品线当前日请求数超过限额！";
                        break;
                    case 3307:
                        end = "识别失败,没有清晰语音！";
                        break;
                    case 3308:
                        end = "识别失败,音频过长！";
                        break;
                    default:
                        end = "识别失败,音频数据存在问题！";
                        break;
                }

                return end;
            }
        }

    }
}
