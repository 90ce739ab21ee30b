/*
 * Exposes application settings as static read-only properties, reading one key from
 * Properties.Settings.Default on every access instead of caching it. Most string properties give a
 * fallback when the setting is missing: FontFamily falls back to MS Gothic, LoginID to "1", and
 * the folder, format, help, mode and site strings to an empty string. DBConnection is passed
 * through as read. LogRetentionDate unboxes its stored value to int and raises it to a floor. The
 * private constructor keeps the class from being instantiated.
 */
using System;
using System.Linq;
using System.Windows.Media;

namespace Smart.NorlaRo
{
    /// <summary>
    /// 共通のクラスのフィールド名、取得方法を定義
    /// </summary>
    internal class ICAppConfigs
    {
        // このクラスはstaticメンバ以外作りません。
        private ICAppConfigs() { }

        /// <summary>
        /// 接続文字列
        /// </summary>
        public static string DBConnection
        {
            get 
            {
                // The as cast yields null when the key holds no string, and no fallback is applied
                // here, so callers can receive null.
                return Properties.Settings.Default["DBConnection"] as string;
            }
        }

        /// <summary>
        /// フォント名
        /// </summary>
        public static FontFamily FontFamily
        {
            get 
            {
                string result = Properties.Settings.Default["FontFamily"] as string;
                // Null and empty text both fall back, so a blank setting still produces a usable
                // font family.
                if (string.IsNullOrEmpty(result))
                {
                    result = "MS Gothic";
                }
                return new FontFamily(result);
            }
        }


    /// <summary>
    /// ログインID
    /// </summary>
    public static string LoginID
        {
            get
            {
                string result = Properties.Settings.Default["LoginID"] as string;
                // GetCompanyName and GetControlItem in ICCommonQuery filter m_control by this
                // value, so a blank setting makes them read the row for login "1".
                if (string.IsNullOrEmpty(result))
                {
                    result = "1";
                }
                return result;
            }
        }


        /// <summary>
        /// ログ保存日数
        /// </summary>
        public static int LogRetentionDate
        {
            get
            {
                // Reads the key LogRetantionDate, and the unboxing cast requires the stored value
                // to be an int. Example: a stored 3 returns 7, and a stored 30 returns 30.
                int result = (int)Properties.Settings.Default["LogRetantionDate"];
                // 最小値は7
                result = Math.Max(7, result);
                return result;
            }
        }



        /// <summary>
        /// ファイル出力フォルダ
        /// </summary>
        public static string FileOutputFolder
        {
            get
            {
                string result = Properties.Settings.Default["FileOutputFolder"] as string;
                // Only null is replaced and an empty setting is returned as it is, so this
                // property and the ones below always hand back a non-null string.
                if (null == result) { result = string.Empty; }
                return result;
            }
        }



        /// <summary>
        /// ファイル出力フォーマット
        /// </summary>
        public static string FileOutputFormat
        {
            get
            {
                string result = Properties.Settings.Default["FileOutputFormat"] as string;
                if (null == result) { result = string.Empty; }
                return result;
            }
        }

        /// <summary>
        /// ヘルプファイルURL
        /// </summary>
        public static string HelpURL
        {
            get
            {
                string result = Properties.Settings.Default["HelpURL"] as string;
                if (null == result) { result = string.Empty; }
                return result;
            }
        }


        /// <summary>
        /// モードID(リリースバージョン用)
        /// </summary>
        public static string ModeID
        {
            get
            {
                string result = Properties.Settings.Default["ModeID"] as string;
                if (null == result) { result = string.Empty; }
                return result;
            }
        }


        /// <summary>
        /// SeltenixHpURL
        /// </summary>
        public static string SeltenixHpURL
        {
            get
            {
                string result = Properties.Settings.Default["SeltenixHpURL"] as string;
                if (null == result) { result = string.Empty; }
                return result;
            }
        }

    }


}
