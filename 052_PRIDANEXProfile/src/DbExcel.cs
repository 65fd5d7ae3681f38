namespace PRIDANEX.Profile
{
    /// <summary>
    /// Loads one table of a DataSet XML file, or one worksheet of an Excel file through the Jet OLE DB
    /// provider, into ds, exposed as dt.
    /// If opening or reading fails, the exception text is shown in a message box and dt keeps its
    /// earlier value, null on first use.
    /// </summary>
    public class DbExcel
    {
        public System.Data.DataTable dt;
        public System.Data.DataRow cRowNew;
        public System.Data.DataSet ds = new System.Data.DataSet();
        public DbExcel(string sFile, string sTabelle)
        {
            this.GetDsFromExcel(sFile, sTabelle);
        }
        private void GetDsFromExcel(string sFile, string sTabelle)
        {
            this.ds.Clear();
            // The text table may ship as DataSet XML, one element per row named after the sheet;
            // that is read without Jet's Excel driver (Mono has no OleDb). A workbook is read below.
            try
            {
                this.ds.ReadXml(sFile);
                this.dt = ds.Tables[sTabelle];
                return;
            }
            catch (System.Xml.XmlException)
            {
                this.ds.Clear();
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return;
            }
            //You must use the $ after the object you reference in the spreadsheet
            System.Data.OleDb.OleDbConnection myConnection = new System.Data.OleDb.OleDbConnection();
            try
            {
                myConnection.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=Excel 8.0; Data Source=" + sFile;
                myConnection.Open();
                // Square brackets are removed so the name cannot end the bracketed identifier in
                // the query. A null name becomes an empty one.
                string sheetName = (sTabelle ?? "").Replace("[", "").Replace("]", "");
                System.Data.OleDb.OleDbDataAdapter tmpAdapter = new System.Data.OleDb.OleDbDataAdapter("SELECT * FROM [" + sheetName + "$]", myConnection);
                tmpAdapter.Fill(this.ds, "TableName");
                this.dt = ds.Tables["TableName"];
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Open may have failed, so Close is called only on an opened connection.
                if (myConnection.State == System.Data.ConnectionState.Open)
                {
                    myConnection.Close();
                }
            }
        }
    }
}
