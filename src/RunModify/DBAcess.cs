using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
using System.Drawing.Imaging;
using System.Reflection;

namespace RunModify
{
   /// <summary>
   /// Static helper class. Every method builds its own connection from ConnectionString, runs one
   /// command and closes the connection again, so no connection is held open between calls.
   /// </summary>
   public static class DBAcess
    {
        #region Valarible For App We Need It  .......

        public static int UserCode = 0;
        public static SqlTransaction  SqlTrans;
        private static string query = "" ;

        private static string ServeFile = System.IO.Path.Combine(System .Windows .Forms .Application.StartupPath, "ServerName.txt");
        private static string[] ServerInfo;
        public static string ServerName = "";
        public static string DatabaseName = "";
        public static string UserID = "";
        public static string Password = "";
        public static bool IsAdmin = false;
        /// <summary>
        /// This value stays in effect only when ServerName.txt is absent from the startup folder.
        /// The static constructor replaces it otherwise.
        /// </summary>
        public static string ConnectionString = @"Data Source=203.0.113.10;Initial Catalog=LicenceDB;User ID=<db-user>;Password=<db-password>";
        #endregion

        /// <summary>
        /// Runs once, before the class is first used. ServerName.txt is read as four lines in fixed
        /// order: server, database, user ID, password. Lines after the fourth are ignored. A file
        /// with fewer than four lines throws here, and the caller sees a
        /// TypeInitializationException on first use of the class.
        /// </summary>
        static DBAcess()
        {
            if (System.IO.File.Exists(ServeFile))
            {
                ServerInfo = System.IO.File.ReadAllLines(ServeFile);
                ServerName = ServerInfo[0];
                DatabaseName = ServerInfo[1];
                UserID = ServerInfo[2];
                Password = ServerInfo[3];
                // The lines are joined as they are, so no line may contain ';'. Example: lines
                // "srv", "db", "u", "p" give "Data Source=srv;Initial Catalog=db;User
                // ID=u;Password=p".
                ConnectionString = "Data Source=" + ServerName + ";Initial Catalog=" + DatabaseName + ";User ID=" + UserID + ";Password=" + Password;
            }
        }

        /// <summary>
        /// Returns the first column of the first row as text. A SQL NULL gives "". No row at all
        /// makes ToString throw, and that is caught. So "" can mean no row, a NULL, an empty value
        /// or an error.
        /// </summary>
        public static string ExecuteonSaclerDB(string Query)
        {
            string RetrunString = "";
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                RetrunString = Command.ExecuteScalar().ToString();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
                RetrunString = "";
            }

            return RetrunString;
        }

        /// <summary>
        /// Returns the raw scalar: null when there is no row, DBNull.Value for SQL NULL, and "" on
        /// any exception. Callers must test the type rather than only compare with "".
        /// </summary>
        public static object ExecuteonSacler(string Query)
        {
             object RetrunString = "";
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                RetrunString = Command.ExecuteScalar();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
                RetrunString = "";
            }

            return RetrunString;
        }

        /// <summary>
        /// Returns the row count from ExecuteNonQuery, or -1 after showing the error in a message
        /// box. ExecuteNonQuery itself also returns -1 for statements such as SELECT, so -1 alone
        /// does not prove a failure.
        /// </summary>
        public static int ExecuteonDB(string Query )
        {

            int ReturnNum = -1;
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                ReturnNum = Command.ExecuteNonQuery();
                Con.Close();
            }
            catch (Exception c)
            {
                ReturnNum = -1;
                Con.Close();

                MessageBox.Show(c.Message);
            }

            return ReturnNum;
        }

        /// <summary>
        /// Behaves exactly like ExecuteonDB(string).
        /// </summary>
        public static int ExecuteonDBCRM(string Query)
        {

            int ReturnNum = -1;
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                ReturnNum = Command.ExecuteNonQuery();
                Con.Close();
            }
            catch (Exception c)
            {
                ReturnNum = -1;
                Con.Close();

                MessageBox.Show(c.Message);
            }

            return ReturnNum;
        }

        /// <summary>
        /// Maps each row onto a new T by column name through reflection. Every non-NULL column must
        /// match a public property of T with an assignable type. Otherwise the catch ends the read
        /// and only the rows built so far are returned, with no message shown.
        /// </summary>
        public static List<T> Returnlist<T>(string Query) where T : new()
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            List<T> returnlist1 = new List<T>();
            try
            {
                SqlCommand com = new SqlCommand();
                com.CommandText = Query;
                com.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                SqlDataReader DR = com.ExecuteReader();
                if (DR.HasRows)
                {
                    while (DR.Read())
                    {
                        T obj = new T();
                        for (int i = 0; i < DR.FieldCount; i++)
                        {
                            // DBNull cannot be assigned to most property types, so NULL columns
                            // leave the property at T's default.
                            if (DR.GetValue(i)!= DBNull.Value)
                            { 
                            PropertyInfo propertyInfo = typeof(T).GetProperty(DR.GetName(i));
                            propertyInfo.SetValue(obj, DR.GetValue(i), null);
                            }
                        }
                        returnlist1.Add(obj);
                    }
                }
                DR.Close();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
            }
            return returnlist1;
        }

        /// <summary>
        /// On error the table is returned empty or partly filled, with no message shown.
        /// </summary>
        public static DataTable ReturnDatatable(string Query)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            DataTable Result = new DataTable();
            try
            {
                SqlDataAdapter com = new SqlDataAdapter(Query, Con);
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                // Fill leaves an already open connection open, which is why it is closed
                // explicitly after filling.
                Con.Open();
                com.Fill(Result);
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
            }
            return Result;
        }

        /// <summary>
        /// parm may be null for a query without parameters. A SqlParameter can belong to only one
        /// command at a time, so callers need fresh parameter objects for each call.
        /// </summary>
        public static DataTable ReturnDatatable(string Query, SqlParameter[] parm)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            DataTable Result = new DataTable();
            try
            {
                SqlDataAdapter com = new SqlDataAdapter(Query, Con);

                if (parm != null)
                    com.SelectCommand.Parameters.AddRange(parm);
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                com.Fill(Result);
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
            }
            return Result;
        }

        /// <summary>
        /// Unlike ReturnDatatable, parm must not be null here. AddRange throws on null, and the
        /// call then shows the error and returns -1.
        /// </summary>
        public static int ExecuteonDB(string Query, SqlParameter[] parm)
        {

            int ReturnNum = -1;
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Parameters.AddRange(parm);
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                ReturnNum = Command.ExecuteNonQuery();
                Con.Close();
            }
            catch (Exception c)
            {
                ReturnNum = -1;
                Con.Close();
                MessageBox.Show(c.Message);
            }
            
            return ReturnNum;
        }

        /// <summary>
        /// Fills cbo with the first column of rows where isdeleted = 0, so the table must have that
        /// column. table and col are spliced into the SQL text and must be identifiers. Items are
        /// cleared first, so a failed query leaves the box empty.
        /// </summary>
        public static void Loadcbo(ComboBox cbo, string table, string col)
        {
            DataTable dt = new DataTable();
            cbo.Items.Clear();
            query = "Select  " + col + " from " + table + " where isdeleted = 0 ";
            dt = DBAcess.ReturnDatatable(query);
            if (dt.Rows.Count > 0)
                foreach (DataRow dr in dt.Rows)
                    cbo.Items.Add(dr[0].ToString());            
        }        
        /// <summary>
        /// Condition is appended after the isdeleted filter, so it must start with a connector.
        /// Example: col "Name", table "T" and Condition "and Type = 1" give "Select  Name from T
        /// where isdeleted = 0 and Type = 1".
        /// </summary>
        public static void Loadcbo(ComboBox cbo, string table, string col,string Condition)
        {
            DataTable dt = new DataTable();
            cbo.Items.Clear();
            query = "Select  " + col + " from " + table + " where isdeleted = 0 " + Condition;
            dt = DBAcess.ReturnDatatable(query);
            if (dt.Rows.Count > 0)
                foreach (DataRow dr in dt.Rows)
                    cbo.Items.Add(dr[0].ToString());
        }

        /// <summary>
        /// Only Name is passed as a parameter. The table and column names are spliced into the
        /// text. A null Name is sent as "", so it matches empty strings, not NULL. No match returns
        /// "", and several matches return the first row's code.
        /// </summary>
        public static string GetCode(string table, string ColName, string ColCode, string Name)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            string RetrunString = "";
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = "SELECT " + ColCode + " FROM " + table + " WHERE     (" + ColName + " = @Name)";
                Command.Parameters.AddWithValue("@Name", Name ?? "");
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                RetrunString = Command.ExecuteScalar().ToString();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
                RetrunString = "";
            }

            return RetrunString;
        }

        public static string GetCode(string table, string ColName, string ColCode, string Name, string condition)
        {
            string RetrunString = "";
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                // condition follows the closing parenthesis. Example: "and IsDeleted = 0".
                Command.CommandText = "SELECT " + ColCode + " FROM " + table + " WHERE     (" + ColName + " = @Name) " + condition;
                Command.Parameters.AddWithValue("@Name", Name ?? "");
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                RetrunString = Command.ExecuteScalar().ToString();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
                RetrunString = "";
            }

            return RetrunString;
        }

        /// <summary>
        /// sp is a stored procedure name, and parms may be null. On error the returned table is
        /// empty or partial, with no message shown.
        /// </summary>
        public static DataTable GetSPTabel(string sp, SqlParameter[] parms = null)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            DataTable Result = new DataTable();
            try
            {
                SqlCommand com = new SqlCommand(sp);
                com.CommandType = CommandType.StoredProcedure;
                if (parms != null)
                    com.Parameters.AddRange(parms);

                com.Connection = Con;
                SqlDataAdapter sda = new SqlDataAdapter(com);
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                sda.Fill(Result);
                Con.Close();
                return Result;
            }
            catch (Exception c)
            {
                return Result;
            }
        }

        /// <summary>
        /// Returns true only when ExecuteNonQuery completed. Otherwise the error is shown and false
        /// is returned. parms must not be null.
        /// </summary>
        public static bool ExecuteSP(string sp, SqlParameter[] parms)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand com = new SqlCommand(sp);
                com.CommandType = CommandType.StoredProcedure;
                com.Parameters.AddRange(parms);
                com.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                 com.ExecuteNonQuery();
                 Con.Close();
                 return true;
            }
            catch (Exception c)
            {
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                MessageBox.Show(c.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the first column of the first row the procedure selects, so the procedure must
        /// end by selecting the new identity. The result is null on error or when nothing is
        /// selected.
        /// </summary>
        public static object ExecuteSPWithIdentity(string sp, SqlParameter[] parms)
        {
            object returnIdentity = null;
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand com = new SqlCommand(sp);
                com.CommandType = CommandType.StoredProcedure;
                com.Parameters.AddRange(parms);
                com.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                returnIdentity = com.ExecuteScalar();
                Con.Close();
                return returnIdentity;
            }
            catch (Exception c)
            {
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                MessageBox.Show(c.Message);
                return returnIdentity;
            }
        }
       
        /// <summary>
        /// Returns null both on error, after showing a message, and when the procedure selects
        /// nothing. A null result alone therefore does not mark a failure.
        /// </summary>
        public static object ExecuteScalarSP(string sp, SqlParameter[] parms = null)
        {
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand com = new SqlCommand(sp);
                com.CommandType = CommandType.StoredProcedure;
                if (parms != null)
                    com.Parameters.AddRange(parms);

                com.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                object temp = com.ExecuteScalar();
                Con.Close();
                return temp;
            }
            catch (Exception c)
            {
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                MessageBox.Show(c.Message);
                return null;
            }
        }

        /// <summary>
        /// Binds the whole result table. strDisplayColumn and strValueColumn must name columns
        /// returned by the query. If any argument is null or empty, the combo is left unchanged.
        /// ReturnDatatable never returns null, so a failed query binds the combo to an empty table.
        /// </summary>
        public static void FillComboBox(ComboBox combo, string strDisplayColumn, string strValueColumn, string query)
        {
            if (combo != null && !String.IsNullOrEmpty(strDisplayColumn) && !String.IsNullOrEmpty(strValueColumn) && !String.IsNullOrEmpty(query))
            {
                DataTable dt = ReturnDatatable(query);

                if (dt != null)
                {
                    combo.DataSource = dt;
                    combo.DisplayMember = strDisplayColumn;
                    combo.ValueMember = strValueColumn;
                }
            }
            else
                MessageBox.Show("ÍÏË ÎØÃ ");
        }

        /// <summary>
        /// Uses the same ConnectionString as every other method here.
        /// </summary>
        public static int ExecuteonDBForMasterSever(string Query, SqlParameter[] parm)
        {

            int ReturnNum = -1;
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Parameters.AddRange(parm);
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                ReturnNum = Command.ExecuteNonQuery();
                Con.Close();
            }
            catch (Exception c)
            {
                ReturnNum = -1;
                Con.Close();
                MessageBox.Show(c.Message);
            }

            return ReturnNum;
        }

        /// <summary>
        /// Same behaviour as ExecuteonSaclerDB, on the same ConnectionString.
        /// </summary>
        public static string ExecuteonSaclerDBForMasterSever(string Query)
        {
            string RetrunString = "";
            SqlConnection Con = new SqlConnection();
            Con.ConnectionString = ConnectionString;
            try
            {
                SqlCommand Command = new SqlCommand();
                Command.CommandText = Query;
                Command.Connection = Con;
                if (Con.State == ConnectionState.Open)
                    Con.Close();
                Con.Open();
                RetrunString = Command.ExecuteScalar().ToString();
                Con.Close();
            }
            catch (Exception c)
            {
                Con.Close();
                RetrunString = "";
            }

            return RetrunString;
        }

    }
}
