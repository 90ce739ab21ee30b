/*
 * Lays out a manufacturing specification for one order in a single detail section. AddItem places
 * caption and value pairs for the order fields, and AddTenkaizu places rows of net-diagram
 * dimensions, recording every diagram control in _tenkaizu. A Picture below the diagram is exposed
 * as picture1 so callers can supply an image, and BisibleTenkaizu shows or hides the diagram
 * controls as a set without touching the picture. SetDataSource binds the table and SetCompanyName
 * fills the title TextBox.
 */
using System.Collections.Generic;
using System.Data;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.SectionReportModel;

namespace Smart.Reports
{
    /// <summary>
    /// 製造仕様書（受注1件。展開図の寸法 c01～c13・cx01・cx02、または商品の帳票設計の画像）
    /// </summary>
    public class SeizosasizusyoReport : SectionReport
    {
        /// <summary>
        /// 会社名
        /// </summary>
        private readonly TextBox _companyName;

        /// <summary>
        /// 展開図の部品
        /// </summary>
        private readonly List<ARControl> _tenkaizu = new List<ARControl>();

        /// <summary>
        /// 帳票設計の画像
        /// </summary>
        public Picture picture1 { get; private set; }

        public SeizosasizusyoReport()
        {
            float h = AReportCommon.LineHeight;
            _companyName = AReportCommon.AddTitle(this, "製造仕様書");

            Detail detail = AReportCommon.GetSection<Detail>(this);
            // AddItem uses 1 for the caption and 1 for the value, so items at lefts 0, 2, 4 and 6
            // each fill a 2-wide slot.
            AddItem(detail, 0, 0, "受注番号", "orderNO", "");
            AddItem(detail, 3, 0, "受注日", "orderdate", "yyyy/MM/dd");
            AddItem(detail, 6, 0, "納期", "deliverydate", "yyyy/MM/dd");
            AddItem(detail, 0, h, "得意先", "clientNO", "");
            // The name goes right after the number's slot, at left 2 and 4 wide, reaching 6, where
            // the next item may start.
            AReportCommon.AddField(this, detail, "clientname", 2, h, 4, "");
            AddItem(detail, 0, h * 2, "商品", "itemNO", "");
            AReportCommon.AddField(this, detail, "itemname", 2, h * 2, 4, "");
            AddItem(detail, 0, h * 3, "材質", "materialNO", "");
            AReportCommon.AddField(this, detail, "materialname", 2, h * 3, 2, "");
            AddItem(detail, 6, h * 3, "型式", "patternname", "");
            AddItem(detail, 0, h * 4, "寸法", "ioname", "");
            AddItem(detail, 2, h * 4, "長", "length", "");
            AddItem(detail, 4, h * 4, "巾", "width", "");
            AddItem(detail, 6, h * 4, "深", "height", "");
            AddItem(detail, 0, h * 5, "シート巾", "sheetwidth", "");
            AddItem(detail, 2, h * 5, "シート流れ", "sheetstream", "");
            AddItem(detail, 4, h * 5, "丁取", "sheetcut", "");
            AddItem(detail, 6, h * 5, "㎡", "sheetm2", "");
            AddItem(detail, 0, h * 6, "受注数", "orderamout", "#,##0");
            AddItem(detail, 2, h * 6, "仕入数", "sheetamount", "#,##0");
            AddItem(detail, 4, h * 6, "仕入先", "supplierNO", "");
            AReportCommon.AddField(this, detail, "supplierrname", 6, h * 6, 2, "");
            AddItem(detail, 0, h * 7, "備考", "biko", "");
            AddItem(detail, 4, h * 7, "商品備考", "sbiko", "");

            // 展開図（A式の各面の寸法）
            _tenkaizu.Add(AReportCommon.AddLabel(detail, "展開図", 0, h * 9, 1));
            // Row h*8 stays empty, the diagram title sits at h*9, and the dimension rows take h*10
            // to h*13.
            AddTenkaizu(detail, h * 10, ("面1", "c01"), ("面2", "c02"), ("面3", "c03"), ("面4", "c04"), ("のりしろ", "c09"));
            AddTenkaizu(detail, h * 11, ("上フラップ", "c06"), ("高さ", "c07"), ("下フラップ", "c08"), ("流れ中心", "c05"));
            AddTenkaizu(detail, h * 12, ("面1+2", "c10"), ("面3+4", "c11"), ("流れ合計", "c12"), ("巾合計", "c13"));
            AddTenkaizu(detail, h * 13, ("面1+2+のりしろ", "cx01"), ("高さ+下フラップ", "cx02"));

            // The picture is placed at h*15, 7 wide and 4 tall, is not added to _tenkaizu, and
            // gets no image here; callers set one through picture1.
            picture1 = new Picture { Left = 0, Top = h * 15, Width = 7, Height = 4 };
            detail.Controls.Add(picture1);
        }

        /// <summary>
        /// 見出しと値を並べて置く
        /// </summary>
        private TextBox AddItem(Section s, float left, float top, string caption, string field, string format)
        {
            AReportCommon.AddLabel(s, caption, left, top, 1);
            // The value TextBox is returned, though the calls in this file ignore it.
            return AReportCommon.AddField(this, s, field, left + 1, top, 1, format);
        }

        /// <summary>
        /// 展開図の寸法を1行置く
        /// </summary>
        private void AddTenkaizu(Section s, float top, params (string caption, string field)[] items)
        {
            // Pairs step 1.8 apart, a 1.2-wide caption plus a 0.6-wide value, so the five-pair
            // first row starts its pairs at 0, 1.8, 3.6, 5.4 and 7.2 and ends at 9.0.
            float left = 0;
            foreach (var item in items)
            {
                _tenkaizu.Add(AReportCommon.AddLabel(s, item.caption, left, top, 1.2f));
                _tenkaizu.Add(AReportCommon.AddField(this, s, item.field, left + 1.2f, top, 0.6f, ""));
                left += 1.8f;
            }
        }

        /// <summary>
        /// データソースを設定する
        /// </summary>
        public void SetDataSource(DataTable dt)
        {
            DataSource = dt;
        }

        /// <summary>
        /// 会社名を設定する
        /// </summary>
        public void SetCompanyName(string name)
        {
            _companyName.Text = name;
        }

        /// <summary>
        /// 展開図を表示するか
        /// </summary>
        public void BisibleTenkaizu(bool visible)
        {
            foreach (ARControl c in _tenkaizu)
            {
                // Visible is applied to the title label and to each caption and value pair, but
                // not to picture1.
                c.Visible = visible;
            }
        }
    }
}
