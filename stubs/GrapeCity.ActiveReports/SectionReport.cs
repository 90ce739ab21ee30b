// 帳票ライブラリの代替（スタンドイン）：セクション帳票。
// 実物はどのレジストリからも入手できないため、呼ばれるメンバーだけを自前で書いている。
// Runはデータソースの行を順に流し込み、各セクションのFormatを発生させ、
// 印刷された文字列をDocumentに記録する（描画はしない）。
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using GrapeCity.ActiveReports.Data;
using GrapeCity.ActiveReports.Document;
using GrapeCity.ActiveReports.SectionReportModel;

namespace GrapeCity.ActiveReports
{
    /// <summary>
    /// セクション帳票の基本クラス
    /// </summary>
    public class SectionReport
    {
        public SectionReport()
        {
            Sections = new SectionCollection();
            Fields = new FieldCollection();
            Document = new SectionDocument();
            PageSettings = new PageSettings();
        }

        /// <summary>データソース（DataTable）</summary>
        public object DataSource { get; set; }

        /// <summary>印刷の順に並べたセクション</summary>
        public SectionCollection Sections { get; private set; }

        /// <summary>現在の行のフィールド</summary>
        public FieldCollection Fields { get; private set; }

        /// <summary>Runで作られた印刷内容</summary>
        public SectionDocument Document { get; private set; }

        /// <summary>用紙の設定</summary>
        public PageSettings PageSettings { get; private set; }

        /// <summary>合計欄ごとの集計値</summary>
        private readonly Dictionary<TextBox, decimal> _sums = new Dictionary<TextBox, decimal>();

        /// <summary>
        /// 帳票を作る
        /// </summary>
        /// <param name="syncDocument">同期して作る（この代替ではいつも同期）</param>
        public void Run(bool syncDocument)
        {
            Document = new SectionDocument();
            _sums.Clear();
            Fields.Clear();

            DataTable table = DataSource as DataTable;
            if (null != table)
            {
                foreach (DataColumn c in table.Columns)
                {
                    Fields.Add(c.ColumnName);
                }
            }

            List<GroupHeader> headers = Sections.OfType<GroupHeader>().ToList();
            List<GroupFooter> footers = Sections.OfType<GroupFooter>().Reverse().ToList();

            // Pages are added only here and at group headers set to NewPage.Before. Unlike
            // ActiveReports, which starts a new page when content fills the printable area, this
            // stub never breaks a page for height, and Run never reads PageSettings.
            NewPage();

            DataRow previous = null;
            foreach (DataRow row in SourceRows(table))
            {
                // 変わった最上位のグループ以下を閉じて開き直す
                int changed = headers.Count;
                for (int i = 0; i < headers.Count; i++)
                {
                    if (null == previous || !object.Equals(previous[headers[i].DataField], row[headers[i].DataField]))
                    {
                        changed = i;
                        break;
                    }
                }
                if (null != previous)
                {
                    for (int i = headers.Count - 1; i >= changed; i--)
                    {
                        PrintFooter(footers, i);
                    }
                }
                SetFields(row);
                for (int i = changed; i < headers.Count; i++)
                {
                    if (SectionReportModel.NewPage.Before == headers[i].NewPage && null != previous)
                    {
                        NewPage();
                    }
                    if (i < footers.Count)
                    {
                        ResetSums(footers[i]);
                    }
                    Print(headers[i]);
                }
                foreach (Detail d in Sections.OfType<Detail>())
                {
                    Print(d);
                }
                AddSums();
                previous = row;
            }
            if (null != previous)
            {
                for (int i = headers.Count - 1; i >= 0; i--)
                {
                    PrintFooter(footers, i);
                }
            }

            PrintAll<ReportFooter>();
        }

        #region データ

        private IEnumerable<DataRow> SourceRows(DataTable table)
        {
            if (null == table)
            {
                return Enumerable.Empty<DataRow>();
            }
            return table.Rows.Cast<DataRow>();
        }

        private void SetFields(DataRow row)
        {
            foreach (DataColumn c in row.Table.Columns)
            {
                Fields.Add(c.ColumnName).Value = row[c];
            }
        }

        #endregion

        #region 集計

        private IEnumerable<TextBox> SummaryBoxes()
        {
            return Sections.SelectMany(s => s.Controls.OfType<TextBox>())
                .Where(t => SummaryType.None != t.SummaryType && !string.IsNullOrEmpty(t.DataField));
        }

        private void AddSums()
        {
            foreach (TextBox t in SummaryBoxes())
            {
                decimal current;
                _sums.TryGetValue(t, out current);
                Field f = Fields[t.DataField];
                decimal value;
                if (null != f && null != f.Value && DBNull.Value != f.Value
                    && decimal.TryParse(Convert.ToString(f.Value), out value))
                {
                    current += value;
                }
                _sums[t] = current;
            }
        }

        private void ResetSums(Section s)
        {
            foreach (TextBox t in s.Controls.OfType<TextBox>().Where(t => SummaryType.SubTotal == t.SummaryType))
            {
                _sums[t] = 0;
            }
        }

        #endregion

        #region 印刷

        private void NewPage()
        {
            Document.Pages.Add(new Page());
            PrintAll<PageHeader>();
        }

        private void PrintAll<T>() where T : Section
        {
            foreach (T s in Sections.OfType<T>())
            {
                Print(s);
            }
        }

        private void PrintFooter(List<GroupFooter> footers, int index)
        {
            if (index < footers.Count)
            {
                Print(footers[index]);
            }
        }

        /// <summary>
        /// 値を流し込み、Formatを発生させ、見える部品の文字列を行ごとに記録する
        /// </summary>
        private void Print(Section s)
        {
            foreach (TextBox t in s.Controls.OfType<TextBox>().Where(t => !string.IsNullOrEmpty(t.DataField)))
            {
                if (SummaryType.None != t.SummaryType)
                {
                    decimal sum;
                    _sums.TryGetValue(t, out sum);
                    t.Text = FormatValue(sum, t.OutputFormat);
                }
                else
                {
                    Field f = Fields[t.DataField];
                    t.Text = FormatValue(null == f ? null : f.Value, t.OutputFormat);
                }
            }

            s.OnFormat();

            if (0 == Document.Pages.Count)
            {
                Document.Pages.Add(new Page());
            }
            Page page = Document.Pages[Document.Pages.Count - 1];
            foreach (var line in s.Controls.Where(c => c.Visible).GroupBy(c => c.Top).OrderBy(g => g.Key))
            {
                page.Lines.Add(string.Join("\t", line.OrderBy(c => c.Left).Select(c => c.PrintText)));
            }
        }

        private static string FormatValue(object value, string format)
        {
            if (null == value || DBNull.Value == value)
            {
                return string.Empty;
            }
            IFormattable f = value as IFormattable;
            if (null != f && !string.IsNullOrEmpty(format))
            {
                return f.ToString(format, null);
            }
            return value.ToString();
        }

        #endregion
    }
}
