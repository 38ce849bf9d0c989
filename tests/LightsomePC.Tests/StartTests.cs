/*
 * Checks startup behavior: how the settings file is read and rejected, how old log folders are
 * removed and the start is logged, how the log level filters messages, and that the scanner IP
 * address survives a restart. Dispose restores the shipped settings file after each test, since
 * most of them overwrite it.
 */
using System;
using System.IO;
using LightsomePC.Data;
using Xunit;

namespace LightsomePC.Tests
{
    /// <summary>
    /// 起動: 設定ファイル、ツールログ、IPアドレスの保存
    /// </summary>
    public class StartTests : IDisposable
    {
        public void Dispose()
        {
            TestProgram.RestoreIni();
        }

        [Fact]
        public void GetSystemInfo_ReadsTheShippedIni()
        {
            // No file is written first, so this reads the settings file copied next to the
            // program, which Dispose restores after the other tests.
            ScanToolSetting setting = GetIniFile.GetSystemInfo();

            Assert.Equal(3, setting.LogDuration);
            Assert.Equal("/tmp", setting.ImageSaveFolderPath);
            Assert.Equal(53550, setting.threadLocalUdpPort);
            Assert.Equal(53552, setting.remoteUdpPort);
            Assert.Equal(3000, setting.UdpRecvTimeout);
            Assert.Equal(20, setting.UdpRecvTimeoutRetryCnt);
            Assert.Equal("58080", setting.http_Port);
        }

        [Theory]
        [InlineData("LogSaveMonth=3", "LogSaveMonth=13", "LogSaveMonth")]
        [InlineData("HTTP_PORT_NO=58180", "", "HTTP_PORT_NO")]
        public void GetSystemInfo_BadValueFailsNamingTheKey(string line, string replacement, string key)
        {
            TestProgram.WriteIni("/tmp");
            File.WriteAllText(TestProgram.IniPath, File.ReadAllText(TestProgram.IniPath).Replace(line, replacement));

            Exception ex = Assert.Throws<Exception>(() => GetIniFile.GetSystemInfo());
            Assert.Contains("キー:" + key + " ", ex.Message);
        }

        [Fact]
        public void Start_DeletesLogMonthsOlderThanKeptAndLogsTheStart()
        {
            string logPath = Path.Combine(TestProgram.ExeDir, "Log");
            // With three months kept, the folder four months back is removed and the one exactly
            // three months back stays.
            string older = Path.Combine(logPath, DateTime.Now.AddMonths(-4).ToString("yyyyMM"));
            string kept = Path.Combine(logPath, DateTime.Now.AddMonths(-3).ToString("yyyyMM"));
            Directory.CreateDirectory(older);
            Directory.CreateDirectory(kept);
            TestProgram.WriteIni("/tmp");

            // Starting the program and closing it at once is enough to run the log cleanup and
            // write the start message in Main.
            using (new TestProgram())
            {
            }

            Assert.False(Directory.Exists(older));
            Assert.True(Directory.Exists(kept));
            Assert.Contains("起動しました", TestProgram.TodayLog());
        }

        [Fact]
        public void PutToolLog_SkipsMessagesAboveTheLevel()
        {
            string strConMessage;
            string logPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(logPath);

            // At Warning level the Info message is dropped and the Warning one is written, which
            // shows that messages less severe than the level are skipped.
            ToolLog.InitToolLog(logPath, OutputLevel.Warning, DateTime.Now);
            ToolLog.PutToolLog(OutputLevel.Info, "詳細メッセージ", out strConMessage);
            ToolLog.PutToolLog(OutputLevel.Warning, "警告メッセージ", out strConMessage);

            // Log files sit in a month folder, one Shift_JIS file per day.
            string log = File.ReadAllText(Path.Combine(logPath, DateTime.Now.ToString("yyyyMM"), DateTime.Now.ToString("yyyyMMdd") + ".log"), System.Text.Encoding.GetEncoding("shift_jis"));
            Directory.Delete(logPath, true);
            Assert.Contains("警告メッセージ", log);
            Assert.DoesNotContain("詳細メッセージ", log);
        }

        [Fact]
        public void ScannerIp_IsThereAgainAfterTheWindowClosed()
        {
            // A random address keeps a value saved by an earlier run from passing the test by
            // chance.
            string ip = "127.0.0." + new Random().Next(2, 255);
            string saved = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RALVIRIX", "OneTouchScan", "OneTouchScanApp.config");
            Directory.CreateDirectory(Path.GetDirectoryName(saved));
            // A truncated file at the saved-settings location makes the first start's load fail,
            // which Main ignores, so the address starts out empty and is typed fresh.
            File.WriteAllText(saved, "<AppPropSave><txt_IP");
            TestProgram.WriteIni("/tmp");

            using (TestProgram program = new TestProgram())
            {
                program.Ui(() => program.Find("txt_IPaddr").Text = ip);
            }
            using (TestProgram program = new TestProgram())
            {
                Assert.Equal(ip, program.Ui(() => program.Find("txt_IPaddr").Text));
            }
        }
    }
}
