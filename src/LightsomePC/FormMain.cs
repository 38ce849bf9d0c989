/*
 * Shows the main window, which links a scanner's IP address to two channels: an HTTP server that
 * serves the scan settings and receives scan files, and a UDP watch thread that talks to the
 * scanner. The constructor maps every HTTP server event to a status message. Load starts the
 * server. The register button builds the settings URL with SetScanUrl and then starts a new watch
 * thread that is given that URL. Status from both channels goes through fileInfo.DataTrance and
 * comes back through fileInfo_OnTrance, which logs it and adds it to the list on the UI thread.
 * Closing the window saves the IP address and stops the server and any watch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using LightsomePC.Data;
using OneTouchScan.CP9500;
using RemoteTranceObject;

namespace LightsomePC
{
    /// <summary>
    /// メイン画面
    /// </summary>
    public class FormMain : Form
    {
        //-----------------------------------------------------
        // 定数定義
        //-----------------------------------------------------
        private const string THREAD_HTTP = "HttpServer";           // スレッド名称（HTTP）
        private const string THREAD_UDP = "UdpWatch";              // スレッド名称（UDP監視）
        /// <summary>
        /// The status sets the log level in fileInfo_OnTrance: STS_ERROR is logged as Error, and
        /// any other value as Info.
        /// </summary>
        private const int STS_NORMAL = 0;                          // スレッドステータス（正常）
        private const int STS_ERROR = 1;                           // スレッドステータス（エラー）
        /// <summary>
        /// The server's GET, activation and upload paths all sit under this path, and SetScanUrl
        /// puts the PC's address in front of it to form the URL that the scanner uses.
        /// </summary>
        private const string URL_WIDGET = "/widgets/ac99df63";     // スキャナ設定の受付パス

        //-----------------------------------------------------
        // メンバ変数
        //-----------------------------------------------------
        private TextBox txt_IPaddr;
        private Button btn_Regist;
        private ListBox lst_Status;

        private ScanToolSetting tlSet;                             // 設定管理パラメタ
        private ClassFileInfo fileInfo = new ClassFileInfo();      // 状態の取出し
        private HttpServer httpServer = new HttpServer();          // HTTPサーバ
        private ThreadUdpWatch udpWatch = null;                    // UDP監視
        private string strSettingUrl = null;                       // スキャナ設定の URL
        /// <summary>
        /// Counts UDP timeouts in a row; UdpTrance resets it on every other watch event, so only an
        /// unbroken run of timeouts can stop the watch.
        /// </summary>
        private int iTimeOutCnt = 0;                               // 連続タイムアウト回数

        //========================================================================
        // [機  能  名]　画面の初期化
        // [関  数  名]　FormMain
        // [引      数]　setting---設定管理パラメタ
        //========================================================================
        public FormMain(ScanToolSetting setting)
        {
            tlSet = setting;
            InitializeComponent();
            // Restores the address saved when the window last closed or the button was last
            // pressed, so Load can build the settings URL without a new entry.
            txt_IPaddr.Text = AppPropSave.Instance.txt_IPaddr_Text;

            fileInfo.OnTrance += new ClassFileInfo.CallEventHandler(fileInfo_OnTrance);

            // The + host makes the server listen on the configured port for any host name; only
            // the port, held as a string, comes from the settings file.
            httpServer.URL = string.Format("http://+:{0}/", tlSet.http_Port);
            httpServer.OutPath = tlSet.ImageSaveFolderPath;
            httpServer.Get_Condition = URL_WIDGET;
            httpServer.Post_Activate = URL_WIDGET + "/activations";
            httpServer.Post_DataFile = URL_WIDGET + "/imported";
            // Each server event only chooses a thread name, a status and a message; logging and
            // display happen in fileInfo_OnTrance.
            httpServer.HTTP_File_Recv_Start += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_NORMAL, "スキャンを開始しました。");
            httpServer.HTTP_File_Recv_End += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_NORMAL, "スキャンが正常に終了しました。");
            httpServer.HTTP_File_Recv_Err += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_ERROR, "スキャンデータの受信に失敗しました。");
            httpServer.HTTP_File_Write_Err += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_ERROR, "スキャンデータのファイル書込みに失敗しました。");
            httpServer.HTTP_SCANNER_Err += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_ERROR, "スキャナでエラーが発生しました。");
            httpServer.HTTP_COMM_Err += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_ERROR, "HTTP通信エラーが発生しました。");
            httpServer.HTTP_SEND_Err += (s, e) => fileInfo.DataTrance(THREAD_HTTP, STS_ERROR, "スキャナへのデータ送信に失敗しました。");
        }

        //========================================================================
        // [機  能  名]　画面の部品を作成する
        // [関  数  名]　InitializeComponent
        //========================================================================
        private void InitializeComponent()
        {
            Label lbl_IPaddr = new Label();
            txt_IPaddr = new TextBox();
            btn_Regist = new Button();
            lst_Status = new ListBox();

            lbl_IPaddr.Text = "スキャナのIPアドレス";
            lbl_IPaddr.SetBounds(12, 15, 130, 20);
            txt_IPaddr.Name = "txt_IPaddr";
            txt_IPaddr.SetBounds(145, 12, 200, 20);
            btn_Regist.Name = "btn_Regist";
            btn_Regist.Text = "登録";
            btn_Regist.SetBounds(355, 8, 80, 30);
            btn_Regist.Click += new EventHandler(btn_Regist_Click);
            lst_Status.Name = "lst_Status";
            lst_Status.SetBounds(12, 45, 423, 220);

            Controls.AddRange(new Control[] { lbl_IPaddr, txt_IPaddr, btn_Regist, lst_Status });
            ClientSize = new System.Drawing.Size(447, 277);
            Text = "OneTouchScan";
            Load += new EventHandler(FormMain_Load);
            FormClosed += new FormClosedEventHandler(FormMain_FormClosed);
        }

        //========================================================================
        // [機  能  名]　画面表示時：HTTPサーバを開始する
        // [関  数  名]　FormMain_Load
        //========================================================================
        private void FormMain_Load(object sender, EventArgs e)
        {
            // The server starts on every open, before any address is known, so activation and file
            // posts are accepted even before a scanner is registered; ScanSetting is assigned only
            // when SetScanUrl succeeds.
            httpServer.HttpStart();
            if (txt_IPaddr.Text.Length > 0)
            {
                // This only prepares the URL and the settings JSON; the UDP watch does not start
                // until the register button is pressed, and a bad address here only adds an error
                // status.
                SetScanUrl(txt_IPaddr.Text);
            }
        }

        //========================================================================
        // [機  能  名]　画面終了時：入力値を保存し、HTTPサーバとUDP監視を止める
        // [関  数  名]　FormMain_FormClosed
        //========================================================================
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Unsubscribing first keeps status raised during the shutdown below from being logged
            // or posted to the closing list.
            fileInfo.OnTrance -= new ClassFileInfo.CallEventHandler(fileInfo_OnTrance);
            AppPropSave.Instance.txt_IPaddr_Text = txt_IPaddr.Text;
            AppPropSave.SaveToXmlFile();
            httpServer.HttpStop();
            if (udpWatch != null)
            {
                // RequestStop only asks the watch to end; its thread is a background thread, so it
                // does not keep the process alive.
                udpWatch.RequestStop();
            }
        }

        //========================================================================
        // [機  能  名]　登録ボタン：スキャナの監視（UDP）を開始する
        // [関  数  名]　btn_Regist_Click
        //========================================================================
        private void btn_Regist_Click(object sender, EventArgs e)
        {
            // 入力されたIPアドレスを保存
            AppPropSave.Instance.txt_IPaddr_Text = txt_IPaddr.Text;
            // The address is saved before it is checked, so even one that SetScanUrl rejects comes
            // back on the next start.
            AppPropSave.SaveToXmlFile();

            // A rejected address returns here and leaves any running watch as it is.
            if (!SetScanUrl(txt_IPaddr.Text))
            {
                return;
            }
            if (udpWatch != null)
            {
                // Pressing the button while a watch runs replaces it: the old watch is asked to
                // stop and the new one starts with a timeout count of zero.
                udpWatch.RequestStop();
            }
            iTimeOutCnt = 0;

            udpWatch = new ThreadUdpWatch();
            udpWatch.SendIpAddr = txt_IPaddr.Text;
            udpWatch.SendPortNo = tlSet.remoteUdpPort;
            udpWatch.MyPortNo = tlSet.threadLocalUdpPort;
            udpWatch.TimeOut = tlSet.UdpRecvTimeout;
            udpWatch.UserName = Environment.UserName;
            udpWatch.PcName = Environment.MachineName;
            udpWatch.URL = strSettingUrl;
            // Timeouts go to a named handler because they add to the retry count; every other
            // event goes through UdpTrance, which resets it.
            udpWatch.UDP_WATCH_TimeOut += new EventHandler(udpWatch_UDP_WATCH_TimeOut);
            udpWatch.UDP_WATCH_ButtonSetError += (s, ev) => UdpTrance(STS_ERROR, "スキャナへのボタン登録に失敗しました。");
            udpWatch.UDP_WATCH_ButtonSetSucsess += (s, ev) => UdpTrance(STS_NORMAL, "スキャナへのボタン登録に成功しました。");
            udpWatch.UDP_WATCH_RcvPolling += (s, ev) => UdpTrance(STS_NORMAL, "スキャナから機器情報要求を受信しました。");
            udpWatch.UDP_WATCH_RcvStopRep += (s, ev) => UdpTrance(STS_NORMAL, "スキャナから停止依頼を受信しました。");
            udpWatch.UDP_WATCH_CommErr += (s, ev) => UdpTrance(STS_ERROR, "UDP通信エラーが発生しました。");

            // The watch loop runs on its own background thread so the form stays responsive and
            // closing the window does not wait for it.
            Thread thread = new Thread(new ThreadStart(udpWatch.UDP_PROC));
            thread.IsBackground = true;
            thread.Start();
            fileInfo.DataTrance(THREAD_UDP, STS_NORMAL, string.Format("スキャナ({0})の監視を開始しました。", txt_IPaddr.Text));
        }

        //========================================================================
        // [機  能  名]　UDP監視の状態通知（連続タイムアウト回数を戻す）
        // [関  数  名]　UdpTrance
        //========================================================================
        private void UdpTrance(int iSts, string strMessage)
        {
            // Any other event from the watch shows the link is alive, so the count of timeouts in
            // a row starts over.
            iTimeOutCnt = 0;
            fileInfo.DataTrance(THREAD_UDP, iSts, strMessage);
        }

        //========================================================================
        // [機  能  名]　UDP受信タイムアウト：リトライ回数を超えたら監視を止める
        // [関  数  名]　udpWatch_UDP_WATCH_TimeOut
        //========================================================================
        private void udpWatch_UDP_WATCH_TimeOut(object sender, EventArgs e)
        {
            string strConMessage;

            // Example: with a retry count of 2, the first and second timeouts only write debug
            // lines and the third stops the watch, so it ends after three timeout periods in a
            // row.
            iTimeOutCnt++;
            if (iTimeOutCnt > tlSet.UdpRecvTimeoutRetryCnt)
            {
                ((ThreadUdpWatch)sender).RequestStop();
                // UdpTrance also sets the count back to zero for the next watch.
                UdpTrance(STS_ERROR, "スキャナとの通信がタイムアウトしました。");
            }
            else
            {
                // Timeouts within the limit go only to the log at Debug level and are not shown in
                // the list.
                ToolLog.PutToolLog(OutputLevel.Debug, string.Format("[{0}] UDP受信タイムアウト({1}回目)", THREAD_UDP, iTimeOutCnt), out strConMessage);
            }
        }

        //========================================================================
        // [機  能  名]　スキャナに渡す URL を設定する
        // [関  数  名]　SetScanUrl
        // [引      数]　scannerIp---スキャナのIPアドレス
        // [返  却  値]　true:設定できた
        // [機能説明等]　PCのアドレスはスキャナへ向かうときのローカルIPv4アドレス
        //========================================================================
        private bool SetScanUrl(string scannerIp)
        {
            string strBaseUrl;
            try
            {
                strBaseUrl = string.Format("http://{0}:{1}", UdpCommunicate.GetLocalAddress(scannerIp, tlSet.remoteUdpPort), tlSet.http_Port);
            }
            catch (Exception ex)
            {
                fileInfo.DataTrance(THREAD_UDP, STS_ERROR, string.Format("スキャナのIPアドレスが不正です。({0})", ex.Message));
                return false;
            }

            ScanTemplate template = new ScanTemplate();
            template.IMPORTEDFILEPATH = strBaseUrl + httpServer.Post_DataFile;
            // A string dictionary serializes to a flat JSON object with one string value per key;
            // the server returns it on GET of the settings URL.
            Dictionary<string, string> json = new Dictionary<string, string>();
            json[ScanTemplate.KEY_SIDES] = template.SIDES;
            json[ScanTemplate.KEY_WAIT_NEXT_DOCUMENT] = template.WAITNEXTDOC;
            json[ScanTemplate.KEY_FEED] = template.FEED;
            json[ScanTemplate.KEY_DOCUMENT_TYPE] = template.DOCTYPE;
            json[ScanTemplate.KEY_RESOLUTION] = template.RESOLUTION;
            json[ScanTemplate.KEY_AUTO_DENSITY] = template.AUTODENSITY;
            json[ScanTemplate.KEY_DENSITY] = template.DENSITY;
            json[ScanTemplate.KEY_SIZE] = template.SIZE;
            json[ScanTemplate.KEY_FILE_TYPE] = template.FILETYPE;
            json[ScanTemplate.KEY_IMPORTED_FILES_URL] = template.IMPORTEDFILEPATH;
            httpServer.ScanSetting = new JavaScriptSerializer().Serialize(json);
            // These are set only after the JSON is ready, so a failed call keeps the previous URL
            // and settings.
            strSettingUrl = strBaseUrl + httpServer.Get_Condition;
            return true;
        }

        //========================================================================
        // [機  能  名]　スレッドからの状態：ステータス一覧に表示し、ツールログに出力する
        // [関  数  名]　fileInfo_OnTrance
        //========================================================================
        private void fileInfo_OnTrance(ClassFileInfo.ClassFileInfoEventArg e)
        {
            string strConMessage;
            // The list entry gets a local time prefix such as 14:05:09, while the log line carries
            // the thread name instead.
            string strMessage = string.Format("{0:HH:mm:ss} {1}", DateTime.Now, e.ThreadMsg);

            ToolLog.PutToolLog(e.ThreadSts == STS_ERROR ? OutputLevel.Error : OutputLevel.Info,
                               string.Format("[{0}] {1}", e.ThreadName, e.ThreadMsg), out strConMessage);
            // BeginInvoke posts the add to the form's UI thread and returns at once, so status
            // raised on the watch or server threads can update the list without waiting.
            BeginInvoke(new MethodInvoker(() => lst_Status.Items.Add(strMessage)));
        }
    }
}
