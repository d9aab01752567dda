/*
 * Reads a serial-number string from the first matching HID device that answers. GetSnFromHid lists
 * local devices by the two fixed IDs and opens each in turn. It sends command 258 with 16 zero
 * bytes through HidDeviceExtensions.WriteAndRead and decodes the trimmed reply as UTF-8. It
 * returns null when no device answers.
 */
using HidSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace SolreVia.Common
{
    /// <summary>
    /// Hid设备管理
    /// </summary>
    public static class HidManager
    {
        /// <summary>
        /// 通过Hid设备获取Sn值
        /// </summary>
        /// <returns></returns>
        public static string GetSnFromHid()
        {
            IEnumerable<HidSharp.HidDevice> hidList = HidSharp.DeviceList.Local.GetHidDevices(6790, 57360);
            LogHelper.Info("获取Hid设备数:" + hidList.Count());
            foreach (var item in hidList)
            {
                // A device that cannot be opened is logged and skipped after a 100 ms pause.
                if (!item.TryOpen(out HidStream stream))
                {
                    LogHelper.Info($"设备{item.GetFriendlyName()}打开失败");
                    Thread.Sleep(100);
                    continue;
                }
                // A continue inside this try still runs the finally block, so the stream is
                // disposed on every path.
                try
                {
                    LogHelper.Info($"设备{item.GetFriendlyName()}打开成功");
                    var readBytes = new byte[16];
                    if (!HidDeviceExtensions.WriteAndRead(stream, 258, readBytes, out byte[] resultData))
                    {
                        continue;
                    }

                    var result = System.Text.Encoding.UTF8.GetString(GetValidReceiveData(resultData));
                    LogHelper.Info("设备编号：" + result);
                    return result;

                }
                catch (Exception ex)
                {
                    LogHelper.Info($"设备{item.GetFriendlyName()}读取编号发生错误：" + ex.Message);
                    continue;
                }
                finally
                {
                    stream.Dispose();
                }
            }
            return null;
        }
        /// <summary>
        /// 去掉末尾的0字节，获取有效数据
        /// </summary>
        /// <param name="buffer">指定读取的数组</param>
        /// <returns></returns>
        private static byte[] GetValidReceiveData(byte[] buffer)
        {
            // Counts trailing zero bytes and drops them; for example, {5, 7, 0, 0} gives {5, 7},
            // and an all-zero buffer gives an empty array. The + 1 offsets the end - 1 cutoff in
            // GetByteFromRange.
            int readCount = 0;
            for (int i = buffer.Length - 1; i >= 0; i--)
            {
                if (buffer[i] > 0)
                    break;
                readCount++;
            }

            readCount = buffer.Length - readCount;
            return HidDeviceExtensions.GetByteFromRange(buffer, 0, readCount + 1);
        }
    }

}
