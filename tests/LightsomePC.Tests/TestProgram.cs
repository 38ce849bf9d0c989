/*
 * Runs the real program inside the test process and lets tests steer it. Static helpers write or
 * restore the settings file next to the program and read today's log. A TestProgram instance
 * starts Main on its own STA thread and reaches the window's controls through Invoke. Scanner
 * plays the scanner's UDP side on the loopback address. The ports here must match those written by
 * WriteIni so the program's watch and the fake scanner reach each other.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace LightsomePC.Tests
{
    /// <summary>
    /// テスト用: 実行フォルダの OneTouchScan.ini を書き換え、プログラムを Main から起動して画面を操作する
    /// </summary>
    internal sealed class TestProgram : IDisposable
    {
        public const int WatchPort = 53650;
        public const int ScannerPort = 53652;
        public const int HttpPort = 58180;
        public static readonly string SettingUrl = "http://127.0.0.1:" + HttpPort + "/widgets/ac99df63";
        public static readonly string ExeDir = Path.GetDirectoryName(typeof(FormMain).Assembly.Location);
        public static readonly string IniPath = Path.Combine(ExeDir, "OneTouchScan.ini");
        /// <summary>
        /// Read when the class is first used, before any test rewrites the file, so RestoreIni can
        /// put the original back.
        /// </summary>
        public static readonly string ShippedIni = File.ReadAllText(IniPath);

        private readonly Thread thread;
        public readonly Form Form;

        /// <summary>テスト用の設定ファイル（元に戻すのは RestoreIni）</summary>
        public static void WriteIni(string imageFolder, int timeOut = 3000, int retry = 20)
        {
            File.WriteAllText(IniPath, string.Format(
                "[Mode]\nLogSaveMonth=3\n[Folder]\nImageSaveFolder={0}\n[Communicate]\nUDP_THREAD_PROC_PORT={1}\n" +
                "UDP_COMMAND_PROC_PORT=53651\nUDP_REMOTE_PORT={2}\nUDP_RECV_TIMEOUT={3}\nUDP_RECV_TIMEOUT_RETRY={4}\nHTTP_PORT_NO={5}\n",
                imageFolder, WatchPort, ScannerPort, timeOut, retry, HttpPort));
        }

        public static void RestoreIni()
        {
            File.WriteAllText(IniPath, ShippedIni);
        }

        /// <summary>プログラムを起動し、メイン画面が開くまで待つ</summary>
        public TestProgram()
        {
            // Main calls Application.Run, which needs a single-threaded apartment, so it runs on
            // its own STA thread; the call returns when the window closes.
            thread = new Thread(() => typeof(FormMain).Assembly.EntryPoint.Invoke(null, null));
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Invoke needs a created window handle, so the wait covers both the open form and its
            // handle; it fails after 10 seconds.
            WaitUntil(() => Application.OpenForms.Count > 0 && Application.OpenForms[0].IsHandleCreated, "画面が開かない");
            Form = Application.OpenForms[0];
            // A first Invoke returns only once the UI thread's message loop has handled it.
            Ui(() => 0);
        }

        public T Ui<T>(Func<T> func)
        {
            return (T)Form.Invoke(func);
        }

        public Control Find(string name)
        {
            return Ui(() => Form.Controls.Find(name, true)[0]);
        }

        public void Register(string ip)
        {
            Ui(() => Find("txt_IPaddr").Text = ip);
            Ui(() => { ((Button)Find("btn_Regist")).PerformClick(); return 0; });
        }

        public string[] Status()
        {
            return Ui(() => ((ListBox)Find("lst_Status")).Items.Cast<string>().ToArray());
        }

        public void WaitStatus(string text)
        {
            WaitUntil(() => Status().Any(s => s.Contains(text)), "表示されない: " + text);
        }

        public void Dispose()
        {
            // Closing raises FormClosed, which saves the IP address and stops the server and the
            // watch; Application.Run then returns and Main ends, which Join waits for.
            Ui(() => { Form.Close(); return 0; });
            thread.Join();
        }

        public static string TodayLog()
        {
            string path = Path.Combine(ExeDir, "Log", DateTime.Now.ToString("yyyyMM"), DateTime.Now.ToString("yyyyMMdd") + ".log");
            return File.ReadAllText(path, Encoding.GetEncoding("shift_jis"));
        }

        public static void WaitUntil(Func<bool> done, string message)
        {
            DateTime limit = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.Now < limit, message);
                Thread.Sleep(50);
            }
        }
    }

    /// <summary>
    /// テスト用: 127.0.0.1 のスキャナ役（UDP）
    /// </summary>
    internal sealed class Scanner : IDisposable
    {
        /// <summary>
        /// Bound to the port the settings give as the scanner's port, so everything the program
        /// sends to the scanner arrives here.
        /// </summary>
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, TestProgram.ScannerPort));

        /// <summary>DNS 形式の要求（flags、質問 1件 または 回答 1件の名前）</summary>
        public static byte[] Dns(byte flags, bool question, string name)
        {
            // The third byte holds the flags; a question packet sets the question count to 1,
            // otherwise the answer count is 1. The name and the type and class fields follow.
            byte[] header = { 0, 0, flags, 0, 0, (byte)(question ? 1 : 0), 0, (byte)(question ? 0 : 1), 0, 0, 0, 0 };
            return header.Concat(Name(name)).Concat(new byte[] { 0, 12, 0, 1 }).ToArray();
        }

        /// <summary>長さ付きラベルの名前（0 で終わる）</summary>
        public static byte[] Name(string name)
        {
            var data = new System.Collections.Generic.List<byte>();
            foreach (string label in name.Split('.'))
            {
                data.Add((byte)label.Length);
                data.AddRange(Encoding.ASCII.GetBytes(label));
            }
            data.Add(0);
            return data.ToArray();
        }

        public void Send(byte[] data)
        {
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, TestProgram.WatchPort));
        }

        public void Send(string text)
        {
            Send(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>応答があるまで機器情報要求を繰り返す（監視がポートを開く前の要求は届かない）</summary>
        public byte[] Poll()
        {
            IPEndPoint from = null;
            udp.Client.ReceiveTimeout = 500;
            // Up to 21 queries, 500 ms apart: at i = 20 the filter no longer matches and the
            // timeout is thrown.
            for (int i = 0; ; i++)
            {
                Send(Dns(0x00, true, "_lsometoolmngr._udp.local"));
                try
                {
                    return udp.Receive(ref from);
                }
                catch (SocketException) when (i < 20)
                {
                }
            }
        }

        /// <summary>ポーリング応答の TXT 文字列（名前、タイプ・クラス・TTL・長さを読み飛ばす）</summary>
        public static string[] TxtStrings(byte[] rsp)
        {
            var list = new System.Collections.Generic.List<string>();
            int i = 12;
            // Walks the length-prefixed labels of the name after the 12-byte header and stops at
            // its zero byte.
            while (rsp[i] != 0)
            {
                i += rsp[i] + 1;
            }
            // Checks type 16, class 1, TTL 120 and a two-byte length equal to the bytes that
            // follow; the high byte must be 0, so the TXT data must be under 256 bytes.
            Assert.Equal(new byte[] { 0, 16, 0, 1, 0, 0, 0, 120, 0, (byte)(rsp.Length - i - 11) }, rsp.Skip(i + 1).Take(10).ToArray());
            for (i += 11; i < rsp.Length; i += rsp[i] + 1)
            {
                list.Add(Encoding.UTF8.GetString(rsp, i + 1, rsp[i]));
            }
            return list.ToArray();
        }

        public void Dispose()
        {
            udp.Close();
        }
    }
}
