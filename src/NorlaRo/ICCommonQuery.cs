/*
 * Looks up names and codes in master tables for pairs of ICTextBox controls: one box supplies the
 * number key, and the matching name is written into a second box and also returned. Most public
 * wrappers fix the table and column names and delegate to the generic SetName, GetCD and
 * SetClaimClientName helpers. Those helpers bracket identifiers with QuoteName, bind the key as a
 * parameter and skip rows whose ddate is set. Every query method opens its own connection through
 * ICSqlClient and closes it in a finally block, except IsValidDivCD, which runs on a connection
 * the caller supplies. Other helpers read company or control values from m_control for the
 * configured login ID, and count live sale or purchase rows for an order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Smart.RalvaLio;
using System.Data.SqlClient;

namespace Smart.NorlaRo
{
    public class ICCommonQuery
    {
        /// <summary>
        /// Private constructor, because every member is static.
        /// </summary>
        private ICCommonQuery() { }


        #region 顧客事業所

        /// <summary>
        /// 顧客事業所名称セット
        /// </summary>
        /// <param name="no">顧客事業所NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetClientName(ICTextBox no, ICTextBox name)
        {
            // Keyed by clientNO; the name box receives clientname of the live row.
            return SetName("m_client", "clientNO", "clientname", no, name);
        }


        /// <summary>
        /// 顧客略称セット
        /// </summary>
        /// <param name="no">顧客NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetClientRName(ICTextBox no, ICTextBox name)
        {
            // Same key as SetClientName, but the box is filled from clientshortname.
            return SetName("m_client", "clientNO", "clientshortname", no, name);
        }


        /// <summary>
        /// 顧客コードセット
        /// </summary>
        /// <param name="no">顧客NO</param>
        /// <returns></returns>
        public static string GetClientCD(ICTextBox no)
        {
            // Maps the number in the box to its clientCD. GetClientNO below does the reverse
            // lookup through the same GetCD helper by swapping the key column and the result
            // column.
            return GetCD("m_client", "clientCD", "clientNO", no);
        }

        #endregion


        #region 顧客

        /// <summary>
        /// 顧客番号セット
        /// </summary>
        /// <param name="cd">顧客CD</param>
        /// <returns></returns>
        public static string GetClientNO(ICTextBox cd)
        {
            // Reverse lookup: the code box is matched against clientCD as an int and clientNO is
            // returned.
            return GetCD("m_client", "clientNO", "clientCD", cd);
        }

        #endregion

        #region 物件

        /// <summary>
        /// 物件名セット
        /// </summary>
        /// <param name="no">物件番号</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetItemName(ICTextBox no, ICTextBox name)
        {
            return SetName("m_item", "itemNO", "itemname", no, name);
        }

        /// <summary>
        /// 物件コードセット
        /// </summary>
        /// <param name="no">物件NO</param>
        /// <returns></returns>
        public static string GetItemCD(ICTextBox no)
        {
            return GetCD("m_item", "itemCD", "itemNO", no);
        }




        /// <summary>
        /// 物件コードセット
        /// </summary>
        /// <param name="no">物件NO</param>
        /// <returns></returns>
        public static string GetItemCD(string no)
        {
            // String overload. GetCD parses the text with int.Parse instead of going through the
            // box, so non-numeric text throws.
            return GetCD("m_item", "itemCD", "itemNO", no);
        }


        /// <summary>
        /// 物件番号セット
        /// </summary>
        /// <param name="cd">物件CD</param>
        /// <returns></returns>
        public static string GetItemNO(string cd)
        {
            // Reverse of GetItemCD: cd is parsed as an int and compared with itemCD, so only codes
            // that are whole numbers can be looked up.
            return GetCD("m_item", "itemNO", "itemCD", cd);

        }

        #endregion

        #region 仕入先事業所

        /// <summary>
        /// 仕入先事業所名称セット
        /// </summary>
        /// <param name="no">仕入先事業所NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetSupplierName(ICTextBox no, ICTextBox name)
        {
            // Keyed by supplierNO; the name box receives suppliername.
            return SetName("m_supplier", "supplierNO", "suppliername", no, name);
        }

        /// <summary>
        /// 仕入先略称セット
        /// </summary>
        /// <param name="no">仕入先NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetSupplierRName(ICTextBox no, ICTextBox name)
        {
            return SetName("m_supplier", "supplierNO", "suppliershortname", no, name);
        }


        /// <summary>
        /// 仕入先コードセット
        /// </summary>
        /// <param name="no">仕入先NO</param>
        /// <returns></returns>
        public static string GetSupplierCD(ICTextBox no)
        {
            return GetCD("m_supplier", "supplierCD", "supplierNO", no);
        }



        #endregion


        #region 見積材料

        /// <summary>
        /// 見積材料名称セット
        /// </summary>
        /// <param name="no">見積材料NO</param>
        /// <param name="name">名称</param>
        /// <param name="div">見積区分</param>
        /// <returns></returns>
        public static string SetMaterialsName(ICTextBox no, ICTextBox name, ICTextBox div)
        {
            // The div box is filled first by a separate query for materialdiv. That result is
            // discarded here and only the material name is returned. Passing null for div skips
            // the extra round trip.
            if (null != div)
            {
                SetName("m_materials", "materialNO", "materialdiv", no, div);
            }
            return SetName("m_materials", "materialNO", "materialname", no, name);
        }

        #endregion

        #region 荷姿区分

        /// <summary>
        /// 荷姿区分名セット
        /// </summary>
        /// <param name="no">荷姿区分NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetDansyuName(ICTextBox no, ICTextBox name)
        {
            // Uses the overload that adds divNO = @divNO, so divCD is matched only among m_div
            // rows whose divNO is "6". SetKataName and the two Torihiki setters below follow the
            // same pattern with other division numbers.
            return SetName("m_div", "divCD", "divname", "6", no, name);
        }

        #endregion

        #region 型区分

        /// <summary>
        /// 型区分名セット
        /// </summary>
        /// <param name="no">型区分NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetKataName(ICTextBox no, ICTextBox name)
        {
            return SetName("m_div", "divCD", "divname", "4", no, name);
        }

        #endregion

        #region 見積材料

        /// <summary>
        /// 見積材料コードセット
        /// </summary>
        /// <param name="no">見積材料NO</param>
        /// <returns></returns>
        public static string GetMaterialsCD(ICTextBox no)
        {
            // Keyed by materialNO; returns materialCD without writing to any box.
            return GetCD("m_materials", "materialCD", "materialNO", no);
        }

        #endregion


        #region 入金取引

        /// <summary>
        /// 入金取引名称セット
        /// </summary>
        /// <param name="no">入金取引NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetNyukinTorihikiName(ICTextBox no, ICTextBox name)
        {
            return SetName("m_div", "divCD", "divname", "16", no, name);
        }

        #endregion


        #region 出金取引

        /// <summary>
        /// 出金取引区分名セット
        /// </summary>
        /// <param name="no">出金取引区分NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetSyukkinTorihikiName(ICTextBox no, ICTextBox name)
        {
            return SetName("m_div", "divCD", "divname", "17", no, name);
        }

        #endregion

        #region 計上顧客

        /// <summary>
        /// 計上顧客コードセット
        /// </summary>
        /// <param name="no">顧客NO</param>
        /// <returns></returns>
        public static string GetClaimClientCD(ICTextBox no)
        {
            // Returns claimclientCD of the client row. SetClientRNameOnly and SetClaimClientName
            // compare this column against clientCD.
            return GetCD("m_client", "claimclientCD", "clientNO", no);
        }


        #endregion


        /// <summary>
        /// 識別子を角かっこで囲む
        /// </summary>
        /// <param name="name">テーブル名またはフィールド名</param>
        /// <returns>囲んだ識別子</returns>
        private static string QuoteName(string name)
        {
            // Brackets the identifier and doubles any closing bracket inside it, so the whole
            // string stays one SQL Server identifier: a]b becomes [a]]b]. A null name yields []
            // instead of an exception.
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }


        /// <summary>
        /// フィールドと名称セット
        /// </summary>
        /// <param name="tablename">テーブル名</param>
        /// <param name="noname">番号フィールド名</param>
        /// <param name="namename">名称フィールド名</param>
        /// <param name="no">番号コントロール</param>
        /// <param name="name">名称コントロール</param>
        public static string SetName(string tablename, string noname, string namename, ICTextBox no, ICTextBox name)
        {
            // An empty number box clears the name box and skips the database entirely. Every
            // name-setting method in this class begins with the same early exit.
            if (string.IsNullOrEmpty(no.Text))
            {
                name.ICSetValue(string.Empty);
                return string.Empty;
            }

            int bango = no.IntValue();

            // Only the table and column names are concatenated, each through QuoteName. The key
            // value travels as @bango, and ddate IS NULL restricts the match to rows with no ddate
            // value.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT " + QuoteName(namename) +
                                                       " FROM " + QuoteName(tablename) +
                                                       " WHERE ddate IS NULL AND " + QuoteName(noname) + " = @bango ");

            sc.AddParameter("@bango", bango);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    // The scalar result goes through ICCommons.ObjectToString, is written to the
                    // name box, and is also returned, so callers can use either the box or the
                    // string.
                    string result = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    name.ICSetValue(result);
                    return result;
                }
                finally
                {
                    // Closing in finally releases the connection even when the query or ICSetValue
                    // throws; the using block disposes it afterwards as well.
                    con.Close();
                }

            }


        }

        /// <summary>
        /// Variant for tables that have a divNO column, such as m_div. Adding divNO as a second
        /// filter lets the same code number exist in several divisions without the lookups
        /// clashing. The divNO column name is fixed in the SQL, so tablename must have that column.
        /// </summary>
        public static string SetName(string tablename,
            string noname, 
            string namename,
            string divNO,
            ICTextBox no, 
            ICTextBox name)
        {
            if (string.IsNullOrEmpty(no.Text))
            {
                name.ICSetValue(string.Empty);
                return string.Empty;
            }

            int bango = no.IntValue();

            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT " + QuoteName(namename) +
                                                       " FROM " + QuoteName(tablename) +
                                                       " WHERE ddate IS NULL AND divNO = @divNO AND " + QuoteName(noname) + " = @bango ");
            sc.AddParameter("@bango", bango);
            // divNO is bound as the string the caller passes, for example "4" from SetKataName,
            // not as an int.
            sc.AddParameter("@divNO", divNO);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string result = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    name.ICSetValue(result);
                    return result;
                }
                finally
                {
                    con.Close();
                }

            }

        }


        /// <summary>
        /// コード取得
        /// </summary>
        /// <param name="tablename">テーブル名</param>
        /// <param name="cdname">コードフィールド名</param>
        /// <param name="noname">番号フィールド名</param>
        /// <param name="tbNo">番号コントロール</param>
        /// <returns>コード</returns>
        public static string GetCD(string tablename, string cdname, string noname, ICTextBox tbNo)
        {
            // Unlike SetName, there is no box to clear, so an empty number box simply returns an
            // empty code without querying.
            if (string.IsNullOrEmpty(tbNo.Text))
            {


                return string.Empty;
            }

            int no = tbNo.IntValue();

            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT " + QuoteName(cdname) +
                                                        " FROM " + QuoteName(tablename) +
                                                        " WHERE ddate IS NULL AND " + QuoteName(noname) + " = @no ");
            sc.AddParameter("@no", no);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(sc.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }

            }

        }


        /// <summary>
        /// コード取得
        /// </summary>
        /// <param name="tablename">テーブル名</param>
        /// <param name="cdname">コードフィールド名</param>
        /// <param name="noname">番号フィールド名</param>
        /// <param name="tbNo">番号</param>
        /// <returns>コード</returns>
        public static string GetCD(string tablename, string cdname, string noname, string tbNo)
        {
            // Null or empty text returns empty before any parsing.
            if (string.IsNullOrEmpty(tbNo))
            {


                return string.Empty;
            }

            // int.Parse throws FormatException for non-numeric text and OverflowException for
            // values outside the int range, so callers must pass a valid number.
            int no = int.Parse(tbNo);

            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT " + QuoteName(cdname) +
                                                        " FROM " + QuoteName(tablename) +
                                                        " WHERE ddate IS NULL AND " + QuoteName(noname) + " = @no ");
            sc.AddParameter("@no", no);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(sc.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }

            }

        }


        /// <summary>
        /// 区分名取得（更新用）
        /// </summary>
        /// <param name="divNO">区分NO</param>
        /// <param name="cd">区分CD</param>
        /// <param name="name">区分名</param>
        /// <returns>区分名</returns>
        public static string SetDivName(int divNO, ICTextBox cd, ICTextBox name)
        {
            if (string.IsNullOrEmpty(cd.Text))
            {
                name.ICSetValue(string.Empty);
                return string.Empty;
            }

            int code = cd.IntValue();

            // Table and columns are fixed here, so nothing goes through QuoteName. The division
            // number comes from the caller as an int and the code comes from the box.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT divname FROM m_div" +
                                                       " WHERE ddate IS NULL AND divNO = @divNO AND divCD = @divCD ");

            sc.AddParameter("@divNO", divNO);
            sc.AddParameter("@divCD", code);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string result = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    name.ICSetValue(result);
                    return result;
                }
                finally
                {
                    con.Close();
                }

            }


        }

        /// <summary>
        /// 区分マスタに存在するかどうか
        /// </summary>
        public static bool IsValidDivCD(SqlConnection con, int divNO, string divCD)
        {
            if (string.IsNullOrEmpty(divCD))
            {
                // 区分コードがないときは常にTrue
                return true;
            }
            // Selecting divname only supplies a column. The answer is whether any live row exists
            // for this division and code, and the value itself is never read.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT divname FROM m_div" +
                                                       " WHERE ddate IS NULL AND divNO = @divNO AND divCD = @divCD ");

            sc.AddParameter("@divNO", divNO);
            sc.AddParameter("@divCD", divCD);

            // The caller owns con: this method never opens or closes it, so the caller must manage
            // its state. This lets several checks share one connection.
            using (SqlDataReader reader = sc.ExecuteReader(con))
            {
                try
                {
                    return reader.HasRows;
                }
                finally
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Reads companyName from the first m_control row whose loginID matches
        /// ICAppConfigs.LoginID, which is "1" when that setting is blank. TOP 1 has no ORDER BY, so
        /// if several rows match, the server decides which one is returned.
        /// </summary>
        public static string GetCompanyName()
        {
            //会社名取得
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT TOP 1 companyName FROM m_control " +
                " WHERE loginID = @loginID ");
            sc.AddParameter("@loginID", ICAppConfigs.LoginID);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(sc.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }

            }
        }


        /// <summary>
        /// コントロールの情報を取得
        /// </summary>
        public static string GetControlItem(string str)
        {
            // An empty column name returns empty at once, before any query is built.
            if (string.IsNullOrEmpty(str))
                return string.Empty;

            //コントロールの情報を取得
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT TOP 1 " + QuoteName(str) + " FROM m_control " +
                " WHERE loginID = @loginID ");
            sc.AddParameter("@loginID", ICAppConfigs.LoginID);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    return ICCommons.ObjectToString(sc.ExecuteScalar(con));
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 受注に対して売上が計上されているかどうか
        /// </summary>
        /// <param name="orderNO">受注NO</param>
        public static bool CheckUriageZumi(string orderNO)
        {
            // count(*) without grouping always returns one row, so the converted count is compared
            // with the text "0". Zero means no live sale row for the order; any other result
            // returns true. orderNO is bound as a string.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT count(*) FROM t_sale WHERE orderNO = @orderNO AND ddate IS NULL " +           
                "");
            sc.AddParameter("@orderNO", orderNO);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string data = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    if (data.Equals("0"))
                        return false;

                    return true;
                }
                finally
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 受注に対して仕入が計上されているかどうか
        /// </summary>
        /// <param name="orderNO">受注NO</param>
        public static bool CheckShiireZumi(string orderNO)
        {
            // Same count check as CheckUriageZumi, but against t_buy.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT count(*) FROM t_buy WHERE orderNO = @orderNO AND ddate IS NULL " +
                "");
            sc.AddParameter("@orderNO", orderNO);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string data = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    if (data.Equals("0"))
                        return false;


                    return true;
                }
                finally
                {
                    con.Close();
                }
            }
        }


        /// <summary>
        /// フィールドと計上名称セット
        /// </summary>
        /// <param name="no">番号コントロール</param>
        /// <param name="name">名称コントロール</param>
        public static string SetClientRNameOnly(ICTextBox no, ICTextBox name)
        {
            if (string.IsNullOrEmpty(no.Text))
            {
                name.ICSetValue(string.Empty);
                return string.Empty;
            }

            int bango = no.IntValue();

            // The name is found only for clients whose claimclientCD equals their own clientCD.
            // For any other client no row matches, and the box is set from the converted empty
            // result.
            ICSqlCommand sc = ICSqlClient.CreateBuilder("SELECT clientshortname FROM m_client WHERE ddate IS NULL AND claimclientCD = clientCD AND clientNO=@clientNO");

            sc.AddParameter("@clientNO", bango);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string result = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    name.ICSetValue(result);
                    return result;
                }
                finally
                {
                    con.Close();
                }

            }


        }


        /// <summary>
        /// 計上顧客名セット
        /// </summary>
        /// <param name="no">顧客NO</param>
        /// <param name="name">名称</param>
        /// <returns></returns>
        public static string SetClaimClientName(ICTextBox no, ICTextBox name)
        {
            // Same table and columns as SetClientName, but routed through the overload that also
            // requires clientCD = claimclientCD.
            return SetClaimClientName("m_client", "clientNO", "clientname", no, name);
        }

        /// <summary>
        /// フィールドと名称セット
        /// </summary>
        /// <param name="tablename">テーブル名</param>
        /// <param name="noname">番号フィールド名</param>
        /// <param name="namename">名称フィールド名</param>
        /// <param name="no">番号コントロール</param>
        /// <param name="name">名称コントロール</param>
        public static string SetClaimClientName(string tablename, string noname, string namename, ICTextBox no, ICTextBox name)
        {
            if (string.IsNullOrEmpty(no.Text))
            {
                name.ICSetValue(string.Empty);
                return string.Empty;
            }

            int bango = no.IntValue();

            // Same as SetName plus the clientCD = claimclientCD condition. Those two column names
            // are fixed in the SQL, so tablename must contain both.
            ICSqlCommand sc = ICSqlClient.CreateBuilder(" SELECT " + QuoteName(namename) +
                                                       " FROM " + QuoteName(tablename) +
                                                       " WHERE ddate IS NULL AND " + QuoteName(noname) + " = @bango AND clientCD = claimclientCD ");
            sc.AddParameter("@bango", bango);

            using (SqlConnection con = ICSqlClient.CreateConnection())
            {
                con.Open();
                try
                {
                    string result = ICCommons.ObjectToString(sc.ExecuteScalar(con));
                    name.ICSetValue(result);
                    return result;
                }
                finally
                {
                    con.Close();
                }

            }
        }


    }
}
