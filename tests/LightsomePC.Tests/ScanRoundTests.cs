using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Xunit;

namespace LightsomePC.Tests
{
    /// <summary>
    /// 画面のスキャナ処理（HTTP、UDP登録、状態の取出し）: テストが 127.0.0.1 のスキャナ役
    /// </summary>
    public class ScanRoundTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly string imageFolder = Path.Combine(Path.GetTempPath(), "lightsome-" + Guid.NewGuid().ToString("N"));

        public ScanRoundTests()
        {
            Directory.CreateDirectory(imageFolder);
        }

        public void Dispose()
        {
            TestProgram.RestoreIni();
            Directory.Delete(imageFolder, true);
        }

        private static string Post(string url, string body)
        {
            using (WebClient web = new WebClient())
            {
                return web.UploadString(url, body);
            }
        }

        /// <summary>スキャンデータ: ヘッダ 11 行（6 行目がファイル名）、本体と終端のバウンダリ</summary>
        private static void PostFile(string url, string name, string data)
        {
            string[] header = { "--b", "Content-Disposition: form-data", "Content-Type: image/tiff", "h4", "h5", name, "h7", "h8", "h9", "h10", "" };
            using (WebClient web = new WebClient())
            {
                web.UploadData(url, Encoding.UTF8.GetBytes(string.Join("\r\n", header) + "\r\n" + data + "\r\n--b--\r\n"));
            }
        }

        [Fact]
        public void WholeRound_RegistersServesTheSettingsAndSavesTheScan()
        {
            TestProgram.WriteIni(imageFolder);
            string[] steps = { "監視を開始", "機器情報要求を受信", "ボタン登録に成功", "スキャンを開始", "正常に終了", "停止依頼を受信" };

            using (TestProgram program = new TestProgram())
            using (Scanner scanner = new Scanner())
            {
                program.Register("127.0.0.1");
                // The third TXT string is the url= entry, so the polling answer must carry the
                // settings URL built from the loopback address.
                Assert.Equal("url=" + TestProgram.SettingUrl, Scanner.TxtStrings(scanner.Poll())[2]);
                program.WaitStatus(steps[1]);
                scanner.Send("register=SUCCESS");
                program.WaitStatus(steps[2]);

                string json = new WebClient().DownloadString(TestProgram.SettingUrl);
                var settings = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(json);
                Assert.Equal("ONE_SIDED", settings["sides"]);
                Assert.Equal("False", settings["wait_next_document"]);
                Assert.Equal("MULTI_PDF", settings["file_type"]);
                Assert.Equal(TestProgram.SettingUrl + "/imported", settings["imported_files_url"]);

                Post(TestProgram.SettingUrl + "/activations", "{\"event\": \"start\"}");
                program.WaitStatus(steps[3]);
                PostFile(settings["imported_files_url"], "scan.tif", "SCANDATA");
                Assert.Equal("SCANDATA", File.ReadAllText(Path.Combine(imageFolder, "scan.tif")));
                string echo = Post(TestProgram.SettingUrl + "/activations", "{\"event\": \"end\", \"result\": 0}");
                // The end event's result comes back in the reply and, being 0, leads to the normal
                // end status.
                Assert.Equal(0, new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(echo)["result"]);
                program.WaitStatus(steps[4]);
                // An answer-style DNS packet with this name is taken as the scanner's stop
                // request.
                scanner.Send(Scanner.Dns(0x84, false, "_lsomemfp._udp.local"));
                program.WaitStatus(steps[5]);
                Assert.Equal(steps.Length, program.Status().Length);
            }
            string log = TestProgram.TodayLog();
            foreach (string step in steps)
            {
                Assert.Contains(step, log);
            }
        }

        [Fact]
        public void ErrorPaths_ScannerErrorFileOutsideTheFolderAndTimeOut()
        {
            string escaped = "escaped-" + Guid.NewGuid().ToString("N") + ".tif";
            // A 200 ms timeout with 2 retries keeps the timeout path short: the watch stops on the
            // third timeout in a row.
            TestProgram.WriteIni(imageFolder, 200, 2);

            using (TestProgram program = new TestProgram())
            {
                Post(TestProgram.SettingUrl + "/activations", "{\"event\": \"end\", \"result\": 1}");
                program.WaitStatus("スキャナでエラーが発生");

                // The ..\ prefix would put the file in the temporary folder's parent; the test
                // expects a 500 answer and no file there.
                WebException refused = Assert.Throws<WebException>(() => PostFile(TestProgram.SettingUrl + "/imported", @"..\" + escaped, "X"));
                Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)refused.Response).StatusCode);
                program.WaitStatus("ファイル書込みに失敗");
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), escaped)));

                Stopwatch stopwatch = Stopwatch.StartNew();
                program.Register("127.0.0.1");
                program.WaitStatus("タイムアウトしました");
                // Three full timeout periods of 200 ms must pass before the count exceeds 2.
                Assert.True(stopwatch.ElapsedMilliseconds >= 3 * 200);
                System.Threading.Thread.Sleep(1000);
                // After another second only one timeout status is present, which shows that the
                // stopped watch raised no further messages.
                Assert.Single(program.Status(), s => s.Contains("タイムアウト"));
            }
            Assert.Contains("[E] [UdpWatch] スキャナとの通信がタイムアウトしました。", TestProgram.TodayLog());
        }
    }
}
