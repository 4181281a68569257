/*
 * Runs SQL Server commands built from column-to-value dictionaries against the sedbconn connection
 * string, and also offers a SHA-1 hex hasher and raw query helpers. Insert, Delete, Update and
 * Select share one connection and one transaction kept in fields. The first of them called while
 * no transaction exists opens the connection and begins the transaction, later calls join it, and
 * CommitTransaction commits and closes it. A failure in any of them rolls back all work since the
 * transaction began, clears it, closes the connection, writes the message to the console and
 * returns false or null. The key-based Update overloads look up the table's primary key through
 * Select inside the same transaction. ExecuteSql, SelectToList, GetDataSet and getRow each use
 * their own connection outside that transaction.
 */
using System;
using System.Data;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace intelliPaper.DB.Util
{
    /// <summary>
    ///DBConnection 的摘要说明
    /// </summary>
    public class DBConnection
    {
        /// <summary>
        /// Connection that carries the pending transaction, assigned by GetConn.
        /// </summary>
        private SqlConnection DBConn= null;
        /// <summary>
        /// Non-null while a batch is pending. The data methods test it to decide whether to start a
        /// batch or join one.
        /// </summary>
        private SqlTransaction Transaction = null;
        /// <summary>
        /// Only constructs the connection; opening is left to the caller. The bare throw passes the
        /// original exception on after the message box. A missing configuration entry surfaces as a
        /// null reference here.
        /// </summary>
        private SqlConnection getConn()
        {
            try
            {
                
                return new SqlConnection(ConfigurationManager.ConnectionStrings["sedbconn"].ConnectionString);

            }
            catch (SqlException se)
            {
                MessageBox.Show(se.Message);
                throw;
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                throw;
            }
        }

        private void CloseConn(SqlConnection con)
        {
            if(con.State==ConnectionState.Open)
            {
                con.Close();
                // This assigns null only to the parameter, so the caller's DBConn field still
                // refers to the now-closed connection.
                con = null;
            }
        }

        /// <summary>
        /// There is no catch here. An open or begin failure propagates into the calling method's
        /// catch, which finds no transaction to roll back and returns false or null.
        /// </summary>
        public void GetConn()
        {
            DBConn = getConn();
            DBConn.Open();
            Transaction = DBConn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // Commits only when a transaction is pending. Until this runs, all work done through
            // the shared transaction stays uncommitted. CloseConn reads DBConn, so an earlier
            // GetConn is expected.
            if (Transaction != null)
            {
                Transaction.Commit();
            }
            Transaction = null;
            CloseConn(DBConn);
        }

        /// <summary>
        /// Uses its own connection, so the statement commits by itself, independent of any pending
        /// batch. Errors are not caught and reach the caller.
        /// </summary>
        public bool ExecuteSql(string sql)
        {

            SqlConnection conn = getConn();
            // Open sits before the try, so a failed open skips the finally and leaves nothing open
            // to close.
            conn.Open();
            int num;
            try
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                num = cmd.ExecuteNonQuery();
            }
            finally
            {
                conn.Close();
            }

            // A count of -1, which ExecuteNonQuery reports for statements without a row count, and
            // 0 both give false.
            if (num > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 插入一条记录
        /// </summary>
        /// <param name="arr">一条数据，包含列名和值的key-value对</param>
        /// <param name="tableName">要插入的表名</param>
        public bool Insert(Dictionary<string, object> arr, String tableName)
        {
            try
            {
                if (Transaction == null) 
                    GetConn();
                String sql = "insert into " + tableName + "(";
                String sql1 = ") values (";

                // The text given here is incomplete; CommandText is replaced once the statement
                // has been built.
                SqlCommand cmd = new SqlCommand(sql, DBConn);
                cmd.Transaction = Transaction;

                foreach (KeyValuePair<string, object> p in arr)
                {
                    sql += p.Key + ",";
                    sql1 += "@" + p.Key + ",";
                    // The Type argument binds to the object-value overload, and the next line sets
                    // the real value. A null value makes GetType throw, which ends in a rollback
                    // and false.
                    SqlParameter pa = new SqlParameter("@" + p.Key, p.Value.GetType());
                    pa.Value = p.Value;
                    cmd.Parameters.Add(pa);
                }
                // For {Id: 1, Name: "a"} on T this gives insert into T(Id,Name) values
                // (@Id,@Name). SqlClient binds by name, so the parameter order does not have to
                // match the text.
                sql = sql.Substring(0, sql.Length - 1) + sql1.Substring(0, sql1.Length - 1) + ")";


                cmd.CommandText = sql;
                Boolean ok = (Boolean)Convert.ToBoolean(cmd.ExecuteNonQuery());

                return ok;
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }
        public int GetIdentity()
        {
            SqlCommand cmd = new SqlCommand("select @@IDENTITY", DBConn,Transaction);
            
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            return id;
        }
        /// <summary>
        /// 插入多条记录
        /// </summary>
        /// <param name="arr">列名和插入数据的key-value对</param>
        /// <param name="tableName">要插入的表名</param>
        public bool Insert(List<Dictionary<string, object>> arr, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                string sql;
                string sql1;
                SqlCommand cmd;
                // Each row gets its own command inside the shared transaction.
                foreach (Dictionary<string, object> d in arr)
                {
                    sql = "insert into " + tableName + "(";
                    sql1 = ")values(";

                    cmd = new SqlCommand(sql, DBConn);
                    cmd.Transaction = Transaction;
                    foreach (KeyValuePair<string, object> p in d)
                    {
                        sql += p.Key + ",";
                        sql1 += "@" + p.Key + ",";
                        SqlParameter pa = new SqlParameter("@" + p.Key, p.Value.GetType());
                        pa.Value = p.Value;
                        cmd.Parameters.Add(pa);
                    }
                    sql = sql.Substring(0, sql.Length - 1) + sql1.Substring(0, sql1.Length - 1) + @")";


                    cmd.CommandText = sql;
                    // The row count is converted but not checked, so only an exception stops the
                    // loop and rolls back this call's rows together with the batch before it.
                    Boolean ok = (Boolean)Convert.ToBoolean(cmd.ExecuteNonQuery());
                }
                return true;
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除一条记录
        /// <param name="arr">列名和要删除的记录的对应属性的值的key-value对</param>
        /// <param name="tableName" >表名</param>
        /// </summary>
        public bool Delete(Dictionary<string, object> arr, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                // T-SQL accepts delete without FROM.
                String sql = "delete " + tableName + " where ";

                SqlCommand cmd = new SqlCommand(sql, DBConn);
                cmd.Transaction = Transaction;
                foreach (KeyValuePair<string, object> p in arr)
                {
                    sql += p.Key + "=@" + p.Key + " and ";
                    SqlParameter pa = new SqlParameter("@"+p.Key, p.Value.GetType());
                    pa.Value = p.Value;
                    cmd.Parameters.Add(pa);
                }
                // Cuts the final "and ". For {Id: 4, Kind: "x"} on T this gives delete T where
                // Id=@Id and Kind=@Kind with a trailing space. An empty dictionary cuts into the
                // where keyword, and the statement fails.
                sql = sql.Substring(0, sql.Length - 4);
                cmd.CommandText = sql ;
                // Returns true when at least one row was deleted. Zero rows returns false, but the
                // transaction stays open and is not rolled back.
                return (Boolean)Convert.ToBoolean(cmd.ExecuteNonQuery());
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }

        /// <summary>
        /// 删除多条记录
        /// <param name="arr">列名和要删除的记录的对应属性的值的key-value对</param>
        /// <param name="tableName" >表名</param>
        /// </summary>
        public bool Delete(List<Dictionary<string, object>> arr, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                string sql;
                SqlCommand cmd;
                foreach (Dictionary<string, object> arr1 in arr)
                {
                    sql = "delete " + tableName + " where ";
                    cmd = new SqlCommand(sql, DBConn);
                    cmd.Transaction = Transaction;
                    foreach (KeyValuePair<string, object> p in arr1)
                    {
                        sql += p.Key + "=@" + p.Key + " and ";
                        SqlParameter pa = new SqlParameter("@" + p.Key, p.Value.GetType());
                        pa.Value = p.Value;
                        cmd.Parameters.Add(pa);
                    }
                    sql = sql.Substring(0, sql.Length - 4);
    
                    cmd.CommandText = sql;
                    // Row counts are ignored; a row that matches nothing does not stop the loop or
                    // the batch.
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }

        /// <summary>
        /// 根据主码更新某条记录
        /// </summary>
        /// <param name="arr">列名和要插入数据的key-value对</param>
        /// <param name="tableName">要插入的表名</param>
        public bool Update(Dictionary<string, object> arr, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                String sql = "update " + tableName + " set ";
                SqlCommand cmd = new SqlCommand(sql, DBConn);
                cmd.Transaction = Transaction;
                foreach (KeyValuePair<string, object> p in arr)
                {
                    sql += p.Key + "=@" + p.Key + ",";
                    SqlParameter pa = new SqlParameter("@" + p.Key, p.Value.GetType());
                    pa.Value = p.Value;
                    cmd.Parameters.Add(pa);
                }
                sql = sql.Substring(0, sql.Length - 1) + " where ";
                // sp_pkeys returns one row per primary-key column, with the column name at index
                // 3. It runs through Select, which joins this transaction because GetConn has
                // already run.
                DataTable dt = Select("sp_pkeys " + tableName);
                // If Select failed, it has already rolled back and returned null. Reading Rows
                // then throws into this catch, which finds no transaction left.
                foreach (DataRow r in dt.Rows)
                {
                    // The key columns reuse the @name parameters from the set clause, so arr must
                    // contain every key column with its value, and those columns are also set to
                    // themselves. With key Id and arr {Id: 3, Name: "a"}, the statement is update
                    // T set Id=@Id,Name=@Name where Id=@Id.
                    sql += r[3] + "=@" + r[3] + " and ";
                }
                // A table without a primary key leaves "where " to be cut here, which breaks the
                // statement so that the update fails.
                sql = sql.Substring(0, sql.Length - 4);
                cmd.CommandText = sql;

                return Convert.ToBoolean(cmd.ExecuteNonQuery());
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }
        /// <summary>
        /// 根据条件更新记录
        /// </summary>
        /// <param name="values">列名以及更新后的值</param>
        /// <param name="conditions">列名以及更新前的值</param>
        /// <param name="tablename">表名</param>
        /// <returns></returns>
        public bool Update(Dictionary<string,object> values,Dictionary<string,object> conditions,string tablename)
        {
            try
            {
                if (Transaction == null) GetConn();
                String sql = "update " + tablename + " set ";
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = DBConn;
                cmd.Transaction = Transaction;
                foreach (KeyValuePair<string, object> p in values)
                {
                    sql += p.Key + "=@" + p.Key + ",";
                    // The name-value overload lets SqlClient infer the SQL type from the value
                    // itself.
                    SqlParameter pa = new SqlParameter("@" + p.Key, p.Value);
                    cmd.Parameters.Add(pa);
                }
                sql = sql.Substring(0, sql.Length - 1) + " where ";
                foreach (KeyValuePair<string, object> p in conditions)
                {
                    // The old_ prefix keeps condition parameters apart from set parameters for the
                    // same column. Values {Score: 5} with conditions {Id: 7} give update T set
                    // Score=@Score where Id=@old_Id.
                    sql += p.Key + "=@old_" + p.Key + " and ";
                    SqlParameter pa = new SqlParameter("@old_" + p.Key, p.Value.GetType());
                    pa.Value = p.Value;
                    cmd.Parameters.Add(pa);
                }
                // Conditions must be non-empty; otherwise this cut removes part of the where
                // keyword.
                sql = sql.Substring(0, sql.Length - 4);
                cmd.CommandText = sql;

                return (cmd.ExecuteNonQuery() > 0 ? true : false);
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return false;
            }
        }
        /// <summary>
        /// 根据主码更新多条记录
        /// </summary>
        /// <param name="li">待插入数据集合</param>
        /// <param name="tableName">数据表名</param>
        public bool Update(List<Dictionary<string, object>> li, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                string sql;
                SqlCommand cmd;
                string q;
                DataTable dt;
                foreach (Dictionary<string, object> arr in li)
                {
                    sql = "update " + tableName + " set ";
                    cmd = new SqlCommand(sql, DBConn);
                    cmd.Transaction = Transaction;
                    foreach (KeyValuePair<string, object> p in arr)
                    {
                        sql += p.Key + "=@" + p.Key + ",";
                        SqlParameter pa = new SqlParameter("@" + p.Key, p.Value.GetType());
                        pa.Value = p.Value;
                        cmd.Parameters.Add(pa);
                    }
                    sql = sql.Substring(0, sql.Length - 1) + " where ";
                    // The key lookup repeats for every row, each time on the shared transaction.
                    q = "sp_pkeys " + tableName;
                    dt = Select(q);
                    foreach (DataRow r in dt.Rows)
                    {
                        sql += r[3] + "=@" + r[3] + " and ";
                    }
                    sql = sql.Substring(0, sql.Length - 4);
                    cmd.CommandText = sql;
                    // Row counts are ignored, so only an exception aborts the batch.
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.WriteLine(e.Message);
                return false;
            }
        }
        /// <summary>
        /// 查询操作
        /// </summary>
        /// <param name="sql">查询的sql语句</param>
        /// <returns></returns>
        public DataTable Select(string sql)
        {
            try
            {
                if (Transaction == null) GetConn();
                SqlDataAdapter sda = new SqlDataAdapter(sql, DBConn);
                // A command on a connection with a pending local transaction must be given that
                // transaction, otherwise execution throws.
                sda.SelectCommand.Transaction = Transaction;
                DataTable dt = new DataTable();
                sda.Fill(dt);
                return dt;
            }
            catch (Exception e)
            {
                // A failed query here rolls back the whole pending batch, not just this statement.
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                return null;
            }
        }

        public List<Dictionary<string, object> > SelectToList(string sql)
        {
            // A connection of its own: the field DBConn keeps the one that a pending Transaction belongs to.
            SqlConnection DBConn = null;
            try
            {
                DBConn = getConn();
                SqlDataAdapter sda = new SqlDataAdapter(sql, DBConn);
                DataTable dt = new DataTable();
                // Fill opens and closes the closed connection by itself, and none of this runs
                // inside the pending transaction.
                sda.Fill(dt);
                List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
                Dictionary<string, object> d;
                foreach (DataRow r in dt.Rows)
                {
                    d = new Dictionary<string, object>();
                    foreach (DataColumn dc in dt.Columns)
                    {
                        // Values keep their database types; SQL NULL arrives as DBNull.Value.
                        d.Add(dc.ColumnName, r[dc.ColumnName]);
                    }
                    res.Add(d);
                }
                return res;

            }
            catch (Exception e)
            {
                if (DBConn != null)
                {
                    CloseConn(DBConn);
                }
                Console.Write(e.Message);
                // Returns null on failure rather than an empty list.
                return null;
            }
        }
        public String Encrypt(String password)                                  //SHA1加密算法，用于加密密码
        {
            SHA1 sha = new SHA1CryptoServiceProvider();                         //密码加密处理
            // Encoding.Default depends on platform and system settings, so non-ASCII characters
            // can turn into different bytes on different machines. A stored hash only matches when
            // it was computed under the same encoding.
            byte[] bytePassword = Encoding.Default.GetBytes(password);
            byte[] hashedPassword = sha.ComputeHash(bytePassword);
            sha.Clear();
            String sPassword = "";
            for (int i = 0; i < hashedPassword.Length; i++)
            {
                // ToString("x") drops the leading zero, and PadLeft restores it: byte 0x0A gives
                // "a", then "0a". The 20-byte SHA-1 digest becomes 40 lowercase hex characters.
                sPassword += hashedPassword[i].ToString("x").PadLeft(2, '0'); // 转换二进制字符串
            }
            return sPassword;
        }

        public DataSet GetDataSet(string sqlCmd)
        {
            // Reads a different connection string entry, com, through its own connection.
            SqlConnection objConn = new SqlConnection(ConfigurationManager.ConnectionStrings["com"].ConnectionString);
            DataSet ds = new DataSet();

            try
            {
                objConn.Open();
                SqlDataAdapter objDataAdapter = new SqlDataAdapter(sqlCmd, objConn);
                // The rows land in a table named ds inside the returned DataSet.
                objDataAdapter.Fill(ds, "ds");
            }
            catch (SqlException err)
            {
                // Only the message of a SqlException is kept; other exceptions pass through
                // unchanged.
                throw new Exception(err.Message);
            }
            finally
            {
                objConn.Close();
            }

            return ds;
        }

        public SqlDataReader getRow(String sql)
        {
            SqlConnection conn = getConn();
            conn.Open();
            SqlCommand cmd = new SqlCommand(sql, conn);
            // CloseConnection ties the connection to the reader, so the caller must close the
            // reader. Closing it also closes the connection, and until then the connection stays
            // open.
            SqlDataReader sdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
            return sdr;
        }
    }
}
