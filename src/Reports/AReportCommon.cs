using System;
using System.Windows;
using GrapeCity.ActiveReports;
using GrapeCity.ActiveReports.Document;
using GrapeCity.ActiveReports.SectionReportModel;
using GrapeCity.ActiveReports.Data;

namespace Smart.Reports
{
    public class AReportCommon
    {
        private AReportCommon()
        {

        }

		/// <summary>
		/// Writes the field's date into the box using the box's own OutputFormat; on a missing
		/// field, null, DBNull or unparseable text, the box keeps its current text.
		/// </summary>
		public static void DateFormat(SectionReport rep, TextBox tb)
		{
			Field dt = rep.Fields[tb.DataField];

			if (dt == null) return;
			var value = dt.Value;
			
			if (value == null || value == DBNull.Value)
				return;
			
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
				var val = DateTime.Now;
				// Parses with the current culture's date rules.
				if (DateTime.TryParse(value.ToString(), out val))
				{
					tb.Text = val.ToString(tb.OutputFormat);
				}
			}
		}
    }
}
