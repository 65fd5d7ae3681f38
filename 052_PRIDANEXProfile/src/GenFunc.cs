/*
 * Looks up UI texts by number in the loaded language table, reading the column named by
 * ActLanguage.
 */
namespace PRIDANEX.Profile
{
    public class GenFunc
    {
        public static DbExcel dtLanguage;
        public static string  ActLanguage;
        public static string GetGlobalText(int TextNo)
        {
            string strErg = "undefined";
            if (dtLanguage != null)
            {
                try
                {
                    // Rows.Find needs a primary key; a missing key, row or column throws here and
                    // yields, for example, "undefined text on 100".
                    System.Data.DataRow dr = dtLanguage.dt.Rows.Find(TextNo);
                    strErg = dr[ActLanguage].ToString().Trim();
                }
                catch
                {
                    strErg += " text on " + TextNo;
                }
            }
            // A blank text falls back to row 19001 of the same column followed by the number, for
            // example that text plus " 100".
            if (strErg == "")
            {
                System.Data.DataRow dr = dtLanguage.dt.Rows.Find(19001);
                strErg = dr[ActLanguage].ToString().Trim() + " " + TextNo;
            }
            return strErg;
        }

    }
}
