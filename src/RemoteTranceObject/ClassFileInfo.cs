/*
 * Passes status reports to whoever subscribes to OnTrance. DataTrance packs a thread name, an
 * integer status and a message into a ClassFileInfoEventArg and raises the event. Because the
 * class derives from MarshalByRefObject, an instance can be used through a proxy across
 * application domain or remoting boundaries, and calls reach the single real object.
 */
using System;

namespace RemoteTranceObject
{
    public class ClassFileInfo : MarshalByRefObject
    {
        // スレッドよりイベントを取め出すコール用メソッドを定義します。
        //-------------------------------------------------------

        /// <summary>
        /// イベント情報取出し用のデリゲート
        /// </summary>
        public event CallEventHandler OnTrance;
        /// <summary>
        /// Unlike the EventHandler pattern, the delegate takes only the argument object and no
        /// sender.
        /// </summary>
        public delegate void CallEventHandler(ClassFileInfoEventArg e);
        /// <summary>
        /// クラスファイル情報引数
        /// </summary>
        public class ClassFileInfoEventArg : EventArgs
        {
            /// <summary>
            /// These defaults are overwritten by the only constructor, which stores its arguments
            /// unchanged, nulls included.
            /// </summary>
            private string strThreadName = "";
            private int iThreadSts = 0;
            private string strThreadMsg = "";
            /// <summary>
            /// スレッド名称
            /// </summary>
            public string ThreadName
            {
                get
                {
                    return strThreadName;
                }
                set
                {
                    strThreadName = value;
                }
            }
            /// <summary>
            /// スレッドステータス
            /// </summary>
            public int ThreadSts
            {
                get
                {
                    return iThreadSts;
                }
                set
                {
                    iThreadSts = value;
                }
            }
            /// <summary>
            /// スレッドメッセージ
            /// </summary>
            public string ThreadMsg
            {
                get
                {
                    return strThreadMsg;
                }
                set
                {
                    strThreadMsg = value;
                }
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="inThread">スレッド名称</param>
            /// <param name="iSts">スレッドステータス</param>
            /// <param name="inMessage">情報メッセージ</param>
            public ClassFileInfoEventArg(string inThread, int iSts,string inMessage)
            {
                strThreadName = inThread;
                iThreadSts = iSts;
                strThreadMsg = inMessage;
            }
        }
        
        /// <summary>
        /// メソッド DataTrance
        /// ---------------------
        /// 復帰用情報内容をセットして
        /// 処理側にそれを取め出すコールを送信
        /// </summary>
        /// <param name="inThread"></param>
        /// <param name="iSts"></param>
        /// <param name="inMessage"></param>
        public void DataTrance(string inThread, int iSts,string inMessage)
        {
            // With no subscriber the call does nothing. Otherwise a new argument object is built
            // per call, and handlers run synchronously before DataTrance returns.
            if (this.OnTrance != null)
                OnTrance(new ClassFileInfoEventArg(inThread, iSts, inMessage));
        }
    }
}
