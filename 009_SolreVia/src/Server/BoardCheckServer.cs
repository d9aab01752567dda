/*
 * Two seconds after BoardCheck is called, scans the attached USB devices for one vendor and
 * product id and writes the combined hardware state to the ini file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class BoardCheckServer
    {
        /// <summary>
        /// （每次检测一次结果就会返回）
        /// 设置是否有板子加密锁的bool字段   有=true，没有=false
        /// </summary>
        public Action<bool> M_Action_Progress;
        Thread serverThread;

        public async void BoardCheck()
        {
            // With ConfigureAwait(false), the USB scan after this delay runs on a thread-pool
            // thread, not in the caller's context.
            await Task.Delay(2000).ConfigureAwait(false);
            USBBoardCheck();
        }

        //板子USB连接检测
        private void USBBoardCheck()
        {
            try
            {
                foreach (var usbRegistry in LibUsbDotNet.UsbDevice.AllDevices)
                {
                    // Only ever sets hasBordUsb to true; when no device matches, the flag keeps
                    // whatever value it already had.
                    if (usbRegistry.Vid == 0x256c && usbRegistry.Pid == 0x006e)
                    {
                        Constant.hasBordUsb = true;
                        break;
                    }
                }

                // Status is written as false only when neither hasDogUsb nor hasBordUsb is set;
                // either one alone writes true.
                if (!Constant.hasDogUsb && !Constant.hasBordUsb)
                {
                    OperateIniFile.WriteIniData("HardCheck", "Status", false.ToString(), Constant.iniFile);
                }
                else
                {
                    OperateIniFile.WriteIniData("HardCheck", "Status", true.ToString(), Constant.iniFile);
                }

            }
            catch(Exception ex)
            {
                LogHelper.Error(ex);
            }

        }

        //关闭检测
        public void StopCheck()
        {
            //继续用前提是开启硬件两个输入源生效
            if (serverThread != null)
            {
                serverThread.Abort();
            }
        }



    }
}
