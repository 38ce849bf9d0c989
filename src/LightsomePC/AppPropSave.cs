/*
 * Keeps the application's settings, currently one IP address string, in a single shared instance
 * and moves it to and from an XML file under the machine-wide common application data folder.
 * LoadFromXmlFile deserializes the file and replaces the shared instance through the Instance
 * setter. SaveToXmlFile first makes sure both folder levels exist, then serializes whatever
 * Instance currently holds and overwrites any earlier file. Reading Instance before any load gives
 * a fresh object with an empty address.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace LightsomePC
{
    /// <summary>
    /// XmlSerializer writes public read/write instance properties, so txt_IPaddr_Text is the only
    /// value that reaches the file; the static Instance is marked XmlIgnore and static members are
    /// not serialized anyway.
    /// </summary>
    [Serializable]
    public class AppPropSave
    {
        //-----------------------------------------------------
        // モジュールレベル変数
        //-----------------------------------------------------
        [NonSerialized]
        private static AppPropSave _instance = null;

        //-----------------------------------------------------
        // モジュールレベル変数
        //-----------------------------------------------------
        // IPアドレス入力値
        private string _txt_IPaddr_Text = "";

        //-----------------------------------------------------
        // プロパティ
        //-----------------------------------------------------
        ///<summary>　IPアドレス入力値 </summary>
        public string txt_IPaddr_Text
        {
            // Stored as entered with no format check; an empty string is what both a new instance
            // and an XML file lacking this element yield.
            set { _txt_IPaddr_Text = value; }
            get { return _txt_IPaddr_Text; }
        }

        //========================================================================
        // [機  能  名]　クラスの初期化
        // [関  数  名]　AppPropSave
        //========================================================================
        public AppPropSave()
        {
        }

        //========================================================================
        // [機  能  名]　インスタンスアクセッサとり、セッタセット
        // [関  数  名]　Instance
        // [引      数]　value---セットするインスタンス
        // [返  却  値]　インスタンス
        //========================================================================
        [XmlIgnore]
        public static AppPropSave Instance
        {
            // Created lazily on first read, so this getter never returns null, even when no file
            // has been loaded or null was assigned.
            get
            {
                if (_instance == null)
                {
                    _instance = new AppPropSave();
                }
                return _instance;
            }
            // Replaces the shared object outright; anyone who kept a reference to the old one
            // keeps seeing its old values.
            set
            {
                _instance = value;
            }
        }

        //========================================================================
        // [機  能  名]　設定ファイルからデータを読み込む
        // [関  数  名]　LoadFromXmlFile
        // [機能説明等]　設定ファイルを読み込んで、インスタンスにロードします。
        //========================================================================
        static public void LoadFromXmlFile()
        {
            string strFilePath = GetSettingPath(); // ファイル名を設定

            object obj;
            // FileMode.Open throws if the settings file does not exist yet, and nothing here
            // catches it, so callers must handle a first run before any save.
            using (FileStream fs = new FileStream(strFilePath,
                                           FileMode.Open,
                                           FileAccess.Read))
            {
                XmlSerializer xs = new XmlSerializer(typeof(AppPropSave));//serializerオブジェクトを作成

                // Malformed or foreign XML makes Deserialize throw an InvalidOperationException,
                // leaving Instance unchanged because the assignment below is never reached.
                obj = xs.Deserialize(fs); // XMLファイルから再構成する
            }

            Instance = (AppPropSave)obj; // 復元したオブジェクトのインスタンスを取得
        }

        //========================================================================
        // [機  能  名]　データを設定ファイルにセーブする
        // [関  数  名]　SaveToXmlFile
        // [機能説明等]　データを設定ファイルにシリアライズする
        //========================================================================
        static public void SaveToXmlFile()
        {
            // フォルダ作成
            CreateSettingFolder();

            // 出力ファイル名を設定する
            string strFilePath = GetSettingPath();

            // ファイルストリームを作成する
            using (FileStream fs = new FileStream(strFilePath,
                                                FileMode.Create,
                                                FileAccess.Write))
            {
                // serializerオブジェクトを作成する
                XmlSerializer xs = new XmlSerializer(typeof(AppPropSave));

                // XMLファイルに書き出す
                xs.Serialize(fs, Instance);
            }
        }

        //========================================================================
        // [機  能  名]　設定ファイルのファイル名を取得する
        // [関  数  名]　GetSettingPath
        // [返  却  値]　ファイル名
        // [機能説明等]　スペシャルフォルダからのパスが返されます
        //========================================================================
        static private string GetSettingPath()
        {
            // ファイル名作成
            string strFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RALVIRIX\OneTouchScan\OneTouchScanApp.config");
            // Combines the common application data folder with a fixed two-level subfolder and
            // file name using backslash separators, so every user on the machine shares one file
            // inside the folders CreateSettingFolder builds.
            return strFilePath;
        }

        //========================================================================
        // [機  能  名]　フォルダを作成する
        // [関  数  名]　CreateSettingFolder
        // [機能説明等]　フォルダがない場合フォルダを作成する
        //========================================================================
        static private void CreateSettingFolder()
        {
            string strParentPath = "";
            string strSettingFolderPath = "";

            // フォルダの作成
            strParentPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "RALVIRIX");
            // フォルダの存在確認
            if (System.IO.Directory.Exists(strParentPath) == false)
            {
                // The parent is created before the nested settings folder; each existence check
                // skips the call when that folder is already there.
                System.IO.Directory.CreateDirectory(strParentPath);
            }

            strSettingFolderPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"RALVIRIX\OneTouchScan");
            // フォルダの存在確認
            if (System.IO.Directory.Exists(strSettingFolderPath) == false)
            {
                System.IO.Directory.CreateDirectory(strSettingFolderPath);
            }
        }

    }
}
