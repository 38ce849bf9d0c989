using System;

namespace LightsomePC.Data
{
	/// <summary>
	/// 設定管理パラメタ（OneTouchScan.ini の設定内容）
	/// </summary>
	public class ScanToolSetting
	{
		/// <summary>ツールログの出力レベル</summary>
		public OutputLevel LogOutputLevel;
		/// <summary>ツールログ保持月数</summary>
		public int LogDuration;
		/// <summary>イメージファイル格納フォルダ</summary>
		public string ImageSaveFolderPath;
		/// <summary>UDP受信監視ポート</summary>
		public int threadLocalUdpPort;
		/// <summary>UDPコマンドポート</summary>
		public int commandLocalUdpPort;
		/// <summary>UDP送信先ポート</summary>
		public int remoteUdpPort;
		/// <summary>UDP応答受信タイムアウト時間(ミリ秒)</summary>
		public int UdpRecvTimeout;
		/// <summary>UDP応答受信タイムアウトリトライ回数</summary>
		public int UdpRecvTimeoutRetryCnt;
		/// <summary>HTTPポート</summary>
		public string http_Port;
	}
}
