/*
 * Checks three groups of helpers, each against a temporary folder owned by the test instance: the
 * INI writer and reader, the hardware dongle check that reports its result through an INI file,
 * and the MD5 and HMAC-SHA1 helpers for text and files. Dispose deletes the folder recursively.
 * The INI test writes to a path whose folders nobody creates first, so it expects WriteIniData to
 * create them.
 */
using System;
using System.IO;
using System.Threading;
using SolreVia;
using SolreVia.Common;
using SolreVia.Server;
using Xunit;

namespace MelteLio.Tests
{
    public class IniAndHashTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form (32 hex digits, no dashes) gives each test instance its own folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "melte-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // The check matters because not every test creates the folder.
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void LoginSettingsAreWrittenAndReadBackPerSection()
        {
            var ini = Path.Combine(_dir, "SolreVia", "SolreVia.ini");
            // Sections are written out of order, and Uid is written twice under UserLogin, so the
            // reads below show that a second write replaces the value.
            OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.Uid.ToString(), "u1", ini);
            OperateIniFile.WriteIniData(EnumIni.HardCheck.ToString(), EnumIni.Status.ToString(), "False", ini);
            OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.UserName.ToString(), "张老师", ini);
            OperateIniFile.WriteIniData(EnumIni.UserLogin.ToString(), EnumIni.Uid.ToString(), "u2", ini);

            Assert.Equal("u2", OperateIniFile.ReadIniData("UserLogin", "Uid", "", ini));
            Assert.Equal("张老师", OperateIniFile.ReadIniData("UserLogin", "UserName", "", ini));
            Assert.Equal("False", OperateIniFile.ReadIniData("HardCheck", "Status", "", ini));
            // Keys are looked up per section: Uid exists only under UserLogin, so the HardCheck
            // lookup falls back to the default "d".
            Assert.Equal("d", OperateIniFile.ReadIniData("HardCheck", "Uid", "d", ini));
            // A file that doesn't exist also yields the default.
            Assert.Equal("d", OperateIniFile.ReadIniData("UserLogin", "Uid", "d", Path.Combine(_dir, "none.ini")));
            // Counting '[' characters gives exactly two section headers, so later writes to
            // UserLogin reuse its header instead of appending another one.
            Assert.Equal(2, File.ReadAllText(ini).Split('[').Length - 1);
        }

        [Fact]
        public void DongleCheckWithoutDongleOrBoardWritesStatusFalse()
        {
            Constant.iniFile = Path.Combine(_dir, "hard.ini");
            // The status may be written after HardWareCheck returns, so the loop below polls for
            // up to 80 × 100 ms = 8 s until the value appears.
            DogCheckServer.HardWareCheck();
            string status = "";
            for (int i = 0; i < 80 && status == ""; i++)
            {
                Thread.Sleep(100);
                status = OperateIniFile.ReadIniData("HardCheck", "Status", "", Constant.iniFile);
            }
            Assert.Equal("False", status);
            Assert.False(Constant.hasDogUsb);
        }

        [Fact]
        public void HashesOfTextAndFiles()
        {
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EncryptHelper.Md5Encode("abc"));
            Assert.Equal("3nybhbi3iqa8ino29wqQcBydtNk=", EncryptHelper.HmacSHA1("The quick brown fox jumps over the lazy dog", "key"));

            Directory.CreateDirectory(_dir);
            var file = Path.Combine(_dir, "a.txt");
            File.WriteAllText(file, "abc");
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", EncryptHelper.GetMD5ByMD5CryptoService(file));
            // Both helpers hash the same bytes, but they differ in case: uppercase hex here,
            // lowercase hex there.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FileHelper.GetMD5HashFromFile(file));

            var missing = Path.Combine(_dir, "none.txt");
            // On a missing file the two helpers differ: the first throws ArgumentException and the
            // second returns an empty string.
            Assert.Throws<ArgumentException>(() => EncryptHelper.GetMD5ByMD5CryptoService(missing));
            Assert.Equal("", FileHelper.GetMD5HashFromFile(missing));
        }
    }
}
