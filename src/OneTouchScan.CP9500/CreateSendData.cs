using System;
using System.Collections.Generic;
using System.Text;

namespace OneTouchScan.CP9500
{
    /// <summary>
    /// スキャナへの送信データ作成
    /// </summary>
    public class CreateSendData
    {
        private const string cstrDomain = "._lsometoolmngr._udp.local";   // サービス・プロトコル・ドメイン

        /// <summary>
        /// ポーリング応答（DNS-SD の TXT レコード 1件の応答）を作成します。
        /// </summary>
        /// <param name="userName">ユーザ名</param>
        /// <param name="pcName">PC名</param>
        /// <param name="url">URL</param>
        /// <param name="btnPassword">ボタンページパスワード</param>
        /// <returns>送信データ</returns>
        public static byte[] createPollingRsp(string userName, string pcName, string url, string btnPassword)
        {
            List<byte> rsp = new List<byte>();
            List<byte> txt = new List<byte>();

            // ヘッダ（ID 0、フラグ 0x8400、質問 0、回答 1、権威 0、追加 0）
            rsp.AddRange(new byte[] { 0x00, 0x00, 0x84, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00 });
            // 名前（長さ付きラベル、0 で終わる）
            foreach (string label in (pcName + cstrDomain).Split('.'))
            {
                AddString(rsp, label);
            }
            rsp.Add(0x00);
            // タイプ TXT(16)、クラス IN(1)、TTL 120
            rsp.AddRange(new byte[] { 0x00, 0x10, 0x00, 0x01, 0x00, 0x00, 0x00, 0x78 });
            // RDATA（長さ付き文字列）
            AddString(txt, "user=" + userName);
            AddString(txt, "pc=" + pcName);
            AddString(txt, "url=" + url);
            AddString(txt, "password=" + btnPassword);
            rsp.Add((byte)(txt.Count >> 8));
            rsp.Add((byte)txt.Count);
            rsp.AddRange(txt);
            return rsp.ToArray();
        }

        /// <summary>
        /// 長さ付きの UTF-8 文字列を追加します。
        /// </summary>
        private static void AddString(List<byte> data, string str)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            data.Add((byte)bytes.Length);
            data.AddRange(bytes);
        }
    }
}
