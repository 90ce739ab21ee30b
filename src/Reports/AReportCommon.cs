/*
 * Builds section reports in code by placing labels and data-bound text boxes on report sections.
 * GetSection finds or creates a section, so the page header and detail are shared across calls.
 * AddColumns lays out headings and detail fields left to right, and AddTotals copies the position,
 * width and format of those detail boxes, so it must run after AddColumns. Fields with date
 * formats hook the section's Format event, so DateFormat rewrites their text each time the section
 * is formatted.
 */
using System;
using System.Linq;
using System.Windows;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Document;
using GrapeCity.ActiveReports.SectionReportModel;
using GrapeCity.ActiveReports.Data;

namespace Smart.Reports
{
    public class AReportCommon
    {
        /// <summary>
        /// The private constructor allows no instances, since every member is static.
        /// </summary>
        private AReportCommon()
        {

        }

		/// <summary>
		/// Reads the bound field's current value and writes it into tb.Text using tb.OutputFormat,
		/// leaving the text unchanged when the field is missing, null, DBNull or unparsable.
		/// </summary>
		public static void DateFormat(SectionReport rep, TextBox tb)
		{
			Field dt = rep.Fields[tb.DataField];

			if (dt == null) return;
			var value = dt.Value;
			
			if (value == null || value == DBNull.Value)
				return;
			
			// A boxed DateTime also passes this test, so ordinary date values are formatted here.
			if (value is DateTime?)
			{
				var val = (DateTime?)value;
				if (val.HasValue)
				{
					tb.Text = val.Value.ToString(tb.OutputFormat);
				}
			}
			else if (value is DateTime)
			{
				var val = (DateTime)value;
				tb.Text = val.ToString(tb.OutputFormat);
			}
			
			else
			{
				// The initial value is always overwritten by TryParse, which parses other values,
				// such as strings, with the current culture.
				var val = DateTime.Now;
				if (DateTime.TryParse(value.ToString(), out val))
				{
					tb.Text = val.ToString(tb.OutputFormat);
				}
			}
		}

        #region 帳票の組み立て

        /// <summary>
        /// 行の高さ（インチ）
        /// </summary>
        public const float LineHeight = 0.2f;

        /// <summary>
        /// 帳票のセクションを取得する。無ければ作って加える。
        /// </summary>
        public static T GetSection<T>(SectionReport rep) where T : Section, new()
        {
            // Returns the first existing section of type T, so repeated calls reuse the same
            // section.
            T section = rep.Sections.OfType<T>().FirstOrDefault();
            if (section == null)
            {
                section = new T();
                rep.Sections.Add(section);
            }
            return section;
        }

        /// <summary>
        /// 固定の文字列を置く
        /// </summary>
        public static Label AddLabel(Section s, string text, float left, float top, float width)
        {
            Label label = new Label { Text = text, Left = left, Top = top, Width = width, Height = LineHeight };
            s.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// 値を表示するテキストボックスを置く。
        /// 書式が日付（yyを含む）のときは、印刷前にDateFormatで書式化する。
        /// </summary>
        public static TextBox AddField(SectionReport rep, Section s, string dataField, float left, float top, float width, string outputFormat)
        {
            TextBox tb = new TextBox { DataField = dataField, OutputFormat = outputFormat, Left = left, Top = top, Width = width, Height = LineHeight };
            s.Controls.Add(tb);
            // A format such as "yyyy/MM/dd" gets the handler, while "#,##0" does not.
            if (outputFormat.Contains("yy"))
            {
                // The lambda captures rep and tb, so the field value is read each time the section
                // is formatted.
                s.Format += (sender, e) => DateFormat(rep, tb);
            }
            return tb;
        }

        /// <summary>
        /// ページヘッダーに帳票名と会社名を置く
        /// </summary>
        /// <returns>会社名のテキストボックス</returns>
        public static TextBox AddTitle(SectionReport rep, string title)
        {
            PageHeader header = GetSection<PageHeader>(rep);
            AddLabel(header, title, 0, 0, 4);
            // Sits right of the 4-inch title at left 4. The caller fills in its text.
            TextBox company = new TextBox { Left = 4, Top = 0, Width = 3, Height = LineHeight };
            header.Controls.Add(company);
            return company;
        }

        /// <summary>
        /// 列の見出し（ページヘッダー）と値（明細）を左から順に置く
        /// </summary>
        /// <param name="rep">帳票</param>
        /// <param name="columns">見出し、フィールド名、幅（インチ）、書式</param>
        public static void AddColumns(SectionReport rep, params (string caption, string dataField, float width, string outputFormat)[] columns)
        {
            PageHeader header = GetSection<PageHeader>(rep);
            Detail detail = GetSection<Detail>(rep);
            // Running x position: column widths of 1, 1.5 and 2 give lefts of 0, 1 and 2.5.
            float left = 0;
            foreach (var c in columns)
            {
                // Headings go on the third line, at top 0.4 inches.
                AddLabel(header, c.caption, left, LineHeight * 2, c.width);
                AddField(rep, detail, c.dataField, left, 0, c.width, c.outputFormat);
                left += c.width;
            }
        }

        /// <summary>
        /// 集計欄（見出しと、明細の同じ列の位置・幅・書式の合計）を置く
        /// </summary>
        /// <param name="rep">帳票</param>
        /// <param name="s">置くセクション（グループフッター、レポートフッター）</param>
        /// <param name="caption">見出し（小計、合計など）</param>
        /// <param name="type">集計の種類</param>
        /// <param name="dataFields">集計するフィールド名</param>
        public static void AddTotals(SectionReport rep, Section s, string caption, SummaryType type, params string[] dataFields)
        {
            AddLabel(s, caption, 0, 0, 1);
            // First throws InvalidOperationException if a requested field has no detail text box.
            TextBox[] details = GetSection<Detail>(rep).Controls.OfType<TextBox>().ToArray();
            foreach (string field in dataFields)
            {
                TextBox d = details.First(t => t.DataField == field);
                AddField(rep, s, field, d.Left, 0, d.Width, d.OutputFormat).SummaryType = type;
            }
        }

        #endregion
    }
}
