/*
 * Writes timestamped lines to a daily log file inside a per-month folder, and removes old month
 * folders. All state is static. InitToolLog must succeed first: until it sets the initialised
 * flag, PutToolLog returns without writing. InitToolLog fixes the file path once, and PutToolLog
 * then appends to that file, opening and closing it for each message. Write failures are not
 * thrown; they are handed back as a message through an out parameter.
 */
using System;
using System.Text;
using LightsomePC.Data;
using System.IO;

namespace LightsomePC
{
    public class ToolLog
    {
        /// <summary>
        /// ログ出力レベル
        /// </summary>
        private static OutputLevel ToolLogLevel = OutputLevel.Info;
        /// <summary>
        /// ログ出力先パス
        /// </summary>
        private static string ToolLogPath = string.Empty;
        /// <summary>
        /// 今日出力するログファイルパス
        /// </summary>
        private static string ToolLogFileName = string.Empty;
        /// <summary>
        /// ログ出力初期化状態
        /// </summary>
        private static bool ToolLogInitSts = false;

        /// <summary>
        /// ファイルにログを出力
        /// </summary>
        /// <param name="outLevel">ログ出力レベル</param>
        /// <param name="strMessage">ファイル出力メッセージ</param>
        /// <param name="strConMessage">コンソール出力メッセージ</param>
        /// <param name="inner">例外状態</param>
        public static void PutToolLog(OutputLevel outLevel, string strMessage, out string strConMessage, Exception inner = null)
        {
            DateTime dtNow;
            // 引数のOutputLevel.Noneはこのツールのログ出力仕様上、使用される事を想定していないのでそのチェックは行っていません。
            strConMessage = null;
            // 初期化処理が完了していなければ書き込まない
            if (!ToolLogInitSts)
            {
                return;
            }
            // 出力レベルより詳細なメッセージは書き込まない
            if (outLevel > ToolLogLevel)
            {
                return;
            }
            try
            {
                dtNow = DateTime.Now;
                // ファイルを1行追記で開く
                using (var wk_Writer = new StreamWriter(ToolLogFileName, true, Encoding.GetEncoding("shift_jis")))
                {
                    // Each call reopens the file in append mode with Shift_JIS encoding and closes
                    // it when the using block ends. Only messages whose level value is not above
                    // the configured one get here. A line holds the local time to milliseconds,
                    // the first letter of the level's name in brackets ([I] for Info, [E] for
                    // Error), then the message. A given exception's full ToString follows on the
                    // next lines.
                    wk_Writer.WriteLine(String.Format("{0:yyyy/MM/dd HH:mm:ss.fff} [{1}] {2}",
                        dtNow, outLevel.ToString()[0], strMessage));
                    if (inner != null)
                    {
                        wk_Writer.WriteLine(inner.ToString());
                    }
                }
            }
            catch (Exception)
            {
                // Write failures are swallowed here and reported only through strConMessage. It is
                // null otherwise, including when the message was skipped.
                strConMessage = "ログファイルへの書き込みができません。";
            }
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="iniLogPath">ツールログの出力フォルダ</param>
        /// <param name="iniLogLevel">ツールログのレベル</param>
        /// <param name="ToolStartDate">サービス開始時間</param>
        public static void InitToolLog(string iniLogPath, OutputLevel iniLogLevel, DateTime ToolStartDate)
        {
            String wkStr = String.Empty;

            // 出力フォルダの確認
            if (!Directory.Exists(iniLogPath))
            {
                wkStr = String.Format("指定フォルダが存在しません。({0}:{1})", "ツールログファイル出力フォルダ", iniLogPath);
                throw new Exception(wkStr);
            }
            // 月毎のフォルダの確認
            string dirname = String.Format("{0:yyyyMM}", ToolStartDate);
            dirname = System.IO.Path.Combine(iniLogPath, dirname);
            if (!Directory.Exists(dirname))
            {
                try
                {
                    Directory.CreateDirectory(dirname);
                }
                catch (Exception)
                {
                    wkStr = String.Format("ログ出力フォルダの作成に失敗しました。({0})", dirname);
                    throw new Exception(wkStr);
                }
            }

            // ログファイル名作成
            string filename = String.Format("{0:yyyyMMdd}" + ".log", ToolStartDate);
            // The path is fixed here from ToolStartDate as a yyyyMM folder holding a yyyyMMdd.log
            // file. It is not recomputed per write, so a process running past midnight keeps
            // writing to its start day's file.
            filename = System.IO.Path.Combine(dirname, filename);
            ToolLogFileName = filename;
            ToolLogPath = iniLogPath;
            ToolLogLevel = iniLogLevel;
            // 初期化処理完了フラグオン
            ToolLogInitSts = true;
        }

        /// <summary>
        /// 指定された年月より前の年月フォルダを削除する
        /// </summary>
        /// <param name="DelToolLogPath">ツールログの出力フォルダ</param>
        /// <param name="strYearMonth">基準年月</param>
        /// <param name="strOutMessage">メッセージ出力</param>
        public static void DeleteLogFile(string DelToolLogPath, string strYearMonth, out string strOutMessage)
        {
            string                      strFullPath;                        // 今参照しているフォルダ
            string                      strDirName;                         // 今参照しているフォルダのディレクトリ名
            int                         iRes;                               // 比較結果
            int                         iCountTargetFile;                   // 削除対象ファイル数
            string[] strDirs = new string[0];

            strOutMessage = null;
            try
            {
                // A missing root folder counts as nothing to delete; any other listing error is
                // logged and ends the method.
                strDirs = System.IO.Directory.GetDirectories(DelToolLogPath);
                iCountTargetFile = strDirs.GetLength(0);
            }
            catch (DirectoryNotFoundException)
            {
                iCountTargetFile = 0;
            }
            catch (Exception ex)
            {
                PutToolLog(OutputLevel.Error, string.Format("その他エラー。({0})", ex.Message), out strOutMessage, ex);
                return;
            }

            if (iCountTargetFile == 0)
            {
                return;
            }

            // 配列をソートする
            Array.Sort(strDirs);

            // 指定年月以前のフォルダを消していく。
            foreach (string file in strDirs)
            {
                // This relies on the ascending sort above. Names compare as text with
                // strYearMonth, so with same-width yyyyMM names the loop deletes earlier months
                // and stops at the first name equal to or later than the base. Any name sorting
                // before the base is deleted too, even one not shaped like a month.
                strFullPath = file;                                         // フルパス
                strDirName = Path.GetFileName(strFullPath);                 // ディレクトリ名
                iRes = string.Compare(strYearMonth, strDirName);            // ディレクトリ名と基準文字列の比較

                // 基準年月以降のフォルダに達した場合
                if (iRes <= 0)
                {
                    break;
                }
                //　フォルダ削除処理
                try
                {
                    // Deletes the folder and its contents. A failure is logged and the loop moves
                    // on; strOutMessage keeps only the result of the last PutToolLog call.
                    Directory.Delete(strFullPath, true);
                }
                catch (Exception ex)
                {
                    PutToolLog(OutputLevel.Error, string.Format("ログデータの削除に失敗しました。({0})", strFullPath), out strOutMessage, ex);
                }
            }
        }
    }
}
