/*
 * Runs a print screen for sales slips. The user enters ranges for sale date, sale number,
 * billing-client number and client number. Printing first validates the inputs, then GetDenpyoNo
 * collects the matching sale numbers, then Src_Nouhin turns each sale's detail rows into one wide
 * row with six line slots plus client and company header fields. That table becomes the DataSource
 * of NohinsyoReport, which is run and shown in a report viewer. Every button handler shares the
 * _btnFlg field to ignore clicks that arrive while another action is still running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Smart.RalvaLio.ICValidators;
using Smart.NorlaRo;
using Smart.Reports;

namespace Smart.Pages.HanbaiKanri
{
    /// <summary>
    /// DenpyoHakkouページ
    /// </summary>
    public partial class DenpyoHakkou : ICPage
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DenpyoHakkou()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="obj">遷移元から渡されたObject</param>
        /// <returns>遷移元から渡されたObject</returns>
        public override object Initialize(object obj = null)
        {
            // Seeds the sale-date range from the year and month of ICContext.ShoriBi, so that
            // opening the screen and printing straight away searches a range built from the
            // processing date.
            this.tbUriageBiFrom.ICSetValue(ICCommons.CalGessyo(ICContext.ShoriBi.Year, ICContext.ShoriBi.Month));
            this.tbUriageBiTo.ICSetValue(
                ICCommons.CalGetsumatsu(ICContext.ShoriBi.Year, ICContext.ShoriBi.Month));
            // Focus starts in the first search box, the same box the print handlers return focus
            // to after a successful print.
            this.tbUriageBiFrom.Focus();

            // The base implementation receives the navigation object unchanged, and its return
            // value becomes this method's return value.
            return base.Initialize(obj);
        }

        /// <summary>
        /// 伝票表示条件を取得する
        /// </summary>
        /// <returns>検索結果</returns>
        private DataTable GetDenpyoNo()
        {
            // Returns one column, saleNO, with one row per distinct sale that passes every entered
            // range, sorted by sale number. Src_Nouhin takes this table as its input.
            DataTable dt_list = new DataTable();
            ICSqlCommand sCmd = ICSqlClient.CreateBuilder();

            // t_sale is read as detail rows, since Src_Nouhin groups it by saleno. DISTINCT
            // therefore reduces a sale with several details to one number. tokui is the sale's
            // client and sekyu is that client's claimclientCD client. Both joins are LEFT joins,
            // so a missing client does not remove a sale unless a client-number bound is also
            // entered. With a bound, the NULL comparison fails and the sale drops out.
            var sql = "SELECT DISTINCT s.saleNO " +
                      "FROM t_sale s " +
                      "LEFT OUTER JOIN m_client tokui ON tokui.clientCD = s.clientCD " +
                      "LEFT OUTER JOIN m_client sekyu ON sekyu.clientCD = tokui.claimclientCD " +
                      "WHERE s.ddate IS NULL ";
            // The fixed part must go in before the optional conditions, because each of them
            // starts with AND and relies on the WHERE clause already being open.
            sCmd.AppendQuery(sql);
            // Each optional bound passes three things: a fragment with a {0} slot, its own
            // parameter name and the text box value. The box text never appears in the SQL string
            // directly.
            sCmd.AddIsNotNullOrEmpty(" AND s.saledate >= {0} ", "@saledateFrom", this.tbUriageBiFrom.Text);
            sCmd.AddIsNotNullOrEmpty(" AND s.saledate <= {0} ", "@saledateTo", this.tbUriageBiTo.Text);
            sCmd.AddIsNotNullOrEmpty(" AND s.saleNO >= {0} ", "@saleNOFrom", this.tbDenpyoNoFrom.Text);
            sCmd.AddIsNotNullOrEmpty(" AND s.saleNO <= {0} ", "@saleNOTo", this.tbDenpyoNoTo.Text);
            // The billing-client bounds test sekyu, which is the client reached through the sale
            // client's claimclientCD, and not the sale's own client.
            sCmd.AddIsNotNullOrEmpty(" AND sekyu.clientNO >= {0} ", "@seikyusakiNOFrom", this.tbSeikyusakiNo_f.Text);
            sCmd.AddIsNotNullOrEmpty(" AND sekyu.clientNO <= {0} ", "@seikyusakiNOTo", this.tbSeikyusakiNo_t.Text);
            // The client-number bounds test tokui, which is the client on the sale row itself.
            sCmd.AddIsNotNullOrEmpty(" AND tokui.clientNO >= {0} ", "@tokuisakiNOFrom", this.tbTokuisakiNo_f.Text);
            sCmd.AddIsNotNullOrEmpty(" AND tokui.clientNO <= {0} ", "@tokuisakiNOTo", this.tbTokuisakiNo_t.Text);
            // ORDER BY goes last so that it follows whichever AND conditions were added above.
            sCmd.AppendQuery(" ORDER BY s.saleNO ");

            // SQL実行
            using (var cn = ICSqlClient.CreateConnection())
            {
                // The connection is opened here and handed to ExecuteReader. Close in the finally
                // block runs even if loading throws, and the using block then disposes the
                // connection.
                cn.Open();
                try
                {
                    // DataTable.Load reads the whole reader into dt_list before the connection is
                    // closed, so the returned table does not depend on the connection.
                    dt_list.Load(sCmd.ExecuteReader(cn));
                }
                finally
                {
                    cn.Close();
                }
            }

            // An empty table is returned when nothing matches. btnInsatu_Click checks for that
            // case before calling Src_Nouhin.
            return dt_list;
        }

        /// <summary>
        /// 出力条件を取得する
        /// </summary>
        /// <param name="dt_list">データリスト</param>
        /// <returns>検索結果</returns>
        public DataTable Src_Nouhin(DataTable dt_list)
        {
            // Builds one output row per sale number in dt_list. The inner query pivots up to six
            // detail rows (detailsNO 1 to 6) into columns item1..syosu6. It also computes R1..R6,
            // the position of each detail number among the sale's detail rows whose ddate is NULL.
            // The outer query then uses those positions to fill the slots in order, and adds
            // client, billing-client and company fields.
            DataTable dt = new DataTable();
            ICSqlCommand sCmd = ICSqlClient.CreateBuilder();

            //明細1
            StringBuilder sb = new StringBuilder();
            // The outer SELECT reads from the derived table sa, built further down, and from the
            // comma-joined m_client m1, m_client m2 and m_control mc.
            sb.Append(" SELECT ");
            sb.Append("  sa.clientCD");
            // m1 is the sale's own client. m2 is the client that m1.claimclientCD points to, and
            // it supplies seikyuname. The post, address, phone and fax aliased as seikyu* come
            // from m1.
            sb.Append(" ,m1.clientNo");
            sb.Append(" ,m1.clientname  as clientname");
            sb.Append(" ,m2.clientname as seikyuname");
            sb.Append(" ,m1.post as seikyupost");
            sb.Append(" ,m1.adr1 as seikyuuadr1");
            sb.Append(" ,m1.adr2 as seikyuadr2");
            sb.Append(" ,m1.tel as seikyutel ");
            sb.Append(" ,m1.FAX as seikyufax");
            sb.Append(" ,sa.saledate");
            sb.Append(" ,sa.saleNo");
            sb.Append(" ,sa.zentaibiko");
            sb.Append(" ,mc.companyName as kaishaName");
            // Builds one address string from the fixed postal mark, mc.post and mc.adr1, with a
            // trailing space. Under SQL Server's default NULL handling, a NULL post or adr1 makes
            // the whole kaisyaadr1 NULL.
            sb.Append(" ,'〒' + mc.post + mc.adr1 + ' ' as kaisyaadr1");
            sb.Append(" ,mc.adr2 as kaisyaadr2");
            sb.Append(" ,mc.tel as kaisyatel");
            sb.Append(" ,mc.FAX as kaisyafax");

            // Output slot 1 takes the detail whose rank R is 1. Every slot n from 1 to 6 repeats
            // this pattern with R = n, which closes gaps in detail numbers. Example: details 1, 3
            // and 4 have NULL ddate, so R1=1, R2=NULL, R3=2, R4=3. Output item2 is then sa.item3,
            // item3 is sa.item4, and slots 4 to 6 are NULL.
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.item1 ELSE CASE WHEN sa.R2=1 THEN sa.item2 ELSE CASE WHEN sa.R3=1 THEN sa.item3 ELSE CASE WHEN sa.R4=1 THEN sa.item4 ELSE CASE WHEN sa.R5=1 THEN sa.item5 ELSE CASE WHEN sa.R6 = 1 THEN sa.item6 ELSE NULL END END END END END END as item1 ");
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.itemno1 ELSE CASE WHEN sa.R2=1 THEN sa.itemno2 ELSE CASE WHEN sa.R3=1 THEN sa.itemno3 ELSE CASE WHEN sa.R4=1 THEN sa.itemno4 ELSE CASE WHEN sa.R5=1 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 1 THEN sa.itemno6 ELSE NULL END END END END END END as itemno1 ");
            // The CASE chooses by rank only. It returns whatever suryo the selected detail
            // carries, including NULL.
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.suryo1 ELSE CASE WHEN sa.R2=1 THEN sa.suryo2 ELSE CASE WHEN sa.R3=1 THEN sa.suryo3 ELSE CASE WHEN sa.R4=1 THEN sa.suryo4 ELSE CASE WHEN sa.R5=1 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 1 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo1 ");
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.price1 ELSE CASE WHEN sa.R2=1 THEN sa.price2 ELSE CASE WHEN sa.R3=1 THEN sa.price3 ELSE CASE WHEN sa.R4=1 THEN sa.price4 ELSE CASE WHEN sa.R5=1 THEN sa.price5 ELSE CASE WHEN sa.R6 = 1 THEN sa.price6 ELSE NULL END  END END END END END as price1 ");
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.total1 ELSE CASE WHEN sa.R2=1 THEN sa.total2 ELSE CASE WHEN sa.R3=1 THEN sa.total3 ELSE CASE WHEN sa.R4=1 THEN sa.total4 ELSE CASE WHEN sa.R5=1 THEN sa.total5 ELSE CASE WHEN sa.R6 = 1 THEN sa.total6 ELSE NULL END  END END END END END as total1 ");
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.biko1 ELSE CASE WHEN sa.R2=1 THEN sa.biko2 ELSE CASE WHEN sa.R3=1 THEN sa.biko3 ELSE CASE WHEN sa.R4=1 THEN sa.biko4 ELSE CASE WHEN sa.R5=1 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 1 THEN sa.biko6 ELSE NULL END  END END END END END as biko1 ");
            // syosu holds the two-character fraction text built in the inner query. Moving it with
            // the same rank keeps it paired with the price from the same detail.
            sb.Append(" ,CASE WHEN sa.R1=1 THEN sa.syosu1 ELSE CASE WHEN sa.R2=1 THEN sa.syosu2 ELSE CASE WHEN sa.R3=1 THEN sa.syosu3 ELSE CASE WHEN sa.R4=1 THEN sa.syosu4 ELSE CASE WHEN sa.R5=1 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 1 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu1 ");

            // Slot 2 repeats the slot-1 pattern for rank 2. Every column must test the same R
            // values in the same order, or fields from different details would end up in one
            // output line.
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.item1 ELSE CASE WHEN sa.R2=2 THEN sa.item2 ELSE CASE WHEN sa.R3=2 THEN sa.item3 ELSE CASE WHEN sa.R4=2 THEN sa.item4 ELSE CASE WHEN sa.R5=2 THEN sa.item5 ELSE CASE WHEN sa.R6 = 2 THEN sa.item6 ELSE NULL END  END END END END END as item2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.itemno1 ELSE CASE WHEN sa.R2=2 THEN sa.itemno2 ELSE CASE WHEN sa.R3=2 THEN sa.itemno3 ELSE CASE WHEN sa.R4=2 THEN sa.itemno4 ELSE CASE WHEN sa.R5=2 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 2 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.suryo1 ELSE CASE WHEN sa.R2=2 THEN sa.suryo2 ELSE CASE WHEN sa.R3=2 THEN sa.suryo3 ELSE CASE WHEN sa.R4=2 THEN sa.suryo4 ELSE CASE WHEN sa.R5=2 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 2 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.price1 ELSE CASE WHEN sa.R2=2 THEN sa.price2 ELSE CASE WHEN sa.R3=2 THEN sa.price3 ELSE CASE WHEN sa.R4=2 THEN sa.price4 ELSE CASE WHEN sa.R5=2 THEN sa.price5 ELSE CASE WHEN sa.R6 = 2 THEN sa.price6 ELSE NULL END  END END END END END as price2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.total1 ELSE CASE WHEN sa.R2=2 THEN sa.total2 ELSE CASE WHEN sa.R3=2 THEN sa.total3 ELSE CASE WHEN sa.R4=2 THEN sa.total4 ELSE CASE WHEN sa.R5=2 THEN sa.total5 ELSE CASE WHEN sa.R6 = 2 THEN sa.total6 ELSE NULL END  END END END END END as total2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.biko1 ELSE CASE WHEN sa.R2=2 THEN sa.biko2 ELSE CASE WHEN sa.R3=2 THEN sa.biko3 ELSE CASE WHEN sa.R4=2 THEN sa.biko4 ELSE CASE WHEN sa.R5=2 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 2 THEN sa.biko6 ELSE NULL END  END END END END END as biko2 ");
            sb.Append(" ,CASE WHEN sa.R1=2 THEN sa.syosu1 ELSE CASE WHEN sa.R2=2 THEN sa.syosu2 ELSE CASE WHEN sa.R3=2 THEN sa.syosu3 ELSE CASE WHEN sa.R4=2 THEN sa.syosu4 ELSE CASE WHEN sa.R5=2 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 2 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu2 ");

            // Slot 3 uses rank 3. A sale with only two detail rows has no R equal to 3, so every
            // slot-3 column ends up NULL.
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.item1 ELSE CASE WHEN sa.R2=3 THEN sa.item2 ELSE CASE WHEN sa.R3=3 THEN sa.item3 ELSE CASE WHEN sa.R4=3 THEN sa.item4 ELSE CASE WHEN sa.R5=3 THEN sa.item5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.item6 ELSE NULL END  END END END END END as item3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.itemno1 ELSE CASE WHEN sa.R2=3 THEN sa.itemno2 ELSE CASE WHEN sa.R3=3 THEN sa.itemno3 ELSE CASE WHEN sa.R4=3 THEN sa.itemno4 ELSE CASE WHEN sa.R5=3 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.itemno6 ELSE NULL END  END END END END END as itemno3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.suryo1 ELSE CASE WHEN sa.R2=3 THEN sa.suryo2 ELSE CASE WHEN sa.R3=3 THEN sa.suryo3 ELSE CASE WHEN sa.R4=3 THEN sa.suryo4 ELSE CASE WHEN sa.R5=3 THEN sa.suryo5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.suryo6 ELSE NULL END  END END END END END as suryo3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.price1 ELSE CASE WHEN sa.R2=3 THEN sa.price2 ELSE CASE WHEN sa.R3=3 THEN sa.price3 ELSE CASE WHEN sa.R4=3 THEN sa.price4 ELSE CASE WHEN sa.R5=3 THEN sa.price5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.price6 ELSE NULL END  END END END END END as price3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.total1 ELSE CASE WHEN sa.R2=3 THEN sa.total2 ELSE CASE WHEN sa.R3=3 THEN sa.total3 ELSE CASE WHEN sa.R4=3 THEN sa.total4 ELSE CASE WHEN sa.R5=3 THEN sa.total5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.total6 ELSE NULL END  END END END END END as total3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.biko1 ELSE CASE WHEN sa.R2=3 THEN sa.biko2 ELSE CASE WHEN sa.R3=3 THEN sa.biko3 ELSE CASE WHEN sa.R4=3 THEN sa.biko4 ELSE CASE WHEN sa.R5=3 THEN sa.biko5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.biko6 ELSE NULL END  END END END END END as biko3 ");
            sb.Append(" ,CASE WHEN sa.R1=3 THEN sa.syosu1 ELSE CASE WHEN sa.R2=3 THEN sa.syosu2 ELSE CASE WHEN sa.R3=3 THEN sa.syosu3 ELSE CASE WHEN sa.R4=3 THEN sa.syosu4 ELSE CASE WHEN sa.R5=3 THEN sa.syosu5 ELSE CASE WHEN sa.R6 = 3 THEN  sa.syosu6 ELSE NULL END  END END END END END as syosu3 ");
            // Slot 4 uses rank 4, in the same pattern as slots 1 to 3.
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.item1 ELSE CASE WHEN sa.R2=4 THEN sa.item2 ELSE CASE WHEN sa.R3=4 THEN sa.item3 ELSE CASE WHEN sa.R4=4 THEN sa.item4 ELSE CASE WHEN sa.R5=4 THEN sa.item5 ELSE CASE WHEN sa.R6 = 4 THEN sa.item6 ELSE NULL END  END END END END END as item4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.itemno1 ELSE CASE WHEN sa.R2=4 THEN sa.itemno2 ELSE CASE WHEN sa.R3=4 THEN sa.itemno3 ELSE CASE WHEN sa.R4=4 THEN sa.itemno4 ELSE CASE WHEN sa.R5=4 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 4 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.suryo1 ELSE CASE WHEN sa.R2=4 THEN sa.suryo2 ELSE CASE WHEN sa.R3=4 THEN sa.suryo3 ELSE CASE WHEN sa.R4=4 THEN sa.suryo4 ELSE CASE WHEN sa.R5=4 THEN sa.suryo5 ELSE  CASE WHEN sa.R6 = 4 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.price1 ELSE CASE WHEN sa.R2=4 THEN sa.price2 ELSE CASE WHEN sa.R3=4 THEN sa.price3 ELSE CASE WHEN sa.R4=4 THEN sa.price4 ELSE CASE WHEN sa.R5=4 THEN sa.price5 ELSE  CASE WHEN sa.R6 = 4 THEN sa.price6 ELSE NULL END  END END END END END as price4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.total1 ELSE CASE WHEN sa.R2=4 THEN sa.total2 ELSE CASE WHEN sa.R3=4 THEN sa.total3 ELSE CASE WHEN sa.R4=4 THEN sa.total4 ELSE CASE WHEN sa.R5=4 THEN sa.total5 ELSE  CASE WHEN sa.R6 = 4 THEN sa.total6 ELSE NULL END  END END END END END as total4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.biko1 ELSE CASE WHEN sa.R2=4 THEN sa.biko2 ELSE CASE WHEN sa.R3=4 THEN sa.biko3 ELSE CASE WHEN sa.R4=4 THEN sa.biko4 ELSE CASE WHEN sa.R5=4 THEN sa.biko5 ELSE  CASE WHEN sa.R6 = 4 THEN sa.biko6 ELSE NULL END  END END END END END as biko4 ");
            sb.Append(" ,CASE WHEN sa.R1=4 THEN sa.syosu1 ELSE CASE WHEN sa.R2=4 THEN sa.syosu2 ELSE CASE WHEN sa.R3=4 THEN sa.syosu3 ELSE CASE WHEN sa.R4=4 THEN sa.syosu4 ELSE CASE WHEN sa.R5=4 THEN sa.syosu5 ELSE  CASE WHEN sa.R6 = 4 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu4 ");

            // Slot 5 uses rank 5, in the same pattern.
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.item1 ELSE CASE WHEN sa.R2=5 THEN sa.item2 ELSE CASE WHEN sa.R3=5 THEN sa.item3 ELSE CASE WHEN sa.R4=5 THEN sa.item4 ELSE CASE WHEN sa.R5=5 THEN sa.item5 ELSE CASE WHEN sa.R6 = 5 THEN sa.item6 ELSE NULL END  END END END END END as item5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.itemno1 ELSE CASE WHEN sa.R2=5 THEN sa.itemno2 ELSE CASE WHEN sa.R3=5 THEN sa.itemno3 ELSE CASE WHEN sa.R4=5 THEN sa.itemno4 ELSE CASE WHEN sa.R5=5 THEN sa.itemno5 ELSE CASE WHEN sa.R6 = 5 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.suryo1 ELSE CASE WHEN sa.R2=5 THEN sa.suryo2 ELSE CASE WHEN sa.R3=5 THEN sa.suryo3 ELSE CASE WHEN sa.R4=5 THEN sa.suryo4 ELSE CASE WHEN sa.R5=5 THEN sa.suryo5 ELSE  CASE WHEN sa.R6 = 5 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.price1 ELSE CASE WHEN sa.R2=5 THEN sa.price2 ELSE CASE WHEN sa.R3=5 THEN sa.price3 ELSE CASE WHEN sa.R4=5 THEN sa.price4 ELSE CASE WHEN sa.R5=5 THEN sa.price5 ELSE  CASE WHEN sa.R6 = 5 THEN sa.price6 ELSE NULL END  END END END END END as price5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.total1 ELSE CASE WHEN sa.R2=5 THEN sa.total2 ELSE CASE WHEN sa.R3=5 THEN sa.total3 ELSE CASE WHEN sa.R4=5 THEN sa.total4 ELSE CASE WHEN sa.R5=5 THEN sa.total5 ELSE  CASE WHEN sa.R6 = 5 THEN sa.total6 ELSE NULL END  END END END END END as total5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.biko1 ELSE CASE WHEN sa.R2=5 THEN sa.biko2 ELSE CASE WHEN sa.R3=5 THEN sa.biko3 ELSE CASE WHEN sa.R4=5 THEN sa.biko4 ELSE CASE WHEN sa.R5=5 THEN sa.biko5 ELSE  CASE WHEN sa.R6 = 5 THEN sa.biko6 ELSE NULL END  END END END END END as biko5 ");
            sb.Append(" ,CASE WHEN sa.R1=5 THEN sa.syosu1 ELSE CASE WHEN sa.R2=5 THEN sa.syosu2 ELSE CASE WHEN sa.R3=5 THEN sa.syosu3 ELSE CASE WHEN sa.R4=5 THEN sa.syosu4 ELSE CASE WHEN sa.R5=5 THEN sa.syosu5 ELSE  CASE WHEN sa.R6 = 5 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu5 ");

            // Slot 6 uses rank 6. Only detail numbers 1 to 6 are pivoted, so no rank above 6 can
            // be produced.
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.item1 ELSE CASE WHEN sa.R2=6 THEN sa.item2 ELSE CASE WHEN sa.R3=6 THEN sa.item3 ELSE CASE WHEN sa.R4=6 THEN sa.item4 ELSE CASE WHEN sa.R5=6 THEN sa.item5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.item6 ELSE NULL END  END END END END END as item6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.itemno1 ELSE CASE WHEN sa.R2=6 THEN sa.itemno2 ELSE CASE WHEN sa.R3=6 THEN sa.itemno3 ELSE CASE WHEN sa.R4=6 THEN sa.itemno4 ELSE CASE WHEN sa.R5=6 THEN sa.itemno5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.itemno6 ELSE NULL END  END END END END END as itemno6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.suryo1 ELSE CASE WHEN sa.R2=6 THEN sa.suryo2 ELSE CASE WHEN sa.R3=6 THEN sa.suryo3 ELSE CASE WHEN sa.R4=6 THEN sa.suryo4 ELSE CASE WHEN sa.R5=6 THEN sa.suryo5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.suryo6 ELSE NULL END  END END END END END as suryo6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.price1 ELSE CASE WHEN sa.R2=6 THEN sa.price2 ELSE CASE WHEN sa.R3=6 THEN sa.price3 ELSE CASE WHEN sa.R4=6 THEN sa.price4 ELSE CASE WHEN sa.R5=6 THEN sa.price5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.price6 ELSE NULL END  END END END END END as price6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.total1 ELSE CASE WHEN sa.R2=6 THEN sa.total2 ELSE CASE WHEN sa.R3=6 THEN sa.total3 ELSE CASE WHEN sa.R4=6 THEN sa.total4 ELSE CASE WHEN sa.R5=6 THEN sa.total5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.total6 ELSE NULL END  END END END END END as total6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.biko1 ELSE CASE WHEN sa.R2=6 THEN sa.biko2 ELSE CASE WHEN sa.R3=6 THEN sa.biko3 ELSE CASE WHEN sa.R4=6 THEN sa.biko4 ELSE CASE WHEN sa.R5=6 THEN sa.biko5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.biko6 ELSE NULL END  END END END END END as biko6 ");
            sb.Append(" ,CASE WHEN sa.R1=6 THEN sa.syosu1 ELSE CASE WHEN sa.R2=6 THEN sa.syosu2 ELSE CASE WHEN sa.R3=6 THEN sa.syosu3 ELSE CASE WHEN sa.R4=6 THEN sa.syosu4 ELSE CASE WHEN sa.R5=6 THEN sa.syosu5 ELSE  CASE WHEN sa.R6 = 6 THEN sa.syosu6 ELSE NULL END  END END END END END as syosu6 ");

            // Adds the six raw inner totals, with ISNULL turning missing details into 0. The sum
            // is computed from the detailsNO-keyed columns, not the ranked slots, but it counts
            // the same details either way. Example: totals 1000, NULL, 250 and nothing else gives
            // 1250.
            sb.Append(" ,(ISNULL(sa.total1,0) + ISNULL(sa.total2,0) + ISNULL(sa.total3,0) + ISNULL(sa.total4,0) + ISNULL(sa.total5,0) + ISNULL(sa.total6,0) ) as sum");

            sb.Append(" from");
            // The derived table sa groups t_sale by saleno, so each sale becomes exactly one row
            // before the master tables are joined.
            sb.Append(" (select ");
            // Grouping is by saleno only, so the header-level fields are taken through MAX to get
            // a single value per group.
            sb.Append(" MAX(s.clientCD) as clientCD");
            sb.Append(" ,MAX(s.saledate) as saledate");
            sb.Append(" ,MAX(s.saleNo) as saleNo");
            sb.Append(" ,MAX(s.zentaibiko) as zentaibiko");
             //明細1
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.itemname  ELSE null END) as item1");
            // Each MAX(CASE ...) keeps only the row with that detailsNO and ignores the NULLs from
            // the other rows. If a sale had two rows with the same detailsNO, the larger value
            // would win.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN i.itemno  ELSE null END) as itemno1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.saleamout ELSE null END) as suryo1");
            // FLOOR keeps the whole-number part of saleprice. The fraction is carried separately
            // in syosu1.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN FLOOR(s.saleprice) ELSE null END) as price1");
            // Converting to decimal(20,0) removes the fraction from the line total by rounding.
            // For example, 1234.5 becomes 1235.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total1");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN s.biko ELSE null END) as biko1");
            // Takes the last two characters of saleprice converted to VARCHAR with style 1. If
            // they are '00', syosu1 is NULL. Otherwise it is '.' followed by them. Example: a
            // string ending in '12.50' yields '.50', while one ending in '.00' yields NULL.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 1 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu1");

            //明細2
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.itemname ELSE null END) as item2");
            // i.itemno comes from the LEFT-joined m_item, so a detail with no matching item gives
            // NULL here while item2 still shows s.itemname.
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN i.itemno ELSE null END) as itemno2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.saleamout ELSE null END) as suryo2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN FLOOR(s.saleprice) ELSE null END) as price2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN s.biko ELSE null END) as biko2");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 2 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu2");
            //明細3
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.itemname ELSE null END) as item3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN i.itemno ELSE null END) as itemno3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.saleamout ELSE null END) as suryo3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN FLOOR(s.saleprice) ELSE null END) as price3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN s.biko ELSE null END) as biko3");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 3 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu3");
            //明細4
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.itemname ELSE null END) as item4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN i.itemno ELSE null END) as itemno4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.saleamout ELSE null END) as suryo4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN FLOOR(s.saleprice) ELSE null END) as price4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN s.biko ELSE null END) as biko4");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 4 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu4");
            //明細5
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.itemname ELSE null END) as item5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN i.itemno ELSE null END) as itemno5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.saleamout ELSE null END) as suryo5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN FLOOR(s.saleprice) ELSE null END) as price5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN s.biko ELSE null END) as biko5");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 5 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu5");
            //明細6
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.itemname ELSE null END) as item6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN i.itemno ELSE null END) as itemno6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.saleamout ELSE null END) as suryo6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN FLOOR(s.saleprice) ELSE null END) as price6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CONVERT(decimal(20,0),s.total) ELSE null END) as total6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN s.biko ELSE null END) as biko6");
            sb.Append(" ,MAX(CASE s.detailsNO  WHEN 6 THEN CASE  SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) WHEN '00' THEN NULL ELSE '.'+ SUBSTRING( CONVERT(VARCHAR,s.saleprice,1),LEN(CONVERT(VARCHAR,s.saleprice,1)) -1,2) END  ELSE null END) as syosu6");
            // Correlated subquery: it ranks the sale's detail rows whose ddate is NULL by
            // detailsno and returns the rank of detail 1. If detail 1 does not exist, or its ddate
            // is set, it returns NULL. R2 to R6 repeat this for detail numbers 2 to 6, and the
            // outer CASE columns select by these values.
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 1 ) AS R1 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 2 ) AS R2 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 3 ) AS R3 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 4 ) AS R4 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 5 ) AS R5 ");
            sb.Append(" ,  ( select a.no from (SELECT RANK() OVER (ORDER BY detailsno) as no,detailsno from t_sale where saleno = s.saleno and ddate is null) a WHERE detailsno = 6 ) AS R6 ");
               
            sb.Append(" From");
            sb.Append(" t_sale as s");
            //明細1~6
            sb.Append(" LEFT OUTER JOIN m_item i ON s.itemcd = i.itemcd AND i.ddate IS NULL");


            // The sale numbers from dt_list are passed as parameters, one per row, rather than
            // being written into the SQL text.
            sb.Append(" where s.saleno IN (");

            // The counter gives each parameter a unique name: @saleNO0, @saleNO1, and so on.
            int saleNoIndex = 0;
            foreach (DataRow row in dt_list.Rows)
            {
                // Each name is followed by a comma, so two rows produce "IN (@saleNO0,@saleNO1,
                // 0)". The 0 appended after the loop closes the list. The caller allows at most
                // 1000 rows, so at most 1001 parameters are used including @id.
                var paramName = "@saleNO" + saleNoIndex++;
                sb.Append(paramName + ",");
                // The value is sent as the text of the saleNO cell, and the database compares it
                // with s.saleno.
                sCmd.AddParameter(paramName, row["saleNO"].ToString());
            }

  
            // Without this value, the trailing comma of the last parameter would leave the IN list
            // incomplete.
            sb.Append(" 0)");
            // The same ddate filter used in GetDenpyoNo and in the rank subqueries, so grouped
            // values, ranks and the sale list all count the same set of rows.
            sb.Append(" AND   s.ddate is null");
          
            sb.Append(" group by s.saleno");
          
            sb.Append(" ) as sa");
            // The comma joins act as inner joins, limited by the WHERE clause below. A sale is
            // output only when its client, that client's claimclientCD client, and a control row
            // for the login ID all exist.
            sb.Append(" ,m_client as m1");
            sb.Append(" ,m_client as m2");
            sb.Append(" ,m_control as mc");
           
            sb.Append(" WHERE sa.clientCD = m1.clientCD");
            sb.Append(" AND  m1.claimclientCD = m2.clientCD");
            // The company columns come from the m_control row whose loginID matches the current
            // login.
            sb.Append(" AND mc.loginID = @id");
            // Output rows are ordered by client number. The report receives them in that order,
            // not in sale-number order.
            sb.Append(" ORDER BY m1.clientNo");
            // The whole text goes into the command in one step, after all IN parameters have been
            // registered in the loop.
            sCmd.AppendQuery(sb.ToString());
            // @id is registered after the query text. The sale-number parameters were added before
            // it.
            sCmd.AddParameter("@id", ICAppConfigs.LoginID);

            // SQL実行
            using (var cn = ICSqlClient.CreateConnection())
            {
                // The using block disposes the connection once Load has read every row.
                cn.Open();
                dt.Load(sCmd.ExecuteReader(cn));
            }

            // Returns one row per sale that passed the joins. A sale whose client or billing
            // client cannot be matched does not appear, even though it was listed in dt_list.
            return dt;
        }

        #region コントロールイベント
        /// <summary>
        /// 請求先コード(開始)変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void tbSeikyusakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // Fills the paired name box from the current billing-client number, so the name
            // follows the number, whether it was typed or chosen in the search dialog.
            ICCommonQuery.SetClientRName(this.tbSeikyusakiNo_f, this.tbSeikyusakiName_f);
        }

        /// <summary>
        /// 請求先コード(終了)変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void tbSeikyusakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            // Same lookup for the upper bound, writing into its own name box.
            ICCommonQuery.SetClientRName(this.tbSeikyusakiNo_t, this.tbSeikyusakiName_t);
        }

        /// <summary>
        /// 得意先コード(開始)変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnTokuisakiNo_f_ICValueChanged(object sender, EventArgs e)
        {
            // Despite the btn prefix, this handler reads the lower client-number text box and
            // fills btnTokuisakiName_f.
            ICCommonQuery.SetClientRName(this.tbTokuisakiNo_f, this.btnTokuisakiName_f);
        }

        /// <summary>
        /// 得意先コード(終了)変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnTokuisakiNo_t_ICValueChanged(object sender, EventArgs e)
        {
            // Upper-bound counterpart, filling btnTokuisakiName_t.
            ICCommonQuery.SetClientRName(this.tbTokuisakiNo_t, this.btnTokuisakiName_t);
        }

        /// <summary>
        /// 標準的な入力フィールドにフォーカスされる際のイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void hanten_GotFocus(object sender, RoutedEventArgs e)
        {
            // Senders that are not TextBox are ignored, so the same handler can be attached to
            // other controls without effect.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 入力フィールドでキャプチャ状態が変更された際のイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void hanten_IsMouseCapturedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Selecting again when mouse capture changes keeps the whole text selected after a
            // click. Otherwise the caret placement from the click would replace the selection made
            // on focus.
            if (sender is TextBox)
            {
                ((TextBox)sender).SelectAll();
            }
        }

        /// <summary>
        /// 請求先検索クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnSeikyusaki_f_Click(object sender, RoutedEventArgs e)
        {
            // Returns at once while another handler holds the flag. The finally block below then
            // resets the flag even on this path.
            if (_btnFlg) { return; }
            try
            {
                // The flag is only raised after this check passes. An early return here still goes
                // through finally, which leaves the flag false.
                if (IsFKeyDupe()) { return; }

                // The search dialog is shown while the flag is true, so clicks on any guarded
                // button are ignored until it closes. The result is written back into the lower
                // billing-client box.
                _btnFlg = true;
                // ボタン連打防止
                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_f);
            }
            finally
            {
                // Reset inline, so the next click is accepted as soon as the dialog call returns,
                // unlike the print handlers, which post their reset.
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 請求先検索クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnSeikyusaki_t_Click(object sender, RoutedEventArgs e)
        {
            // Same guard pattern as the lower-bound button, targeting the upper billing-client
            // box.
            if (_btnFlg) { return; }
            try
            {
                if (IsFKeyDupe()) { return; }

                // While the dialog is open, other guarded handlers see the flag and return.
                _btnFlg = true;
                // ボタン連打防止
                ICCommons.ShowDialogSeikyusakiKensaku(this.tbSeikyusakiNo_t);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 得意先検索クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnTokuisaki_f_Click(object sender, RoutedEventArgs e)
        {
            // Same guard pattern, opening the client search for the lower client-number box.
            if (_btnFlg) { return; }
            try
            {
                if (IsFKeyDupe()) { return; }

                _btnFlg = true;
                // ボタン連打防止
                ICCommons.ShowDialogTokuisakiKensaku(this.tbTokuisakiNo_f);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 得意先検索クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnTokuisaki_t_Click(object sender, RoutedEventArgs e)
        {
            // Same guard pattern, opening the client search for the upper client-number box.
            if (_btnFlg) { return; }
            try
            {
                if (IsFKeyDupe()) { return; }

                _btnFlg = true;
                // ボタン連打防止
                ICCommons.ShowDialogTokuisakiKensaku(this.tbTokuisakiNo_t);
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 請求先番号変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void tbSeikyusakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            // The key test decides whether a key release in the box opens the billing-client
            // search. The sender is cast to ICTextBox, so the handler must only be attached to
            // boxes of that type.
            if (ICCommons.IsKeyDown_Up(e))
            {
                // The dialog writes its choice into the box that raised the event, so one handler
                // serves both the lower and upper bound boxes.
                ICCommons.ShowDialogSeikyusakiKensaku((RalvaLio.ICTextBox)sender);
            }
        }

        /// <summary>
        /// 得意先番号変更時イベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void tbTokuisakiNO_KeyUp(object sender, KeyEventArgs e)
        {
            // Same key test, opening the client search for whichever client-number box raised the
            // event.
            if (ICCommons.IsKeyDown_Up(e))
            {
                ICCommons.ShowDialogTokuisakiKensaku((RalvaLio.ICTextBox)sender);
            }
        }
        #endregion

        #region    //イベント
        /// <summary>
        /// 戻るボタンのクリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnModoruHeader_Click(object sender, RoutedEventArgs e)
        {
            // The header back button reuses the main back handler, so both share the same flag and
            // duplicate-key checks.
            this.btnModoru_Click(sender, e);
        }

        /// <summary>
        /// ヘルプボタンのクリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor covers the launch of the configured help target, and finally
                // restores the arrow even if Process.Start throws.
                this.Cursor = Cursors.Wait;
                Process.Start(ICAppConfigs.HelpURL);
            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// 戻るクリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnModoru_Click(object sender, RoutedEventArgs e)
        {
            // Navigation back goes through the same guard as the other buttons, so it cannot run
            // while a dialog or print is holding the flag.
            if (_btnFlg) { return; }
            try
            {
                if (IsFKeyDupe()) { return; }

                _btnFlg = true;

                // ボタン押下した画面へ移行
                NavigationService.GoBack();
            }
            finally
            {
                _btnFlg = false;
            }
        }

        /// <summary>
        /// 印刷クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnInsatu_Click(object sender, RoutedEventArgs e)
        {
 
            // 単項目チェック
            // Input is validated before the busy flag and the wait cursor are set, so a failed
            // check never leaves the screen locked.
            if (!ICValidatorBase.Validate(this.searchArea))
            {
                return;
            }

            // F1 is the key value passed to StoreKeyStateFkeyDupeDown around the report run below.
            Key fkey = Key.F1;

            // Checked after validation but before the wait cursor is set, so an ignored click does
            // not change the cursor.
            if (_btnFlg) { return; }
            try
            {
                // From here on, every return inside try passes through finally, which restores the
                // cursor and posts the flag reset.
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;

                
                // データリスト取得処理
                var dt_list = GetDenpyoNo();

                // No matching sale: show the no-data message and stop. Src_Nouhin is never called
                // with an empty list.
                if (dt_list.Rows.Count == 0)
                {
                    ICCommons.ShowNoDataMessageBox();
                    return;
                }

                // 帳票データ取得処理
                if (1000 < dt_list.Rows.Count)
                {
                    MessageBox.Show("該当するデータが多すぎます");
                    return;
                }
                DataTable dt_print = null;

                //帳票データ取得
                dt_print = Src_Nouhin(dt_list);

                //ReportViewer(納品書
                var rpt1 = new NohinsyoReport();
                rpt1.DataSource = dt_print;
                // The key state is stored just before the synchronous report run and released
                // right after it. If Run throws, the release line is skipped.
                StoreKeyStateFkeyDupeDown(fkey);
                // The report is generated completely before the viewer is opened with the fixed
                // title.
                rpt1.Run(false);
                StoreKeyStateFkeyDupeUp();
                ICCommons.ShowReportViewer("納品書", rpt1);
            }
            finally
            {
                // The flag reset is posted to the dispatcher rather than done inline, so it takes
                // effect only after this handler has returned. The cursor, in contrast, is
                // restored at once.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _btnFlg = false;
                }));

                this.Cursor = Cursors.Arrow;
            }
            //このコマンドが一番最後に実行されるようにいちばん末尾に移動
            tbUriageBiFrom.Focus();
        }

        /// <summary>
        /// 空印刷クリックイベント
        /// </summary>
        /// <param name="sender">送信者</param>
        /// <param name="e">イベント</param>
        private void btnKaraInsatu_Click(object sender, RoutedEventArgs e)
        {
 
            // 単項目チェック
            if (!ICValidatorBase.Validate(this.searchArea))
            {
                // Same validation as printing, even though this handler runs no query.
                return;
            }

            Key fkey = Key.F1;

            // Same busy-flag and duplicate-key guard as btnInsatu_Click, sharing the one flag.
            if (_btnFlg) { return; }
            try
            {
                this.Cursor = Cursors.Wait;
                if (IsFKeyDupe()) { return; }
                _btnFlg = true;

                // No DataSource is assigned before Run, so this report is produced without the
                // sale rows that the print button supplies.
                var rpt1 = new NohinsyoReport();

                // The key state is stored and released around Run, in the same order as in the
                // print handler.
                StoreKeyStateFkeyDupeDown(fkey);
                rpt1.Run(false);
                StoreKeyStateFkeyDupeUp();
                ICCommons.ShowReportViewer("納品書", rpt1);
            }
            finally
            {
                // Posted reset as in the print handler, so the flag stays raised until this
                // handler has finished.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _btnFlg = false;
                }));

                this.Cursor = Cursors.Arrow;
            }
            //このコマンドが一番最後に実行されるようにいちばん末尾に移動
            tbUriageBiFrom.Focus();
        }
        #endregion
    }
}
