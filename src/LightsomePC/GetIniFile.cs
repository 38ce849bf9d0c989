/*
 * Reads the tool's settings from an INI file beside the running assembly and returns them as a
 * ScanToolSetting. GetSystemInfo first checks that the file exists. It then reads each entry in
 * turn through GetIniEntry, which wraps the Win32 GetPrivateProfileString call, and checks each
 * value before storing it. The first missing or invalid entry stops the whole load with an
 * exception whose message names the item, section, key and raw value. Callers therefore get either
 * a fully filled object or no object at all.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using LightsomePC.Data;
using System.IO;

namespace LightsomePC
{
    class GetIniFile
    {
        /// <summary>
        /// Capacity, in characters, of the buffer handed to GetPrivateProfileString; a longer value
        /// comes back cut short to fit instead of failing.
        /// </summary>
        private const int _BUFFER_SIZE = 256;

        /// <summary>
        /// No CharSet is given, so strings are marshalled as ANSI and the ANSI form of the function
        /// is called; the text is written into the StringBuilder, whose capacity is passed as
        /// nSize.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern UInt32 GetPrivateProfileString(
            string lpApplicationName,
            string lpEntryName,
            string lpDefault,
            System.Text.StringBuilder lpReturnedString,
            UInt32 nSize,
            string lpFileName
        );

        /// <summary>
        /// 設定ファイルからシステム情報を取得します。
        /// </summary>
        /// <returns>設定管理パラメタ</returns>
        public static ScanToolSetting GetSystemInfo()
        {
            ScanToolSetting tlSet = new ScanToolSetting();
            String iniPath;
            String WkDir;
            string strSection, strKey;

            try
            {
                // 設定ファイルの固定（パスも固定）
                WkDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // The file name is fixed and the folder is that of the executing assembly, so the
                // INI file must sit next to the executable.
                iniPath = System.IO.Path.Combine(WkDir, "OneTouchScan.ini");

                // This check comes first because GetPrivateProfileString returns the default (an
                // empty string here) for a missing file instead of failing, which would otherwise
                // show up as an invalid-value error on the first entry.
                if (!File.Exists(iniPath))
                {
                    throw new Exception(string.Format("設定ファイルが存在しません。({0})", iniPath));
                }

                // ログの設定
                tlSet.LogOutputLevel = OutputLevel.Info;

                // The log level above is always Info; it is not read from the file. strSection and
                // strKey only feed the error messages, while each lookup passes its section and
                // key as literals.
                strSection = "ツールログ保持月数";
                strKey = "LogSaveMonth";
                string strWkData = GetIniEntry(iniPath, "ツールログ保持月数", "Mode", "LogSaveMonth");

                int iWkData;
                // Accepts whole numbers from 0 to 12 inclusive: "6" gives 6, while "13", "-1",
                // "abc" or the empty string from a missing key all throw. TryParse keeps a bad
                // format from raising its own exception, so this one message covers every case.
                if (!int.TryParse(strWkData, out iWkData) || iWkData < 0 || 12 < iWkData)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Mode", strKey, strWkData));
                }

                tlSet.LogDuration = iWkData;

                // イメージファイル格納フォルダ初期値
                strSection = "イメージファイル格納フォルダ初期値";
                strKey = "ImageSaveFolder";

                tlSet.ImageSaveFolderPath = GetIniEntry(iniPath, "イメージファイル格納フォルダ初期値", "Folder", "ImageSaveFolder");
                // Only emptiness is checked; the folder is not tested for existence here.
                if (tlSet.ImageSaveFolderPath.Length == 0)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Folder", strKey, tlSet.ImageSaveFolderPath));
                }

                // UDP受信監視ポート設定
                strSection = "UDP受信監視ポート設定";
                strKey = "UDP_THREAD_PROC_PORT";

                // Each numeric Communicate entry follows this pattern. int.Parse throws on empty,
                // non-numeric or out-of-range text, and the zero check throws too. Both are caught
                // below and replaced by one exception carrying the raw text, so "0" and "abc" both
                // report the string as read. Any other int, negatives included, is stored as
                // parsed.
                try
                {
                    strWkData = GetIniEntry(iniPath, "UDP受信監視ポート設定", "Communicate", "UDP_THREAD_PROC_PORT");
                    tlSet.threadLocalUdpPort = int.Parse(strWkData);
                    if (tlSet.threadLocalUdpPort == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.threadLocalUdpPort));
                    }
                }
                catch (Exception)
                {
                    // Raised without the caught exception as inner, so only the message built here
                    // reaches the caller.
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, strWkData));
                }

                // UDPコマンドポート設定
                strSection = "UDPコマンドポート設定";
                strKey = "UDP_COMMAND_PROC_PORT";

                try
                {
                    strWkData = GetIniEntry(iniPath, "UDPコマンドポート設定", "Communicate", "UDP_COMMAND_PROC_PORT");
                    tlSet.commandLocalUdpPort = int.Parse(strWkData);
                    if (tlSet.commandLocalUdpPort == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.commandLocalUdpPort));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, strWkData));
                }

                // UDP送信先ポート設定
                strSection = "UDP送信先ポート設定";
                strKey = "UDP_REMOTE_PORT";

                try
                {
                    strWkData = GetIniEntry(iniPath, "UDP送信先ポート設定", "Communicate", "UDP_REMOTE_PORT");
                    tlSet.remoteUdpPort = int.Parse(strWkData);
                    if (tlSet.remoteUdpPort == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.remoteUdpPort));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, strWkData));
                }

                // UDP応答受信タイムアウト時間(ミリ秒)
                strSection = "UDP応答受信タイムアウト時間(ミリ秒)";
                strKey = "UDP_RECV_TIMEOUT";
                
                try
                {
                    strWkData = GetIniEntry(iniPath, "UDP応答受信タイムアウト時間(ミリ秒)", "Communicate", "UDP_RECV_TIMEOUT");
                    tlSet.UdpRecvTimeout = int.Parse(strWkData);
                    if (tlSet.UdpRecvTimeout == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.UdpRecvTimeout));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, strWkData));
                }

                // UDP応答受信タイムアウトリトライ回数
                strSection = "UDP応答受信タイムアウトリトライ回数";
                strKey = "UDP_RECV_TIMEOUT_RETRY";
                
                try
                {
                    strWkData = GetIniEntry(iniPath, "UDP応答受信タイムアウトリトライ回数", "Communicate", "UDP_RECV_TIMEOUT_RETRY");
                    tlSet.UdpRecvTimeoutRetryCnt = int.Parse(strWkData);
                    if (tlSet.UdpRecvTimeoutRetryCnt == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.UdpRecvTimeoutRetryCnt));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, strWkData));
                }

                // HTTPポート設定
                strSection = "HTTPポート設定";
                strKey = "HTTP_PORT_NO";

                try
                {
                    // The HTTP port is kept as text, not parsed, so any non-empty string such as
                    // "8080" is accepted.
                    tlSet.http_Port = GetIniEntry(iniPath, "HTTPポート設定", "Communicate", "HTTP_PORT_NO");
                    if (tlSet.http_Port.Length == 0)
                    {
                        throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.http_Port));
                    }
                }
                catch (Exception)
                {
                    throw new Exception(string.Format("設定ファイル読込み権限がない、または設定された値が不正です。(項目名:{0} セクション:{1} キー:{2} 設定値:{3})", strSection, "Communicate", strKey, tlSet.http_Port));
                }
            }
            catch (Exception)
            {
                // throw; rethrows the caught exception unchanged, keeping its stack trace, so
                // callers see exactly what the inner code raised.
                throw;
            }
            return tlSet;
        }

        /// <summary>
        /// INIファイルから必要セクション-キー情報を取得します。
        /// </summary>
        /// <param name="path">INIファイルパス</param>
        /// <param name="entryName">取得項目名</param>
        /// <param name="section">セクション名</param>
        /// <param name="entryKey">キー情報</param>
        /// <returns>情報</returns>
        private static string GetIniEntry(string path, string entryName, string section, string entryKey)
        {
            // A missing section or key yields the empty default passed below, so an empty result
            // means the entry is absent.
            string getString = string.Empty;
            try
            {
                System.Text.StringBuilder temp = new System.Text.StringBuilder(_BUFFER_SIZE);
                // The returned character count is ignored; the text is read back from the buffer
                // instead.
                GetPrivateProfileString(section, entryKey, string.Empty, temp, (UInt32)temp.Capacity, path);
                getString = temp.ToString();
            }
            catch (Exception e)
            {
                // Any call failure is wrapped with the file path, and the original is kept as the
                // inner exception.
                throw new Exception(string.Format("設定ファイル読込みに失敗しました。({0})", path), e);
            }
            return getString;
        }

    }
}
