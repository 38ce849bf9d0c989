/*
 * Runs a blocking UDP listen loop on the configured local port and turns each received packet into
 * an event: timeout, stop request, polling, button registration success or failure, or
 * communication error. The properties must be set before UDP_PROC starts. Polling packets are
 * answered with a response built from the user name, PC name, URL and button password, sent to the
 * configured send address and port rather than the sender. RequestStop sets a volatile flag that
 * the loop checks between receives.
 */
using System;
using OneTouchScan.CP9500;
using System.Text;

namespace LightsomePC {
	/// <summary> * 2009/12/08　17000-510　Startとは別にしておく </summary>
	class ThreadUdpWatch {
		//-----------------------------------------------------
		// 定数定義
		//-----------------------------------------------------
		private const string cstrService = "_lsometoolmngr";       // サービス
		private const string cstrProtocol = "_udp";                // プロトコル
		private const string cstrDomain = "local";                 // ドメイン
		private const string cstrProvider = "_lsomemfp";           // 機種 16ppm
		/// <summary>
		/// Matched as a substring anywhere in the decoded packet, so any packet carrying this text
		/// counts as a registration success unless an earlier rule in UDP_PROC matched first.
		/// </summary>
		private const string cstrSuccess = "register=SUCCESS";     // 登録成功

		//-----------------------------------------------------
		// イベント定義
		//-----------------------------------------------------
		// 通信エラー(タイムアウト)
		public event EventHandler UDP_WATCH_TimeOut = null;
		// ボタン設定エラー
		public event EventHandler UDP_WATCH_ButtonSetError = null;
		// ボタン設定成功
		public event EventHandler UDP_WATCH_ButtonSetSucsess = null;
		// 機器情報要求受信
		public event EventHandler UDP_WATCH_RcvPolling = null;
		// 停止依頼受信
		public event EventHandler UDP_WATCH_RcvStopRep = null;
		// 通信異常(ソケットエラー）
		public event EventHandler UDP_WATCH_CommErr = null;

		//-----------------------------------------------------
		// メンバ変数
		//-----------------------------------------------------
		private string strSendIpAddr = null;      // 送信先アドレス
		private int intSendPortNo = 0;            // 送信先ポート番号
		/// <summary>
		/// Used both as the port UDP_PROC listens on and as the source port of polling responses.
		/// </summary>
		private int intMyPortNo = 0;              // 自ポート番号
		private string strUserName = null;        // プログラム名
		private string strPcName = null;          // PC名
		private string strURL = null;             // URL設定
		/// <summary>
		/// Passed to each receive call; the wait it allows also bounds how long a stop request
		/// takes to be noticed.
		/// </summary>
		private int intTimeOut = 0;               // タイムアウト設定
		private string strBtnPassword = null;     // ボタンページパスワード
		private volatile bool _shouldStop;        // スレッド停止要求用プロパティ

		//-----------------------------------------------------
		// プロパティ
		//-----------------------------------------------------
		// 送信IPアドレス
		public string SendIpAddr {
			get { return (strSendIpAddr); }
			set { strSendIpAddr = value; }
		}
		// 送信ポート番号
		public int SendPortNo {
			get { return (intSendPortNo); }
			set { intSendPortNo = value; }
		}
		// 自ポート番号設定
		public int MyPortNo {
			get { return (intMyPortNo); }
			set { intMyPortNo = value; }
		}
		// プログラム名設定
		public string UserName {
			get { return (strUserName); }
			set { strUserName = value; }
		}
		// PC名設定
		public string PcName {
			get { return (strPcName); }
			set { strPcName = value; }
		}
		// URL設定
		public string URL {
			get { return (strURL); }
			set { strURL = value; }
		}
		// タイムアウト
		public int TimeOut {
			get { return (intTimeOut); }
			set { intTimeOut = value; }
		}
		// ボタンページパスワード
		public string BtnPassword {
			get { return (strBtnPassword); }
			set { strBtnPassword = value; }
		}

		//========================================================================
		// [機  能  名]　UDPサーバ・プロセス
		// [関  数  名]　UDP_PROC
		//========================================================================
		public void UDP_PROC()
		{
			// 受信文字列
			string strRcvData = null;

            // 受信元アドレス格納
			string strRcvAddr = null;

			// ポーリング応答送信用
			byte[] ByteSendData = null;

			// 受信データ
			byte[] ByteRcvData = null;

			// Any exception other than a thread abort raises UDP_WATCH_CommErr and ends the
			// method; the loop is not resumed, so listening stops until UDP_PROC is started again.
			try {
				// Encoding の初期化(文字コード:UTF8に指定する。)
				Encoding encoding = Encoding.UTF8;

				// Each pass waits for one packet: no data raises UDP_WATCH_TimeOut and loops
				// again; otherwise the bytes are decoded as UTF-8 and tested in order, and only
				// the first matching rule acts. The stop and polling rules need more than five
				// bytes so indexes 2 and 5 exist, then compare those bytes with fixed values and
				// look for their marker substrings; a packet fitting the polling rule that also
				// contains register=SUCCESS is handled as polling only.
				while (!_shouldStop) {
					// 受信データクリア
					strRcvData = null;

					// SCPからの要求データ
					ByteRcvData = UdpCommunicate.UdpRecvByteArray(intMyPortNo,
																  intTimeOut,
																  out strRcvAddr);

					// 受信がない場合は、タイムアウトを通知する。
					if (ByteRcvData == null) {
						// SCPからの要求がなく一定の時間が経過した場合、タイムアウトイベントを発生させる
						UDP_WATCH_TimeOut(this, System.EventArgs.Empty);
					} else {
						// 受信データをUTF8で文字列に変換します。
						strRcvData = encoding.GetString(ByteRcvData);

						// 終了要求
						if ((ByteRcvData.Length > 5) &&
							(ByteRcvData[2] == 0x84) &&
							(ByteRcvData[5] == 0x00) &&
							strRcvData.IndexOf( cstrProvider) >= 0 && 
							strRcvData.IndexOf( cstrProtocol) >= 0 && 
							strRcvData.IndexOf( cstrDomain) >= 0) {
							// 終了要求を受けた場合は、終了する 
							UDP_WATCH_RcvStopRep(this, System.EventArgs.Empty);
							// Leaves UDP_PROC right after the stop event, so the thread ends
							// without another receive and without touching _shouldStop.
							return;

						// IPスキャン要求がきたら、情報を返します 
						} else if ((ByteRcvData.Length > 5) &&
								   (ByteRcvData[2] == 0x00) &&
								   (ByteRcvData[5] == 0x01) &&
								   strRcvData.IndexOf( cstrService) >= 0 && 
								   strRcvData.IndexOf( cstrProtocol) >= 0 && 
								   strRcvData.IndexOf( cstrDomain) >= 0) {
							// 17000-510 要求が短い周期で送られてくると画面が変更できない 
							System.Windows.Forms.Application.DoEvents();

							// ポーリング応答データを作成する
							ByteSendData = CreateSendData.createPollingRsp(strUserName,
																		   strPcName,
																		   strURL,
																		   strBtnPassword);
							// ポーリング応答を送信する
							UdpCommunicate.UdpSendByteArray(strSendIpAddr,			// 送信先IPAdress
															intSendPortNo,			// 送信先PortNo
															intMyPortNo,			// 送信元PortNo
															ByteSendData,			// 送信データ
															null,					// プログラム名(今回は NULL)
															out strRcvAddr);		// 送信元IP保存場所

							// 機器情報要求受信イベントを発生させる
							UDP_WATCH_RcvPolling(this, System.EventArgs.Empty);

						// 「SUCCESS 」を受けた場合、登録成功を出力 
						} else if (strRcvData.IndexOf( cstrSuccess) >= 0) {
							// ボタン設定成功イベントを発生させる
							UDP_WATCH_ButtonSetSucsess(this, System.EventArgs.Empty);

							// Processes pending Windows messages on the calling thread before the
							// next receive, as the polling branch also does before building its
							// response.
							System.Windows.Forms.Application.DoEvents();

						// 「fail 」を受けた場合、登録失敗を出力
						} else if (strRcvData.IndexOf( "register=Fail") >= 0) {
							// ボタン設定エラーイベントを発生させる
							UDP_WATCH_ButtonSetError(this, System.EventArgs.Empty);

						// それ以外は受信データクリア
						} else {
							// Packets matching no rule are dropped and the loop simply waits for
							// the next one.
							ByteRcvData = null;
						}
					}
				}
			} catch (System.Threading.ThreadAbortException) {
				// ResetAbort cancels the pending abort so it is not rethrown when this handler
				// ends; UDP_PROC then returns normally and an aborted thread raises no
				// UDP_WATCH_CommErr.
				System.Threading.Thread.ResetAbort();

			} catch (Exception) {
				// 通信異常(ソケットエラー）を発生させる
				UDP_WATCH_CommErr(this, System.EventArgs.Empty);
			}
		}

		/// <summary> * Request termination of the UDP watch thread. </summary>
		public void RequestStop() {
			// Does not interrupt a receive in progress; the loop sees the flag only after that
			// call returns with data or times out.
			_shouldStop = true;
		}
	}
}
