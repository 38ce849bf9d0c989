/*
 * Starts the tool: reads the settings file, prepares and trims the tool log, restores the last
 * entered IP address and runs the main window until it closes.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LightsomePC.Data;

namespace LightsomePC
{
    static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            ScanToolSetting tlSet;
            string strConMessage;

            // 設定ファイルの読込み（失敗した場合は起動しない）
            try
            {
                // Any settings error ends the program here, before the log exists, and the message
                // box is the only trace.
                tlSet = GetIniFile.GetSystemInfo();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "OneTouchScan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // ツールログの初期化（実行フォルダの Log フォルダ）
            string strLogPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Log");
            Directory.CreateDirectory(strLogPath);
            ToolLog.InitToolLog(strLogPath, tlSet.LogOutputLevel, DateTime.Now);
            // 保持月数より古いログの削除
            ToolLog.DeleteLogFile(strLogPath, String.Format("{0:yyyyMM}", DateTime.Now.AddMonths(-tlSet.LogDuration)), out strConMessage);

            // 前回の入力値の読込み（初回や読めないファイルは初期値のまま）
            try
            {
                AppPropSave.LoadFromXmlFile();
            }
            catch (Exception)
            {
                // 何もしない
            }

            ToolLog.PutToolLog(OutputLevel.Info, "OneTouchScan を起動しました。", out strConMessage);
            Application.EnableVisualStyles();
            Application.Run(new FormMain(tlSet));
        }
    }
}
