/*
 * Static query helpers behind a private constructor: ExecuteQuery returns null for every argument
 * set, and KB returns a new, empty DataTable without touching any database.
 */
using Smart.RalvaLio;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Controls;

namespace Smart.NorlaRo
{
    public class ICCascadingComboBoxQuery
    {
        private ICCascadingComboBoxQuery() { }

        public static DataTable ExecuteQuery(string label, 
            Control parent, 
            string parentValue,
            ComboBox cb)
        {
           return null;
        }

        public static DataTable KB(string kscode)
        {
            return new DataTable();
        }
        
    }
}
