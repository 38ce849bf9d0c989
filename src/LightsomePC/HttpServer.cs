/*
 * Runs an HttpListener that talks with a scanner and dispatches each request by exact match of its
 * raw URL against three configured paths. A GET returns the ScanSetting text; a status POST is
 * echoed back and turned into start, success or error events; a data POST is stored as a file in
 * OutPath. HttpStart needs URL and the path properties set first, and it arms one asynchronous
 * accept that HttpOnRequest re-arms after each request until HttpStop stops and closes the
 * listener. Results and failures reach the caller only through the public events, raised on the
 * listener's callback thread.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

namespace LightsomePC
{
    /// <summary>
    /// Holds the listener and the settings that the request callback reads; the properties are
    /// plain field wrappers with no checks.
    /// </summary>
    public sealed class HttpServer
    {
        #region 定義
        /// <summary>スキャン要求イベント処理</summary>
        public event EventHandler HTTP_File_Recv_Start;
        /// <summary>ファイル受信正常終了イベント処理</summary>
        public event EventHandler HTTP_File_Recv_End;
        /// <summary>ファイル受信エラー発生イベント処理</summary>
        public event EventHandler HTTP_File_Recv_Err;
        /// <summary>ファイル書込み失敗発生イベント処理</summary>
        public event EventHandler HTTP_File_Write_Err;
        /// <summary>スキャナエラー発生イベント処理</summary>
        public event EventHandler HTTP_SCANNER_Err;
        /// <summary>通信エラー発生イベント処理</summary>
        public event EventHandler HTTP_COMM_Err;
        /// <summary>スキャナへのデータ送信エラー発生イベント処理</summary>
        public event EventHandler HTTP_SEND_Err;

        /// <summary>URL</summary>
        private string strURL;
        /// <summary>スキャン画像出力先フォルダ名</summary>
        private string strOutPath;
        /// <summary>スキャン画像ファイル名</summary>
        private string strFileName;

        /// <summary>
        /// When true, RecvFileWrite names the file from FileName, a time stamp and FileSuffix; when
        /// false it takes the name from the request body.
        /// </summary>
        private bool blFilenNameSts;

        /// <summary>拡張子</summary>
        private string strFileSuffix;

        /// <summary>GET受付URL</summary>
        private string strGet_Condition;
        /// <summary>POST受付URL （スキャンデータ）</summary>
        private string strPost_DataFile;
        /// <summary>POST受付URL （スキャン状態通知）</summary>
        private string strPost_EventStatus;
        /// <summary>POST受付URL （スキャン状態通知）</summary>
        private string strPost_Activate;
        /// <summary>GET返信データ（スキャナ側設定）</summary>
        private string strScanSetting;

        /// <summary>Webスキャン用リスナー</summary>
        private HttpListener listener;

        /// <summary>排他制御用オブジェクト</summary>
        private readonly object lockObj = new object();
        #endregion


        #region プロパティ
        /// <summary>URL</summary>
        public string URL
        {
            get { return this.strURL; }
            set { this.strURL = value; }
        }

        /// <summary>OutPath</summary>
        public string OutPath
        {
            get { return this.strOutPath; }
            set { this.strOutPath = value; }
        }

        /// <summary>FileName</summary>
        public string FileName
        {
            get { return this.strFileName; }
            set { this.strFileName = value; }
        }

        /// <summary>FileSuffix</summary>
        public string FileSuffix
        {
            get { return this.strFileSuffix; }
            set { this.strFileSuffix = value; }
        }

        public bool FilenNameSts
        {
            get { return this.blFilenNameSts; }
            set { this.blFilenNameSts = value; }
        }


        /// <summary>Get_Condition</summary>
        public string Get_Condition
        {
            get { return this.strGet_Condition; }
            set { this.strGet_Condition = value; }
        }

        /// <summary>Post_DataFile</summary>
        public string Post_DataFile
        {
            get { return this.strPost_DataFile; }
            set { this.strPost_DataFile = value; }
        }

        /// <summary>Post_EventStatus</summary>
        public string Post_EventStatus
        {
            get { return this.strPost_EventStatus; }
            set { this.strPost_EventStatus = value; }
        }
        /// <summary>Post_Activate</summary>
        public string Post_Activate
        {
            get { return this.strPost_Activate; }
            set { this.strPost_Activate = value; }
        }
        /// <summary>ScanSetting</summary>
        public string ScanSetting
        {
            get { return this.strScanSetting; }
            set { this.strScanSetting = value; }
        }
        #endregion



        #region メソッド
        #endregion


        /// <summary>
        /// http通信部分 ： リスナー処理 開始
        /// </summary>
        public void HttpStart()
        {
            //*************************************************
            // リスナー開始
            //*************************************************
            listener = new HttpListener();
            // The prefix must be in HttpListener's form, ending with "/", or Add throws; call
            // HttpStop before starting again, because the field is overwritten here.
            listener.Prefixes.Add(strURL);
            // A prefix that cannot be opened makes Start throw straight to the caller of
            // HttpStart.
            listener.Start();
            // Only one pending accept exists at a time; HttpOnRequest re-arms it after each
            // request, also after a request that failed.
            listener.BeginGetContext(new AsyncCallback(HttpOnRequest), listener);
        }//HttpStart

        /// <summary>
        /// http通信部分 ： リスナー処理 終了
        /// </summary>
        public void HttpStop()
        {
            // リスナー終了
            if (listener != null)
            {
                // Stop is tried first; if it throws, Abort drops the listener and any queued
                // requests instead.
                try
                {
                    listener.Stop();
                }
                catch (Exception)
                {
                    try
                    {
                        listener.Abort();
                    }
                    catch (Exception)
                    {
                        // 何もしない
                    }
                }
                // Close runs even after a successful Stop to release the listener, with its own
                // Abort fallback, so HttpStop does not throw from these steps.
                try
                {
                    listener.Close();
                }
                catch (Exception)
                {
                    try
                    {
                        listener.Abort();
                    }
                    catch (Exception)
                    {
                        // 何もしない
                    }
                }
                // Clearing the field makes a second HttpStop do nothing.
                listener = null;
            }
        }//HttpStop

        /*******************************/
        /* ここから以下はHTTP            */
        /*******************************/
        /// <summary>
        ///  HTTP 通信処理
        /// </summary>
        public void HttpOnRequest(IAsyncResult result)
        {        
            string request_URL = null;
            string state = null;
            bool blRecvErr = false;

            // These are declared outside the try so the finally block can close whatever was
            // opened; only res is assigned in this method.
            HttpListenerContext ctx = null;
            HttpListenerResponse res = null;
            StreamReader sr = null;
            StreamWriter sw = null;
            try
            {
                // Completes the pending accept; once the listener is stopped or closed this
                // throws, and the catches below handle it.
                ctx = listener.EndGetContext(result);
                res = null;
                sr = null;
                sw = null;
            
                res = ctx.Response;

                // RawUrl holds the path plus any query string, so the three comparisons below need
                // an exact, case-sensitive match; any other URL is answered only by closing the
                // response in the finally block, with the default status.
                request_URL = ctx.Request.RawUrl;

                if (this.strPost_DataFile == request_URL)
                {
                    // スキャンデータ転送
                    try
                    {
                        // Receive and save errors are raised as events inside RecvFileWrite, so
                        // here they only turn the scanner's reply into a 500.
                        RecvFileWrite(ctx);
                    }
                    catch
                    {
                        // The failure was already reported by RecvFileWrite's events; the flag
                        // only selects the 500 reply.
                        blRecvErr = true;
                    }
                    
                    try
                    {
                        if (blRecvErr)
                        {
                            // 受信・書込みエラーをスキャナに返す
                            SendResponse(ctx, 500, "Internal Server Error", false, null);
                        }
                        else
                        {
                            // SendFileRecvEnd replies with an empty 201 body whatever name is
                            // passed.
                            SendFileRecvEnd(ctx, "test");
                        }
                    }
                    catch
                    {
                        // Only a failure while writing the reply reaches here; the file result was
                        // reported before.
                        HTTP_SEND_Err(this, EventArgs.Empty);
                    }
                }
                else if (this.strGet_Condition == request_URL)
                {
                    // スキャナ側設定情報の送信
                    try
                    {
                        // Answers the GET with status 200 and the ScanSetting text.
                        SetSendData(ctx);
                    }
                    catch
                    {
                        HTTP_SEND_Err(this, EventArgs.Empty);
                    }
                }
                else if (this.strPost_Activate == request_URL)
                {
                    // イベント通信処理
                    try
                    {
                        // SendActivations writes the reply to the scanner before it returns, so
                        // the events below are raised only after the scanner has its answer.
                        state = SendActivations(ctx);

                        // A null state, when the body held neither a start nor an end event,
                        // raises no event.
                        if ("SCAN_START" == state)
                        {
                            HTTP_File_Recv_Start(this, EventArgs.Empty);
                        }
                        else if ("SCAN_SUCSESS" == state)
                        {
                            HTTP_File_Recv_End(this, EventArgs.Empty);
                        }
                        else if ("SCAN_ERROR" == state)
                        {
                            HTTP_SCANNER_Err(this, EventArgs.Empty);
                        }
                    }
                    catch
                    {
                        HTTP_SEND_Err(this, EventArgs.Empty);
                    }
                }

                // 次の受付処理
                if (listener.IsListening)
                {
                    // Re-arming after the work is done keeps a single accept pending, so requests
                    // are handled one after another and a slow event handler delays the next one.
                    listener.BeginGetContext(new AsyncCallback(HttpOnRequest), listener);
                }
            }
            catch (ObjectDisposedException)
            {
                //管理していないリソースが破棄された場合
            }
            catch
            {
                // スキャン状態通信エラー
                try
                {
                    // Exceptions from the handler are swallowed so the re-arm below still runs.
                    HTTP_COMM_Err(this, EventArgs.Empty);
                }
                catch
                {
                    // 何もしない
                }
                
                // 次の受付処理（エラーでも受付を続ける）
                try
                {
                    // Unlike the ObjectDisposedException case, which ends the accept chain, other
                    // failures keep accepting while the listener is still listening.
                    if (listener.IsListening)
                    {
                        listener.BeginGetContext(new AsyncCallback(HttpOnRequest), listener);
                    }
                }
                catch
                {
                    // 何もしない
                }
            }finally
            {
                //ストリームを閉じる
                try
                {
                    //****************************
                    if (sw != null)
                    {
                        sw.Close();
                    }
                    if (sr != null)
                    {
                        sr.Close();
                    }
                    if (res != null)
                    {
                        // Closing the response sends it when nothing else did, such as the
                        // bodiless 500 reply or an unmatched path; after a reply with a body it
                        // releases the response.
                        res.Close();
                    }
                }
                catch(Exception)
                {
                    // 何もしない
                }
                                
            }
        }//HttpOnRequest

        /// <summary>
        ///  ファイル受信処理
        /// </summary>
        private void RecvFileWrite(HttpListenerContext ctx)
        {
            string header;
            string [] RecvData = new string[11];
            byte [] buffer = new byte[2048];
            // One header line, CR LF included, must fit in 200 bytes; a longer line pushes the
            // index past 199 and the throw is handled as a receive error.
            byte[] buf = new byte[200];
            int readSize;
            int cnt = 0;
            int cnt2 = 0;
            string tNowTime = null;

            HttpListenerRequest req;
            Encoding enc = System.Text.Encoding.UTF8;

            try
            {

                req = ctx.Request;

                Stream st = req.InputStream;

                BinaryReader reader = new BinaryReader(st);

                //// ヘッダー部分読み込み
                try
                {
                    for (; cnt < 11; cnt++)
                    {
                        //rn
                        cnt2 = 0;

                        while (true)
                        {
                            // ReadByte throws EndOfStreamException when the body ends before 11
                            // lines are read.
                            buf[cnt2] = reader.ReadByte();

                            // A line ends at the first CR LF pair, which stays in buf; for
                            // "abc\r\n" the loop stops with cnt2 at 4 and the rest of buf still
                            // zero.
                            if (0 < cnt2 && 13 == buf[cnt2 - 1] && 10 == buf[cnt2])
                            {
                                break;
                            }

                            cnt2++;
                        }
                        // All 200 bytes are decoded, so the unused zero bytes become '\0'
                        // characters, which is why '\0' is stripped with CR and LF below.
                        RecvData[cnt] = enc.GetString(buf);
                        // A fresh buffer keeps a short line from inheriting bytes of a longer
                        // earlier line.
                        buf = new byte[200];
                    }
                }
                catch (Exception e)
                {
                    // The rethrown exception is caught by the outer catch, so a header failure
                    // raises both HTTP_File_Recv_Err and HTTP_File_Write_Err.
                    HTTP_File_Recv_Err(this, EventArgs.Empty);
                    throw new Exception(string.Format("転送ファイル受信に失敗しました。"), e);
                }
                header = RecvData[5];
                header = header.Replace("\r", "");
                header = header.Replace("\n", "");
                header = header.Replace("\0", "");
                

                if (FilenNameSts)
                {
                    // At 14:05:09.123 this gives "_140509123", so FileName "scan", FileSuffix
                    // ".tif" and OutPath "C:\out" make "C:\out\scan_140509123.tif"; the suffix
                    // must carry its own dot, and two files in the same millisecond share a name
                    // and the later one replaces the earlier.
                    tNowTime = String.Format("_{0:HHmmssfff}", System.DateTime.Now);
                    header = OutPath + @"\" + strFileName + tNowTime + FileSuffix;
                }
                else
                {
                    // A name from the body that resolves outside OutPath makes CombineInFolder
                    // throw IOException.
                    header = CombineInFolder(OutPath, header);
                }

                ////ファイル書き込み処理
                using (FileStream fs = new FileStream(header, FileMode.Create, FileAccess.ReadWrite))
                {
                    // Copies the rest of the body in 2048-byte chunks until the stream is
                    // exhausted.
                    while (true)
                    {
                        //読み込んだバイト数を取得
                        try
                        {
                            // Everything after the 11 header lines is written into the file; the
                            // closing multipart boundary is cut off after the loop.
                            readSize = reader.Read(buffer, 0, 2048);
                        }
                        catch(Exception e)
                        {
                            throw new Exception(string.Format("転送ファイル受信に失敗しました。"), e);
                        }

                        //0になったら終了
                        if (readSize == 0)
                        {
                            // Read returns 0 only when the request body has ended.
                            break;
                        }

                        fs.Write(buffer, 0, readSize);
                    }
                    // 終端のバウンダリ（"\r\n" + 1行目 + "--"）以降はファイルに含めない
                    string strClose = "\r\n" + RecvData[0].Replace("\r", "").Replace("\n", "").Replace("\0", "") + "--";
                    // Only the last strClose.Length + 2 bytes are searched: the closing boundary
                    // plus the CR LF that may follow it; Math.Min keeps the read inside a very
                    // short file, and reading back here is why the stream is opened ReadWrite.
                    byte[] tail = new byte[Math.Min(fs.Length, strClose.Length + 2)];
                    // Example: boundary line "--abc" gives strClose "\r\n--abc--" (9 chars), so
                    // the last 11 bytes are read; a file ending "DATA\r\n--abc--\r\n" yields
                    // exactly that tail.
                    fs.Seek(-tail.Length, SeekOrigin.End);
                    fs.Read(tail, 0, tail.Length);
                    // ASCII decoding maps one byte to one char, so the char index found is also
                    // the byte offset inside tail; in the example iClosePos is 0.
                    int iClosePos = Encoding.ASCII.GetString(tail).LastIndexOf(strClose, StringComparison.Ordinal);
                    if (iClosePos >= 0)
                    {
                        // Cuts the file at the start of the closing boundary, leaving "...DATA" in
                        // the example; if the boundary is not found the file keeps every byte
                        // written.
                        fs.SetLength(fs.Length - tail.Length + iClosePos);
                    }
                    fs.Flush();
                }
            }
            catch (Exception e)
            {
                // 書込みエラー
                HTTP_File_Write_Err(this, EventArgs.Empty);
                // Every failure in this method, including the folder check and header errors, ends
                // here and raises HTTP_File_Write_Err before HttpOnRequest turns it into a 500
                // reply.
                throw new Exception(string.Format("スキャンデータのファイル書込みに失敗しました。"), e);
            }
        }//RecvFileWrite

        /// <summary>
        ///  スキャナへのデータ送信処理
        /// </summary>
        private void SetSendData(HttpListenerContext ctx)
        {
            byte [] buffer = null;
            string sDescription = null;
            int iCode = 400;

            try
            {
                // GetBytes throws ArgumentNullException when ScanSetting is null, which
                // HttpOnRequest reports as HTTP_SEND_Err.
                buffer = System.Text.Encoding.UTF8.GetBytes(this.strScanSetting);

                // The description is read while the response still has its default status and is
                // passed back unchanged with the new code.
                sDescription = ctx.Response.StatusDescription;
                iCode = 200;

                SendResponse(ctx, iCode, sDescription, false, buffer);

            }
            catch (Exception e)
            {
                throw new Exception(string.Format("スキャナへのデータ送信(HTTP)に失敗しました。"), e);
            }

        }//SetSendData

        /// <summary>
        ///  ファイル受信結果の送信処理
        /// </summary>
        private void SendFileRecvEnd(HttpListenerContext ctx, string strRecvFileName)
        {
            byte[] buffer = null;
            string strBuffer = "";
            string sDescription = null;
            int iCode = 400;

            try
            {
                // The body is an empty array rather than null, so SendResponse sets a content type
                // and writes a zero-length body.
                iCode = 201;
                buffer = System.Text.Encoding.UTF8.GetBytes(strBuffer);

                sDescription = ctx.Response.StatusDescription;

                SendResponse(ctx, iCode, sDescription, false, buffer);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("スキャナへのデータ送信(HTTP)に失敗しました。"), e);
            }

        }//SendFileRecvEnd

        /// <summary>
        ///  スキャンイベントの送信処理
        /// </summary>
        private string SendActivations(HttpListenerContext ctx)
        {
            byte [] buffer = null;
            string [] RecvData1;
            string[] RecvData2;
            string sEvent = null;
            string sRecvData = null;
            string sRecvData2 = null;
            string sRecvData3 = null;
            string sDescription = null;
            // Stays "SUCSESS" unless some result field has a value other than "0".
            string RecvStatus = "SUCSESS";
            string ret = null;
            int iCode = 400;

            HttpListenerRequest req = null;

            req = ctx.Request;
            try
            {

                Stream st = req.InputStream;
                Encoding enc = req.ContentEncoding;

                StreamReader reader = new StreamReader(st, enc);

                sRecvData = reader.ReadToEnd();
                // Strips quotes, newlines, backslashes, spaces and braces so that {"event":
                // "start", "result": 0} flattens to event:start,result:0 for the comma and colon
                // splits below.
                sRecvData2 = sRecvData.Replace("\"", "");
                sRecvData2 = sRecvData2.Replace("\n", "");
                sRecvData2 = sRecvData2.Replace("\\", "");
                sRecvData2 = sRecvData2.Replace(" ", "");
                sRecvData2 = sRecvData2.Replace("{", "");
                sRecvData2 = sRecvData2.Replace("}", "");

                RecvData1 = sRecvData2.Split(',');

                foreach (string tRecvData in RecvData1)
                {
                    // Only the first two parts are read; fields that do not match the two keys are
                    // ignored.
                    RecvData2 = tRecvData.Split(':');

                    // A later event field overrides an earlier one.
                    if (RecvData2[0] == "event")
                    {
                        if (RecvData2[1] == "start")
                        {
                            sEvent = "SCAN_START";
                        }
                        else if (RecvData2[1] == "end")
                        {
                            sEvent = "SCAN_END";
                        }
                    }

                    // Any result field other than "0", for example result:2, marks the scan as
                    // failed, even if another result field was "0".
                    if (RecvData2[0] == "result" && RecvData2[1] != "0")
                    {
                        RecvStatus = "ERROR";
                    }
                }

                // The reply body depends on the event: the start body is echoed exactly as
                // received.
                if (sEvent == "SCAN_START")
                {
                    // スキャン要求中
                    sRecvData3 = sRecvData;
                }
                else if (sEvent == "SCAN_END")
                {
                    // スキャン要求解除
                    sRecvData = sRecvData.Replace(" ", "");
                    // For the end event, spaces are removed from the original text, whose quotes
                    // and newlines remain, and it is split at commas so fields can be dropped by
                    // key.
                    RecvData1 = sRecvData.Split(',');

                    foreach (string tRecvData in RecvData1)
                    {
                        RecvData2 = tRecvData.Split(':');

                        // Drops each field whose key part equals a newline followed by
                        // "deviceDateTime" in quotes; every other field is kept in order.
                        if (RecvData2[0] != "\n\"deviceDateTime\"")
                        {
                            // Rejoins kept fields with commas, with no comma before the first.
                            sRecvData3 += (sRecvData3 == null ? "" : ",") + tRecvData;
                        }
                    }

                    // Puts a fixed dateTime field before every closing brace; if no brace is left,
                    // nothing is added.
                    sRecvData3 = sRecvData3.Replace("}", ",\"dateTime\": \"2009-08-26T02:40:50+09:00\" }");

                }
                
                iCode = 201;
                // With neither a start nor an end event sRecvData3 is still null, GetBytes throws,
                // and HttpOnRequest raises HTTP_SEND_Err instead of any scan event.
                buffer = System.Text.Encoding.UTF8.GetBytes(sRecvData3);

                sDescription = ctx.Response.StatusDescription;

                // The reply is written before the state is worked out, so a failed reply means no
                // state is returned.
                SendResponse(ctx, iCode, sDescription, false, buffer);


            }
            catch (Exception e)
            {
                throw new Exception(string.Format("スキャナへのデータ送信(HTTP)に失敗しました。"), e);
            }


            // スキャン状態を返す
            switch (sEvent)
            {
                // Only the end event is split by RecvStatus into SCAN_ERROR or SCAN_SUCSESS;
                // SCAN_END itself is never returned.
                case "SCAN_START":
                    // スキャン要求
                    ret = "SCAN_START";
                    break;
                case "SCAN_END":
                    // スキャン要求解除
                    if ("ERROR" == RecvStatus)
                    {
                        ret = "SCAN_ERROR";
                    }
                    else if ("SUCSESS" == RecvStatus)
                    {
                        ret = "SCAN_SUCSESS";
                    }
                    break;
            }

            // Null when no start or end event was found.
            return ret;
        }//SendActivations





        /// <summary>
        /// レスポンス送信
        /// </summary>
        /// <param name="context"></param>
        /// <param name="code"></param>
        /// <param name="description"></param>
        /// <param name="keepalive"></param>
        /// <param name="body"></param>
        private static void SendResponse(HttpListenerContext context, int code, string description, bool keepalive, byte[] body)
        {
            // The content type is set only for replies that carry a body.
            string type = "application/x-www-form-urlencoded; charset=utf-8";

            context.Response.StatusCode = code;
            context.Response.StatusDescription = description;
            context.Response.ProtocolVersion = HttpVersion.Version11;
            // KeepAlive false asks for the connection to be closed after this reply.
            context.Response.KeepAlive = keepalive;

            // 「？」ヘッダでＨＴＴＰ通信といていることが分からない場合があるので、明示的にレスポンスヘッダを追加する
            context.Response.RedirectLocation = "http://127.0.0.1:58080/widgets/ac99df63/imported/20090825213047486_0001.tif";

            // Without a body the response is only fully sent when the caller closes it, which
            // HttpOnRequest does in its finally block.
            if (body != null)
            {
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;

                context.Response.OutputStream.Write(body, 0, body.Length);
                // Closing the output stream after writing the full ContentLength64 bytes completes
                // the reply.
                context.Response.OutputStream.Close();
            }
            else
            {
                context.Response.ContentLength64 = 0;
            }
        }//SendResponse
        
        /// <summary>
        ///  ファイル受信処理
        /// </summary>
        private void RecvFileWrite_Save(HttpListenerContext ctx)
        {
            // Parses the 11 header lines and names the file as RecvFileWrite does, but copies the
            // remaining body as is, so the closing multipart boundary stays in the file.
            string header;
            string[] RecvData = new string[11];
            byte[] buffer = new byte[2048];
            byte[] buf = new byte[200];
            int readSize;
            int cnt = 0;
            int cnt2 = 0;
            string tNowTime = null;

            HttpListenerRequest req;
            Encoding enc = System.Text.Encoding.UTF8;

            try
            {
                req = ctx.Request;

                Stream st = req.InputStream;
                
                BinaryReader reader = new BinaryReader(st);

                //// ヘッダー部分読み込み
                try
                {
                    for (; cnt < 11; cnt++)
                    {
                        //rn
                        cnt2 = 0;

                        while (true)
                        {
                            buf[cnt2] = reader.ReadByte();

                            if (0 < cnt2 && 13 == buf[cnt2 - 1] && 10 == buf[cnt2])
                            {
                                break;
                            }

                            cnt2++;
                        }
                        RecvData[cnt] = enc.GetString(buf);
                        buf = new byte[200];
                    }
                }
                catch (Exception e)
                {
                    // As in RecvFileWrite, the rethrow is caught by the outer catch, so both
                    // receive and write error events are raised.
                    HTTP_File_Recv_Err(this, EventArgs.Empty);
                    throw new Exception(string.Format("転送ファイル受信に失敗しました。"), e);
                }

                header = RecvData[5];
                header = header.Replace("\r", "");
                header = header.Replace("\n", "");
                header = header.Replace("\0", "");

                if (FilenNameSts)
                {
                    tNowTime = String.Format("_{0:HHmmssfff}", System.DateTime.Now);
                    header = OutPath + @"\" + strFileName + tNowTime + FileSuffix;
                }
                else
                {
                    header = CombineInFolder(OutPath, header);
                }

                ////ファイル書き込み処理
                using (FileStream fs = new FileStream(header, FileMode.Create, FileAccess.Write))
                {
                    while (true)
                    {
                        //読み込んだバイト数を取得
                        try
                        {
                            readSize = reader.Read(buffer, 0, 2048);
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format("転送ファイル受信に失敗しました。"), e);
                        }

                        //0になったら終了
                        if (readSize == 0)
                        {
                            break;
                        }

                        fs.Write(buffer, 0, readSize);
                    }

                    // The file is opened write-only since nothing is read back.
                    fs.Flush();
                }

            }
            catch (Exception e)
            {
                // 書込みエラー
                HTTP_File_Write_Err(this, EventArgs.Empty);
                throw new Exception(string.Format("スキャンデータのファイル書込みに失敗しました。"), e);
            }
        }//RecvFileWrite_Save

        /// <summary>
        ///  出力先フォルダ内のファイルパスを作成する
        /// </summary>
        private static string CombineInFolder(string folder, string name)
        {
            // This unnormalized string is what the caller opens; the lines below only check where
            // it resolves.
            string path = folder + @"\" + name;
            // The added separator makes the check match whole folder names, so "C:\out" does not
            // accept "C:\output\x".
            string baseFull = Path.GetFullPath(folder + @"\");
            string full = Path.GetFullPath(path);
            // Example: folder "C:\out" and name "..\x.tif" resolve to "C:\x.tif", outside
            // "C:\out\", and are refused; an empty name resolves to the folder itself and fails
            // the length test; case is ignored for Windows paths.
            if (!full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase) || full.Length <= baseFull.Length)
            {
                throw new IOException("出力先フォルダ外のファイル名です。");
            }
            // Returns the concatenated path, which resolves to the checked full path.
            return path;
        }//CombineInFolder
    }//class
}//namespace
