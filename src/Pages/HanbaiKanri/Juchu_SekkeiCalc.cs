/*
 * Validates the box-dimension input form, then derives sheet sizes and the number of boxes across
 * the sheet width from one row of the m_clac table. InputValidate checks required fields and codes
 * first, and its last step accepts only pattern code 0. CalcSheetCal(int…) fetches the row with
 * SelectMCalc and hands it to CalcSheetCal(DataRow…), which fills a SekkeiSunpo. Is1P then
 * compares that result's flow length with its maximum. CalcSheetM2 is separate arithmetic on a
 * sheet's width, length and count. The methods share no state; each database call opens and closes
 * its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;

using Smart;
using RalvaLio = Smart.RalvaLio;
using NorlaRo = Smart.NorlaRo;

using System.Data.SqlClient;

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// 型式計算のロジッククラスになります。
    /// </summary>
    public class Juchu_SekkeiCalc
    {
        public static Boolean InputValidate(RalvaLio.ICTextBox tbMaterialCD /* 材質 */,
                                            RalvaLio.ICTextBox tbHeight /* 箱_高さ */, RalvaLio.ICTextBox tbWidth /* 箱_幅 */, RalvaLio.ICTextBox tbLength /* 箱_長さ */,
                                            RalvaLio.ICRadioButton rbNaisunpo /* 寸法区分1 */, RalvaLio.ICRadioButton rbGaisunpo /* 寸法区分2 */,
                                            RalvaLio.ICTextBox tbPatternCD /* 型式コード */)
        {

            //「必須」「チェック」は１度にかく

            bool result = true;

            //最初に一時退避
            RalvaLio.ICTextBox fwFocusCtrl = null;
            // Kept apart from the text-box slot so that an empty text box gets focus before the
            // radio pair.
            RalvaLio.ICRadioButton fwFocusCtrlRadio = null;

            RalvaLio.ICTextBox ctrl;

            // Every empty field is checked and marked, with no early exit, so all errors show at
            // once. Focus ends on the last empty box in the order material, height, width, length,
            // pattern code.
            ctrl = tbMaterialCD;
            if (string.IsNullOrEmpty(ctrl.Text))
            {
                result = false;
                fwFocusCtrl = ctrl;
                ctrl.IsValid = false;
            }
            ctrl = tbHeight;
            if (string.IsNullOrEmpty(ctrl.Text))
            {
                result = false;
                fwFocusCtrl = ctrl;
                ctrl.IsValid = false;
            }
            ctrl = tbWidth;
            if (string.IsNullOrEmpty(ctrl.Text))
            {
                result = false;
                fwFocusCtrl = ctrl;
                ctrl.IsValid = false;
            }
            ctrl = tbLength;
            if (string.IsNullOrEmpty(ctrl.Text))
            {
                result = false;
                fwFocusCtrl = ctrl;
                ctrl.IsValid = false;
            }
            ctrl = tbPatternCD;
            if (string.IsNullOrEmpty(ctrl.Text))
            {
                result = false;
                fwFocusCtrl = ctrl;
                ctrl.IsValid = false;
            }

            RalvaLio.ICRadioButton rbCtrl = rbNaisunpo;
            RalvaLio.ICRadioButton rbCtrl2 = rbGaisunpo;
            // Neither of the two size-type buttons is chosen, so both are marked invalid, but only
            // the first gets focus.
            if (rbCtrl.IsChecked == false && rbCtrl2.IsChecked == false)
            {
                result = false;
                fwFocusCtrlRadio = rbCtrl;
                rbCtrl.IsValid = false;
                rbCtrl2.IsValid = false;
            }
            // The required-field message box is shown once for all empty fields. The database is
            // not touched until every required field is filled in.
            if (result == false)
            {
                if (fwFocusCtrl != null)
                {
                    fwFocusCtrl.Focus();
                }
                else if (fwFocusCtrlRadio != null)
                {
                    fwFocusCtrlRadio.Focus();
                }
                NorlaRo.ICCommons.ShowRequireErrorMessageBox();
                return result;
            }

            // One connection serves all three code lookups. The finally block closes it even when
            // a check returns early.
            using (SqlConnection connection = NorlaRo.ICSqlClient.CreateConnection())
            {
                connection.Open();
                try
                {
                    // The checks run in a fixed order: pattern code, then size type, then
                    // material. The first one that fails stops the method, and the pattern-code
                    // range check below is skipped.
                    if (NorlaRo.ICCommons.IsValidDivCD(connection, NorlaRo.ICContext.DIV_TYPE.PATTERN, tbPatternCD, "型式区分") == false)
                    {
                        return false;
                    }

                    // Here the value comes from the radio pair via SunpoDiv and not from a text
                    // box, so the pair is passed as a list.
                    if (NorlaRo.ICCommons.IsValidDivCD(connection,
                                                     NorlaRo.ICContext.DIV_TYPE.IO,
                                                     NorlaRo.ICContext.SunpoDiv(rbNaisunpo, rbGaisunpo),
                                                     new List<RalvaLio.ICRadioButton>() { rbNaisunpo, rbGaisunpo },
                                                     "寸法区分") == false)
                    {
                        return false;
                    }

                    if (NorlaRo.ICCommons.IsValidNO_Materials(connection, tbMaterialCD, "材質コード") == false)
                    {
                        return false;
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            //自動計算の対象は型式コード０のみ
            if (tbPatternCD.IntValue() != 0)
            {
                // Reached only after every code is known to be valid. A valid pattern code other
                // than 0 is still refused, because automatic calculation covers only that pattern.
                tbPatternCD.IsValid = false;
                NorlaRo.ICCommons.ShowNoCalcMessageBox("自動計算の対象はA式のみ", "シート寸法等");
                tbPatternCD.Focus();
                result = false;
            }

            return result;
        }


        /// <summary>
        /// 結果を表現する構造体を行います。
        /// </summary>
        public struct SekkeiSunpo
        {
            /// <summary>
            /// 流れ面寸法１ただし長さ
            /// </summary>
            public int c01_men1;

            /// <summary>
            /// 流れ面寸法２ 横細面 
            /// </summary>
            public int c02_men2;

            /// <summary>
            /// 流れ面寸法３ただし長さ
            /// </summary>
            public int c03_men3;

            /// <summary>
            /// 流れ面寸法４ 横細面 
            /// </summary>
            public int c04_men4;

            /// <summary>
            /// 流れ面寸法区分１、２、３、４の中間点 
            /// </summary>
            public int c05_nagareMenChushin;

            /// <summary>
            /// 幅面寸法 上フラップ
            /// </summary>
            public int c06_ueFlap;

            /// <summary>
            /// 小高さ
            /// </summary>
            public int c07_takasa;

            /// <summary>
            /// 幅面寸法 下フラップ
            /// </summary>
            public int c08_sitaFlap;

            /// <summary>
            /// 糊代 
            /// </summary>
            public int c09_norishiro;

            /// <summary>
            /// 流れ面対 １、２
            /// </summary>
            public int c10_men1and2;

            /// <summary>
            /// 流れ面対 ３、４
            /// </summary>
            public int c11_men3and4;

            /// <summary>
            /// 流れ面対 ４辺糊代寸法
            /// </summary>
            public int c12_nagareMenGokei;

            /// <summary>
            /// 幅寸法計
            /// </summary>
            public int c13_habaMenGokei;

            /// <summary>
            /// 小シート寸法ノーマル
            /// </summary>
            public int kodachiSheetSunpoNagare;

            /// <summary>
            /// 小シート寸法 幅、０マージン乗 
            /// </summary>
            public int kodachiSheetSunpoHaba;

            /// <summary>
            /// 丁取り数
            /// </summary>
            public int chodori;

            /// <summary>
            /// 流れ最大寸法
            /// </summary>
            public int nagareSaidai;

            /// <summary>
            /// The argument is ignored. The constructor exists so that chodori starts at 1, whereas
            /// default(SekkeiSunpo) would leave it at 0. Every other field starts at 0.
            /// </summary>
            public SekkeiSunpo(int dummy)
            {
                this.c01_men1 = 0;
                this.c02_men2 = 0;
                this.c03_men3 = 0;
                this.c04_men4 = 0;
                this.c05_nagareMenChushin = 0;
                this.c06_ueFlap = 0;
                this.c07_takasa = 0;
                this.c08_sitaFlap = 0;
                this.c09_norishiro = 0;
                this.c10_men1and2 = 0;
                this.c11_men3and4 = 0;
                this.c12_nagareMenGokei = 0;
                this.c13_habaMenGokei = 0;
                this.kodachiSheetSunpoNagare = 0;
                this.kodachiSheetSunpoHaba = 0;
                this.chodori = 1;
                this.nagareSaidai = 0;
            }
        }

        /// <summary>
        /// シート流れ寸法が流れ最大寸法以内かを判定します。
        /// </summary>
        public static bool Is1P(SekkeiSunpo res)
        {
            //結果
            bool result = (res.nagareSaidai >= res.kodachiSheetSunpoNagare);

            // A flow length equal to nagareSaidai still passes. Only a strictly larger length
            // triggers the message, which the caller sees as false.
            if(result == true)
            {
                return true;
            }

            NorlaRo.ICCommons.ShowNoCalcMessageBox("自動計算対象を超えた寸法", "シート寸法等");
            return false;
        }
        /// <summary>
        /// シート寸法を計算します。
        /// </summary>
        /// <returns>結果を返します。</returns>
        /// <remarks></remarks>
        public static SekkeiSunpo CalcSheetCal(int patternCD, int IOdiv/*内外区分*/, int length, int width, int height, int materialCD)
        {
            // The same IOdiv both selects the m_clac row and decides inner or outer handling in
            // the overload.
            return CalcSheetCal(SelectMCalc(patternCD, IOdiv, materialCD), IOdiv, length, width, height);
        }

        /// <summary>
        /// 計算マスタ（m_clac）の行からシート寸法を計算します。
        /// </summary>
        public static SekkeiSunpo CalcSheetCal(DataRow m_calc, int IOdiv/*内外区分*/, int length, int width, int height)
        {
            SekkeiSunpo result = new SekkeiSunpo(0);

            // Only 0 counts as inner size; any other value goes down the outer branches.
            bool is_InnerSunpo = (0 == IOdiv); //寸法区分 0内寸=1 1外寸法=2 

            // For inner size, valA to valD are added to the sides. For outer size, lengths and
            // widths are used as given, except c04_men4, which adds valD in both branches. Each
            // value is truncated to int before the addition.
            result.c01_men1 = is_InnerSunpo ? length + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valA") : length;
            result.c02_men2 = is_InnerSunpo ? width + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valB") : width;
            result.c03_men3 = is_InnerSunpo ? length + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valC") : length;
            result.c04_men4 = is_InnerSunpo ? width + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valD") : width + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valD");
            // Both flaps use the same formula: half of width plus valG (inner) or valE (outer),
            // rounded half away from zero. For example, width 305 with an offset of 0 gives 152.5,
            // which becomes 153.
            result.c06_ueFlap = (int)Math.Round(((decimal)width + NorlaRo.ICCommons.ToDecimal(m_calc, is_InnerSunpo ? "valG" : "valE")) / 2, 0, MidpointRounding.AwayFromZero);
            result.c07_takasa = height + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valF");
            result.c08_sitaFlap = (int)Math.Round(((decimal)width + NorlaRo.ICCommons.ToDecimal(m_calc, is_InnerSunpo ? "valG" : "valE")) / 2, 0, MidpointRounding.AwayFromZero);
            result.c09_norishiro = (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valH");
            result.c10_men1and2 = result.c01_men1 + result.c02_men2;
            result.c11_men3and4 = result.c03_men3 + result.c04_men4;
            result.c12_nagareMenGokei = result.c01_men1 + result.c02_men2 + result.c03_men3 + result.c04_men4 + result.c09_norishiro;
            result.c13_habaMenGokei = result.c06_ueFlap + result.c07_takasa + result.c08_sitaFlap;

            // valI and valJ are margins added to the flow total and the width total to give the
            // one-box sheet size.
            result.kodachiSheetSunpoNagare = result.c12_nagareMenGokei + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valI");
            result.kodachiSheetSunpoHaba = result.c13_habaMenGokei + (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valJ");

            // Integer division truncates, so a total of 1001 gives a midpoint of 500.
            result.c05_nagareMenChushin = (result.c01_men1 + result.c02_men2 + result.c03_men3 + result.c04_men4 + result.c09_norishiro) / 2;

            //丁どりを考えてみる。
            int MAX_HABA = (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valM");
            // Clamped to at least 1, so the rounding below never divides by zero.
            int SHLINK_HABA = Math.Max(1, (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valO"));
            decimal SEIBUN = NorlaRo.ICCommons.ToDecimal(m_calc, "valJ");
            // Rounds the one-box width up to a multiple of valO. With valO 10, 423 becomes 430,
            // and 420 stays 420.
            int kodachiSheetSunpoHaba = (int)Math.Ceiling((decimal)result.kodachiSheetSunpoHaba / (decimal)SHLINK_HABA) * SHLINK_HABA;
            result.kodachiSheetSunpoHaba = kodachiSheetSunpoHaba;

            //丁とりなしでは最大幅に満たない
            if (MAX_HABA > kodachiSheetSunpoHaba && 0 < result.kodachiSheetSunpoHaba)
            {
                //丁合わずでの数
                int nRatio = 1;

                // Adds one box across per pass while the width for one more box stays within valM.
                // With valM 1000 and the numbers below, two boxes fit and chodori becomes 2.
                while(MAX_HABA > kodachiSheetSunpoHaba)
                {
                    // Width for nRatio + 1 boxes side by side: the summed width times the count, plus
                    // valJ added once, rounded up to a multiple of valO. With width sum 400, valJ
                    // 20 and valO 10: two boxes give 820, three give 1220.
                    int nextHaba = (int)Math.Ceiling(((decimal)(result.c13_habaMenGokei * (nRatio + 1)) + SEIBUN) / (decimal)SHLINK_HABA) * SHLINK_HABA;
                    //最大幅を超える数は取らない
                    if (MAX_HABA < nextHaba)
                    {
                        // Stops at the first count that would exceed valM, so nRatio keeps the
                        // last count that fit.
                        break;
                    }
                    nRatio = nRatio + 1;
                    // Holds the rounded width for nRatio boxes, so after the loop the width
                    // matches the final count.
                    kodachiSheetSunpoHaba = nextHaba;
                }

                // When the one-box width already reaches valM, or is not positive, this block is
                // skipped, and chodori stays 1 with the single-box width.
                result.chodori = nRatio;
                result.kodachiSheetSunpoHaba = kodachiSheetSunpoHaba;
            }
            // valL becomes the limit that Is1P compares with kodachiSheetSunpoNagare.
            result.nagareSaidai = (int)NorlaRo.ICCommons.ToDecimal(m_calc, "valL");

            return result;
        }

        /// <summary>
        /// 指図M2の計算をする
        /// </summary>
        /// <returns>結果を返します。</returns>
        /// <remarks></remarks>
        public static decimal CalcSheetM2(int sheetHaba, int sheetNagare, int sheetAmount)
        {
            // Multiplies width by flow length and divides by 1,000,000, then scales by the count.
            // For example, 1000 × 2000 gives 2, and with 3 sheets the result is 6. The product is
            // formed in int before the cast to decimal.
            decimal sumM2 = (decimal)(sheetHaba * sheetNagare) / 1000000;

            return sumM2 * sheetAmount;
        }

        /// <summary>
        /// M計算テーブルから指定した計算一対取得します。
        /// </summary>
        /// <param name="patternCD">型式コード</param>
        /// <param name="IOdiv">内外寸法区分。0 内寸法。1 外寸法</param>
        /// <param name="materialCD">材質コード</param>
        /// <returns>DataRowを返します。</returns>
        public static DataRow SelectMCalc(int patternCD, int IOdiv, int materialCD)
        {
            // Only rows whose ddate is NULL are considered. The material code is matched against
            // the zaidiv column.
            NorlaRo.ICSqlCommand sqlCommand = new NorlaRo.ICSqlCommand(" SELECT * FROM m_clac WHERE ddate IS NULL AND patternCD=@patternCD AND IOdiv=@IOdiv AND zaidiv=@materialCD ; ");
            sqlCommand.AddParameter("@patternCD", patternCD);
            sqlCommand.AddParameter("@IOdiv", IOdiv);
            sqlCommand.AddParameter("@materialCD", materialCD);

            using (SqlConnection connection = NorlaRo.ICSqlClient.CreateConnection())
            {
                connection.Open();
                try
                {
                    DataTable dt = new DataTable();
                    dt.Load(sqlCommand.ExecuteReader(connection));

                    // When no row matches, null is returned, and callers must handle that before
                    // calculating.
                    if (dt.Rows.Count < 1)
                    {
                        return null;
                    }

                    // If several rows match, the first one read is used; the query sets no
                    // ordering.
                    return dt.Rows[0];

                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
}
