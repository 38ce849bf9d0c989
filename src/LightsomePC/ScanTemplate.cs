/*
 * Holds one scan template's settings as strings, together with the JSON key names and the allowed
 * value strings for those settings. A new instance starts from fixed defaults set in the
 * constructor. Each setting is then read or replaced through a property that passes the string
 * straight through. The value constants are only a vocabulary: no field is tied to its allowed
 * set, so nothing in this class rejects an unknown or misspelled value.
 */
namespace LightsomePC
{
    public class ScanTemplate
    {
        /// <summary>
        /// These six are static fields, not const, so they are read at run time and can be
        /// reassigned. They hold bool.TrueString and bool.FalseString, i.e. "True" and "False" with
        /// capital first letters, so the stored text round-trips through bool.Parse.
        /// </summary>
        public static string VALUE_WAIT_NEXT_DOCUMENT_FALSE = bool.FalseString;
        public static string VALUE_WAIT_NEXT_DOCUMENT_TRUE = bool.TrueString;
        public static string VALUE_AUTO_DENSITY_TRUE = bool.TrueString;
        public static string VALUE_AUTO_DENSITY_FALSE = bool.FalseString;
        public static string VALUE_CONTINUOUS_TRUE = bool.TrueString;
        public static string VALUE_CONTINUOUS_FALSE = bool.FalseString;

        /// <summary>
        /// JSONのパラメータの項目を増減した場合は必ずコンストラクタを見直してください！
        /// </summary>
        public ScanTemplate()
        {
            // The static True/False fields used below are already set, because static initialisers
            // run before the first instance is built. The defaults are: one-sided, feed "0",
            // MONO_TEXT, "200", auto density "True", density "DEFAULT", size AUTO, MULTI_PDF, and
            // not waiting for the next document. importedFilesPath is left null until its property
            // is assigned.
            sides = VALUE_SIDES_ONE_SIDED;
            feed = VALUE_FEED_0;
            documentType = VALUE_DOCUMENT_TYPE_MONO_TEXT;
            resolution = VALUE_RESOLUTION_200;
            autoDensity = VALUE_AUTO_DENSITY_TRUE;
            density = VALUE_DENSITY_DEFAULT;
            size = VALUE_SIZE_AUTO;
            fileType = VALUE_FILE_TYPE_MULTI_PDF;
            waitNextDocument = VALUE_WAIT_NEXT_DOCUMENT_FALSE;
        }

        /// <summary>
        /// Key strings for the template JSON are in lower snake case. They differ from the
        /// upper-case property names such as SIDES or WAITNEXTDOC, so map them explicitly.
        /// </summary>
        public const string KEY_SIDES = "sides";
        public const string KEY_WAIT_NEXT_DOCUMENT = "wait_next_document";
        public const string KEY_FEED = "feed";
        public const string KEY_DOCUMENT_TYPE = "document_type";
        public const string KEY_RESOLUTION = "resolution";
        public const string KEY_AUTO_DENSITY = "auto_density";
        public const string KEY_DENSITY = "density";
        public const string KEY_SIZE = "size";
        public const string KEY_FILE_TYPE = "file_type";
        public const string KEY_IMPORTED_FILES_URL = "imported_files_url";
        public const string KEY_PDF_PASS = "pdf_password";
        public const string KEY_CONTINUOUS = "continuous";

        /// <summary>
        /// Allowed values for sides; ONE_SIDED is the default.
        /// </summary>
        public const string VALUE_SIDES_ONE_SIDED = "ONE_SIDED";
        public const string VALUE_SIDES_TWO_SIDED_UP_DOWN = "TWO_SIDED_UP_DOWN";
        public const string VALUE_SIDES_TWO_SIDED_LEFT_RIGHT = "TWO_SIDED_LEFT_RIGHT";

        /// <summary>
        /// Feed values are strings even when they look numeric ("0", "180"), so compare them as
        /// strings; a bare "90" is not a listed value.
        /// </summary>
        public const string VALUE_FEED_0 = "0";
        public const string VALUE_FEED_90_LEFT = "90_LEFT";
        public const string VALUE_FEED_90_RIGHT = "90_RIGHT";
        public const string VALUE_FEED_180 = "180";

        /// <summary>
        /// Document type choices are four MONO_ variants, GRAYSCALE and two COLOR_ variants;
        /// MONO_TEXT is the default.
        /// </summary>
        public const string VALUE_DOCUMENT_TYPE_MONO_TEXT = "MONO_TEXT";
        public const string VALUE_DOCUMENT_TYPE_MONO_OCR = "MONO_OCR";
        public const string VALUE_DOCUMENT_TYPE_MONO_MIXED = "MONO_MIXED";
        public const string VALUE_DOCUMENT_TYPE_MONO_PHOTO = "MONO_PHOTO";
        public const string VALUE_DOCUMENT_TYPE_GRAYSCALE = "GRAYSCALE";
        public const string VALUE_DOCUMENT_TYPE_COLOR_MIXED = "COLOR_MIXED";
        public const string VALUE_DOCUMENT_TYPE_COLOR_PHOTO = "COLOR_PHOTO";

        /// <summary>
        /// Resolution is held as text, and only "200", "300" and "400" are listed.
        /// </summary>
        public const string VALUE_RESOLUTION_200 = "200";
        public const string VALUE_RESOLUTION_300 = "300";
        public const string VALUE_RESOLUTION_400 = "400";

        /// <summary>
        /// Density is DEFAULT or one of LEVEL1 to LEVEL7. It sits alongside autoDensity, which the
        /// constructor sets to "True".
        /// </summary>
        public const string VALUE_DENSITY_DEFAULT = "DEFAULT";
        public const string VALUE_DENSITY_LEVEL1 = "LEVEL1";
        public const string VALUE_DENSITY_LEVEL2 = "LEVEL2";
        public const string VALUE_DENSITY_LEVEL3 = "LEVEL3";
        public const string VALUE_DENSITY_LEVEL4 = "LEVEL4";
        public const string VALUE_DENSITY_LEVEL5 = "LEVEL5";
        public const string VALUE_DENSITY_LEVEL6 = "LEVEL6";
        public const string VALUE_DENSITY_LEVEL7 = "LEVEL7";

        /// <summary>
        /// Size values, with AUTO as the default. Most paper sizes come in _LEF and _SEF pairs, and
        /// LG, LT and HLT also have a form with no suffix.
        /// </summary>
        public const string VALUE_SIZE_AUTO = "AUTO";
        public const string VALUE_SIZE_AUTO_MIX = "AUTO_MIX";
        public const string VALUE_SIZE_A0_LEF = "A0_LEF";
        public const string VALUE_SIZE_A1_LEF = "A1_LEF";
        public const string VALUE_SIZE_A1_SEF = "A1_SEF";
        public const string VALUE_SIZE_A2_LEF = "A2_LEF";
        public const string VALUE_SIZE_A2_SEF = "A2_SEF";
        public const string VALUE_SIZE_A3_LEF = "A3_LEF";
        public const string VALUE_SIZE_A3_SEF = "A3_SEF";
        public const string VALUE_SIZE_A4_LEF = "A4_LEF";
        public const string VALUE_SIZE_A4_SEF = "A4_SEF";
        public const string VALUE_SIZE_A5_LEF = "A5_LEF";
        public const string VALUE_SIZE_A5_SEF = "A5_SEF";
        public const string VALUE_SIZE_B1_LEF = "B1_LEF";
        public const string VALUE_SIZE_B2_LEF = "B2_LEF";
        public const string VALUE_SIZE_B2_SEF = "B2_SEF";
        public const string VALUE_SIZE_B3_LEF = "B3_LEF";
        public const string VALUE_SIZE_B3_SEF = "B3_SEF";
        public const string VALUE_SIZE_B4_LEF = "B4_LEF";
        public const string VALUE_SIZE_B4_SEF = "B4_SEF";
        public const string VALUE_SIZE_B5_LEF = "B5_LEF";
        public const string VALUE_SIZE_B5_SEF = "B5_SEF";
        public const string VALUE_SIZE_LG_LEF = "LG_LEF";
        public const string VALUE_SIZE_LG = "LG";
        public const string VALUE_SIZE_LT_LEF = "LT_LEF";
        public const string VALUE_SIZE_LT = "LT";
        public const string VALUE_SIZE_HLT_LEF = "HLT_LEF";
        public const string VALUE_SIZE_HLT = "HLT";
        public const string VALUE_SIZE_MM_880_1189_LEF = "MM_880_1189_LEF";
        public const string VALUE_SIZE_MM_880_625_SEF = "MM_880_625_SEF";
        public const string VALUE_SIZE_MM_880_1230_LEF = "MM_880_1230_LEF";
        public const string VALUE_SIZE_MM_880_615_SEF = "MM_880_615_SEF";
        public const string VALUE_SIZE_MM_440_615_LEF = "MM_440_615_LEF";
        public const string VALUE_SIZE_INCH_36_48_LEF = "INCH_36_48_LEF";
        public const string VALUE_SIZE_INCH_34_44_LEF = "INCH_34_44_LEF";
        public const string VALUE_SIZE_INCH_30_42_LEF = "INCH_30_42_LEF";
        public const string VALUE_SIZE_INCH_24_36_LEF = "INCH_24_36_LEF";
        public const string VALUE_SIZE_INCH_24_36_SEF = "INCH_24_36_SEF";
        public const string VALUE_SIZE_INCH_22_34_LEF = "INCH_22_34_LEF";
        public const string VALUE_SIZE_INCH_22_34_SEF = "INCH_22_34_SEF";
        public const string VALUE_SIZE_INCH_18_24_LEF = "INCH_18_24_LEF";
        public const string VALUE_SIZE_INCH_18_24_SEF = "INCH_18_24_SEF";
        public const string VALUE_SIZE_INCH_17_22_LEF = "INCH_17_22_LEF";
        public const string VALUE_SIZE_INCH_17_22_SEF = "INCH_17_22_SEF";
        public const string VALUE_SIZE_INCH_12_18_LEF = "INCH_12_18_LEF";
        public const string VALUE_SIZE_INCH_12_18_SEF = "INCH_12_18_SEF";
        public const string VALUE_SIZE_INCH_11_17_LEF = "INCH_11_17_LEF";
        public const string VALUE_SIZE_INCH_11_17_SEF = "INCH_11_17_SEF";
        /// <summary>
        /// Identifiers cannot contain dots, so 8.5 is written 8_5 in the name while the string
        /// keeps the dot: VALUE_SIZE_INCH_8_5_14_LEF is "INCH_8.5_14_LEF". Match incoming data
        /// against the string, not the identifier.
        /// </summary>
        public const string VALUE_SIZE_INCH_8_5_14_LEF = "INCH_8.5_14_LEF";
        public const string VALUE_SIZE_INCH_8_5_14_SEF = "INCH_8.5_14_SEF";
        public const string VALUE_SIZE_INCH_9_12_LEF = "INCH_9_12_LEF";
        public const string VALUE_SIZE_INCH_9_12_SEF = "INCH_9_12_SEF";
        public const string VALUE_SIZE_INCH_8_5_11_LEF = "INCH_8.5_11_LEF";
        public const string VALUE_SIZE_INCH_8_5_11_SEF = "INCH_8.5_11_SEF";
        public const string VALUE_SIZE_INCH_5_5_8_5_LEF = "INCH_5.5_8.5_LEF";
        public const string VALUE_SIZE_INCH_5_5_8_5_SEF = "INCH_5.5_8.5_SEF";
        /// <summary>
        /// The _SEF forms of LG, LT and HLT are declared here, apart from their other forms, and
        /// follow the same string pattern.
        /// </summary>
        public const string VALUE_SIZE_LG_SEF = "LG_SEF";
        public const string VALUE_SIZE_LT_SEF = "LT_SEF";
        public const string VALUE_SIZE_HLT_SEF = "HLT_SEF";

        /// <summary>
        /// File type values; MULTI_PDF is the default.
        /// </summary>
        public const string VALUE_FILE_TYPE_SINGLE_TIFF = "SINGLE_TIFF";
        public const string VALUE_FILE_TYPE_SINGLE_JPEG = "SINGLE_JPEG";
        public const string VALUE_FILE_TYPE_SINGLE_PDF = "SINGLE_PDF";
        public const string VALUE_FILE_TYPE_MULTI_TIFF = "MULTI_TIFF";
        public const string VALUE_FILE_TYPE_MULTI_PDF = "MULTI_PDF";
        /// <summary>
        /// The identifier and its string differ: the value stored and sent is
        /// "MULTI_HIGHCOMPRESSION_PDF".
        /// </summary>
        public const string VALUE_FILE_TYPE_MULTI_CLEARWRITE_PDF = "MULTI_HIGHCOMPRESSION_PDF";

        /// <summary>
        /// 両面スキャンの方式（テンプレート読込み）
        /// </summary>
        private string sides;
        /// <summary>
        /// 原稿の送り方向（テンプレート読込み）
        /// </summary>
        private string feed;
        /// <summary>
        /// モノクロ原稿の画質（読込み原稿種別で画像処理を切り替える）（テンプレート読込み）
        /// </summary>
        private string documentType;
        /// <summary>
        /// 読込み原稿解像度（テンプレート読込み）
        /// </summary>
        private string resolution;
        /// <summary>
        /// 読取り原稿の濃度自動調整有無（テンプレート読込み）
        /// </summary>
        private string autoDensity;
        /// <summary>
        /// 読取り原稿の濃度（テンプレート読込み）
        /// </summary>
        private string density;
        /// <summary>
        /// 読取り原稿のサイズ（フォーマット）（テンプレート読込み）
        /// </summary>
        private string size;
        /// <summary>
        /// ファイル形式（保存ファイル形式）（テンプレート読込み）
        /// </summary>
        private string fileType;
        /// <summary>
        /// スキャンデータのアップロード先URL（テンプレート読込み）
        /// </summary>
        private string importedFilesPath;
        /// <summary>
        /// 両面スキャンの方式（テンプレート読込み）
        /// </summary>
        public string SIDES
        {
             // Every property here is a plain pass-through with no null, empty or allowed-value
             // check, so any string set is stored as is.
             get { return sides; }
             set { sides = value; }
        }
        /// <summary>
        /// 原稿の連続読取り状態（テンプレート読込み）
        /// </summary>
        private string waitNextDocument;
        /// <summary>
        /// WAITNEXTDOC's meaning is given by the summary on the waitNextDocument field above. Its
        /// values are the "True"/"False" strings of the static fields at the top.
        /// </summary>
        public string WAITNEXTDOC
        {
            get { return waitNextDocument; }
            set { waitNextDocument = value; }
        }
        public string FEED
        {
            get { return feed; }
            set { feed = value; }
        }
        public string DOCTYPE
        {
            get { return documentType; }
            set { documentType = value; }
        }
        public string RESOLUTION
        {
            get { return resolution; }
            set { resolution = value; }
        }
        public string AUTODENSITY
        {
            get { return autoDensity; }
            set { autoDensity = value; }
        }
        public string DENSITY
        {
            get { return density; }
            set { density = value; }
        }
        public string SIZE
        {
            get { return size; }
            set { size = value; }
        }
        public string FILETYPE
        {
            get { return fileType; }
            set { fileType = value; }
        }
        /// <summary>
        /// This is the only property that returns null on a fresh instance, because the constructor
        /// does not set importedFilesPath.
        /// </summary>
        public string IMPORTEDFILEPATH
        {
            get { return importedFilesPath; }
            set { importedFilesPath = value; }
        }
    }
}
