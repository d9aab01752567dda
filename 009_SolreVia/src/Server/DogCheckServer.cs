/*
 * Three seconds after the call, stores DogHardWareCheck.CheckLink in Constant.hasDogUsb. It then
 * writes HardCheck/Status to the ini file: True if that flag or Constant.hasBordUsb is set,
 * otherwise False.
 */
using System;
using System.Threading.Tasks;
using SolreVia.Common;

namespace SolreVia.Server
{
    public class DogCheckServer
    {
        public static async void HardWareCheck()
        {
            await Task.Delay(3000).ConfigureAwait(false);
            DogHardWareCheck dg = new DogHardWareCheck();
            Constant.hasDogUsb = dg.CheckLink();
            if (!Constant.hasDogUsb && !Constant.hasBordUsb)
                OperateIniFile.WriteIniData("HardCheck", "Status", false.ToString(), Constant.iniFile);
            else
                OperateIniFile.WriteIniData("HardCheck", "Status", true.ToString(), Constant.iniFile);
        }
    }
}
