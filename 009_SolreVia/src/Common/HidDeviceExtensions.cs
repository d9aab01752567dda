/*
 * Frames commands for a HID device, writes them, and checks the reply. WriteAndRead builds a
 * 32-byte packet through GetSendDeviceData and GetAddLengthSendDeviceData, then validates the
 * answer with CheckStartDataEquals, which cuts out the payload with GetValidReceiveData.
 * GetByteFromRange, also used by HidManager, stops one index short of end - 1, so callers add 1 to
 * the end they want.
 */
using System;
using System.Collections.Generic;
using HidSharp;
namespace SolreVia.Common
{
    public static class HidDeviceExtensions
    {
        private static readonly byte[] ReadStartBytes = { 0x5a, 0x47, 0x4c };
        private static readonly byte[] SendStartBytes = { 0x59, 0x49, 0x4e };

        private const int PacketBagLength = 32;


        /// <summary>
        /// Returns true, with returnData set, only when a reply passes every check. A read of zero
        /// or fewer bytes returns false at once. A malformed reply (null from the check) ends the
        /// loop and returns false without a retry. Only a nonzero status byte is retried: up to
        /// five writes in all, with 200 ms pauses between them.
        /// </summary>
        public static bool WriteAndRead(HidStream device, short cmd, byte[] data, out byte[] returnData)
        {
            returnData = null;
            bool result = true;
            byte[] bufferData = new byte[100];
            byte[] sendData = GetSendDeviceData(cmd, data);
            //由于盒子读取数据较慢，这里最多读取5次，如果没有读到有效数据则返回失败
            int readCount = 0;
            int retryCount = 0;
            bool? isValid;
            do
            {
                LogHelper.Info("开始写入数据");
                // 向设备写入数据
                device.Write(sendData);

                LogHelper.Info("读取数据");
                // 读取设备返回的数据
                readCount = device.Read(bufferData);
                if (readCount <= 0)
                {
                    returnData = null;
                    result = false;
                    return result;
                }
                LogHelper.Info("检测返回值是否正确");
                //检测返回值是否正确
                isValid = CheckStartDataEquals(bufferData, ReadStartBytes, cmd, out returnData);
                if (returnData == null)
                {
                    LogHelper.Info("返回值validData是null");
                }
                if (isValid == false) //数据读取无效，延时等待
                {
                    retryCount++;
                    if (retryCount < 5)
                    {
                        LogHelper.Info($"读取失败，重新读取次数：{retryCount}");
                        System.Threading.Thread.Sleep(200);
                    }
                    else
                    {
                        break;
                    }
                }
            } while (isValid == false);

            if (isValid != true)
            {
                returnData = null;
                result = false;
                LogHelper.Info("最终读取失败");
            }
            return result;
        }

        /// <summary>
        /// Copies oldData[start] through oldData[end - 2]; for example, start 2 and end 6 return
        /// indices 2, 3 and 4.
        /// </summary>
        public static byte[] GetByteFromRange(byte[] oldData, int start, int end)
        {
            List<byte> newData = new List<byte>();
            for (int i = start; i < end - 1; i++)
            {
                newData.Add(oldData[i]);
            }
            return newData.ToArray();

        }

        /// <summary>
        /// For cmd 258 with 16 parameter bytes, the frame is 22 bytes: 3 header bytes, the
        /// command's high byte then low byte, the 16 parameters, and a last byte holding the sum,
        /// modulo 256, of bytes 3 through 20.
        /// </summary>
        private static byte[] GetSendDeviceData(short cmd, byte[] data)
        {
            //起始标示 + 2个字节的command + 具体参数 + 参数验证（数据校验）
            byte[] newData = new byte[SendStartBytes.Length + (2 + data.Length + 1)];
            Array.Copy(SendStartBytes, 0, newData, 0, SendStartBytes.Length);
            newData[SendStartBytes.Length] = (byte)(cmd >> 8);
            newData[SendStartBytes.Length + 1] = (byte)cmd;
            Array.Copy(data, 0, newData, SendStartBytes.Length + 2, data.Length);

            int lastIndex = newData.Length - 1;
            foreach (var item in GetByteFromRange(newData, SendStartBytes.Length, newData.Length))
            {
                newData[lastIndex] += item;
            }

            return GetAddLengthSendDeviceData(newData);
        }

        /// <summary>
        /// Places the frame at offset 2 of a zeroed 32-byte packet, with the frame length in byte 1
        /// and byte 0 left zero. More than 24 parameter bytes make the frame exceed 30 bytes, and
        /// Array.Copy then throws.
        /// </summary>
        private static byte[] GetAddLengthSendDeviceData(byte[] data)
        {
            byte[] newData = new byte[PacketBagLength];
            Array.Copy(data, 0, newData, 2, data.Length);
            newData[1] = (byte)data.Length;
            return newData;
        }



        /// <summary>
        /// 检查开始标示是否是等于buffer数组的前len个值
        /// </summary>
        /// <param name="receveData"></param>
        /// <param name="startData"></param>
        /// <returns></returns>
        private static bool? CheckStartDataEquals(byte[] receveData, byte[] startData, short cmd, out byte[] validData)
        {
            // Returns null for a short reply, a wrong header or a different echoed command, and
            // false for a nonzero status byte. Otherwise it returns true, and validData holds
            // every byte after the status byte.
            validData = null;
            byte[] readData = GetValidReceiveData(receveData); //获取返回的数据

            //验证
            var readLen = readData?.Length ?? 0;
            if (readLen < startData.Length + 2)
                return null;
            int index = 0;
            for (; index < startData.Length; index++)
            {
                if (startData[index] != readData[index])
                    return null;
            }

            //判断命令是否正确
            var readCmd = ((readData[index++] & 0xFF) << 8 | (readData[index++] & 0xFF));
            if (readCmd != cmd)
                return null;   // 判断命令是否正确

            //判断是否正常返回
            if (readData[index++] != 0)
                return false;
            validData = GetByteFromRange(readData, index, readData.Length + 1);
            return true;

        }

        /// <summary>
        /// 返回的数据会自动加上32长度，但是实际数据长度只是关联数据域中的第二个字段
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static byte[] GetValidReceiveData(byte[] data)
        {
            // With a length byte of 10, this keeps indices 2 through 10, which is nine bytes.
            return GetByteFromRange(data, 2, 2 + data[1]);
        }
    }
}
