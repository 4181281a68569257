/*
 * Wraps an OLE DB connection to the database named by the accesssedbconn connection string, and
 * runs inserts, updates and queries built from column-to-value dictionaries. Insert, Update and
 * Select share one connection and one transaction kept in fields. The first of them called while
 * no transaction exists opens the connection and begins the transaction, later calls join it, and
 * CommitTransaction commits and closes it. A failure in Insert or Update rolls back everything
 * done since the transaction began and clears it, so the next call starts a new one. ExecuteSql
 * and SelectToList open their own connections and run outside that transaction. Errors are shown
 * in a message box.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace intelliPaper.DB.AccessUtil
{
    class DBConnection
    {
        /// <summary>
        /// Connection that the pending transaction runs on. GetConn sets it, and CloseConn resets
        /// it to null only when it was open.
        /// </summary>
        private OleDbConnection DBConn = null;
        /// <summary>
        /// Non-null while a unit of work is pending. The data methods test it to decide whether to
        /// open a new connection or join the current one.
        /// </summary>
        private OleDbTransaction Transaction = null;

        /// <summary>
        /// Only builds the connection and does not open it. If the configuration has no such entry,
        /// the indexer returns null. That failure is shown and then replaced by a plain Exception
        /// with no message.
        /// </summary>
        private OleDbConnection getConn()
        {
            try
            {
                return new OleDbConnection(ConfigurationManager.ConnectionStrings["accesssedbconn"].ConnectionString);
            }
            catch (OleDbException se)
            {
                MessageBox.Show(se.Message);
                throw new Exception();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                throw new Exception();
            }
        }

        private void CloseConn()
        {
            // Reads DBConn.State, so a connection must already have been assigned by GetConn. A
            // closed connection stays assigned, because the field is cleared only inside this
            // branch.
            if(DBConn.State==ConnectionState.Open)
            {
                DBConn.Close();
                DBConn = null;
            }
        }

        /// <summary>
        /// Opens a connection and starts the transaction that later Insert, Update and Select calls
        /// join. Failures are shown but not thrown, so the caller goes on with Transaction still
        /// null. The data call that follows then fails when it executes and lands in its own catch.
        /// </summary>
        public void GetConn()
        {
            try
            {
                DBConn = getConn();
                DBConn.Open();
                Transaction = DBConn.BeginTransaction();
            }
            catch (OleDbException se)
            {
                MessageBox.Show(se.Message);
            }
            catch(Exception ee)
            {
                MessageBox.Show(ee.Message);
            }
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void CommitTransaction()
        {
            // Commits only when a transaction is pending. Until this runs, every change made
            // through the shared transaction stays uncommitted.
            if (Transaction != null)
            {
                Transaction.Commit();
            }
            Transaction = null;
            // CloseConn dereferences DBConn, so this expects an earlier GetConn, normally
            // triggered by the first data call of the batch.
            CloseConn();
        }

        /// <summary>
        /// Because the statement runs outside the pending transaction, it takes effect by itself
        /// and a later rollback does not undo it. It returns true only when at least one row is
        /// affected. ExecuteNonQuery reports -1 for statements without a row count, which gives
        /// false.
        /// </summary>
        public bool ExecuteSql(string sqlString)
        {
            // A connection of its own: the field DBConn keeps the one that a pending Transaction belongs to.
            OleDbConnection DBConn = null;
            try
            {
                DBConn = getConn();
                DBConn.Open();
                OleDbCommand aCommand = new OleDbCommand(sqlString, DBConn);
                int rows = aCommand.ExecuteNonQuery();
                DBConn.Close();
                return rows > 0 ? true : false;
            }
            catch (OleDbException se)
            {
                MessageBox.Show(se.Message);
                throw new Exception();
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                throw new Exception();
            }
            finally
            {
                // On success the connection is already closed here; closing it a second time has
                // no effect.
                if (DBConn != null) DBConn.Close();
            }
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
                // Joins the pending transaction or starts one.
                if (Transaction == null) GetConn();
                String sql;
                    String sql1 = "insert into " + tableName + "(";
                    String sql2 = ") values (";
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.Connection = DBConn;
                    cmd.Transaction = Transaction;
                    // Column names and placeholders are appended in the same order as the
                    // parameters are added. OLE DB binds parameters by position, so this order is
                    // what matches each value to its column.
                    foreach (KeyValuePair<string, object> p in arr)
                    {
                        sql1 += p.Key + ",";
                        sql2 += "@" + p.Key + ",";
                        // The Type argument binds to the object-value overload, so the real value
                        // comes from the assignment on the next line. A null value makes GetType
                        // throw, which lands in the catch and rolls back the transaction.
                        OleDbParameter pa = new OleDbParameter("@" + p.Key, p.Value.GetType());
                        pa.Value = p.Value;
                        cmd.Parameters.Add(pa);
                    }
                    // Drops the trailing comma of each part. For {Name: "a", Age: 3} on table T
                    // this gives insert into T(Name,Age) values (@Name,@Age).
                    sql = sql1.Substring(0, sql1.Length - 1) + sql2.Substring(0, sql2.Length - 1) + ")";
                    
		            
                    cmd.CommandText = sql;
                    // A nonzero affected-row count becomes true.
                    Boolean ok=(Boolean)Convert.ToBoolean(cmd.ExecuteNonQuery());
                   
                return ok;
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // Rolling back undoes every statement since the transaction began, including
                // earlier successful calls in the same batch. Clearing the field makes the next
                // call open a fresh connection.
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn();
                }
                return false;
            }
        }
        /// <summary>
        /// Reads the last identity value generated on the shared connection. Call it after an
        /// Insert and before CommitTransaction closes that connection.
        /// </summary>
        public int GetIdentity()
        {
            
            OleDbCommand cmd=new OleDbCommand("select @@IDENTITY",DBConn,Transaction);
            int id = Convert.ToInt32(cmd.ExecuteScalar());
            return id;
        }
        /// <summary>
        /// 插入多条记录
        /// </summary>
        /// <param name="arrs">列名和插入数据的key-value对</param>
        /// <param name="tableName">要插入的表名</param>
        public bool Insert(List<Dictionary<string, object> > arrs, String tableName)
        {
            try
            {
                if (Transaction == null) GetConn();
                // Each row is a separate statement inside the one transaction. A row that affects
                // nothing throws, and the catch then rolls back all rows of this call and any
                // earlier work in the batch.
                foreach (Dictionary<string, object> arr in arrs)
                {
                    string sql;
                    string sql1 = "insert into " + tableName + "(";
                    string sql2 = ") values (";
                    OleDbCommand cmd = new OleDbCommand();
                    cmd.Connection = DBConn;
                    cmd.Transaction = Transaction;
                    foreach (KeyValuePair<string, object> p in arr)
                    {
                        sql1 += p.Key + ",";
                        sql2 += "@" + p.Key + ",";
                        OleDbParameter pa = new OleDbParameter("@" + p.Key, p.Value.GetType());
                        pa.Value = p.Value;
                        cmd.Parameters.Add(pa);
                    }
                    sql = sql1.Substring(0, sql1.Length - 1) + sql2.Substring(0, sql2.Length - 1) + ")";


                    cmd.CommandText = sql;
                    if (!Convert.ToBoolean(cmd.ExecuteNonQuery()))
                    {
                        throw new Exception("添加失败");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if (DBConn != null)
                {
                    CloseConn();
                }
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="sqlString">查询的sql语句</param>
        /// <returns>返回一个List，内容为结果集的每条数据，其中每组数据为一个Dictionary，键为列名，值为可以进行相应类型转换的object</returns>
        public List<Dictionary<string, object>> SelectToList(String sqlString)
        {
            // A connection of its own: the field DBConn keeps the one that a pending Transaction belongs to.
            OleDbConnection DBConn = null;
            try
            {
                // Fill opens and closes a closed connection by itself, so the connection is not
                // opened here.
                DBConn = getConn();
                OleDbDataAdapter ada = new OleDbDataAdapter(sqlString, DBConn);
                List<Dictionary<string, object>> arr = new List<Dictionary<string, object>>();
                if (ada == null)
                {
                    throw new Exception("没有取回任何数据");
                }
                else
                {
                    DataTable dt = new DataTable();
                    ada.Fill(dt);
                    Dictionary<string, object> d;
                    foreach (DataRow dr in dt.Rows)
                    {
                        d = new Dictionary<string, object>();
                        foreach (DataColumn dc in dt.Columns)
                        {
                            // Values keep their database types; SQL NULL arrives as DBNull.Value,
                            // not null.
                            d.Add(dc.ColumnName, dr[dc.ColumnName]);
                        }
                        arr.Add(d);
                    }
                }
                return arr;
            }
            catch (Exception ee)
            {
                if (DBConn != null)
                {
                    DBConn.Close();
                }
                MessageBox.Show(ee.Message);
                // Returns null rather than an empty list on failure, so callers have to check for
                // it.
                return null;
            }
        }

        /// <summary>
        /// 根据条件更新记录
        /// </summary>
        /// <param name="values">列名以及更新后的值</param>
        /// <param name="conditions">列名以及更新前的值</param>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        public bool Update(Dictionary<string, object> values, Dictionary<string, object> conditions, string tableName)
        {
            try
            {
                if(Transaction==null)
                {
                    GetConn();
                }
                string sql = "update " + tableName + " set ";
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = DBConn;
                cmd.Transaction = Transaction;
                foreach (KeyValuePair<string, object> p in values)
                {
                    sql += p.Key + "=@" + p.Key + ",";
                    OleDbParameter param = new OleDbParameter("@" + p.Key, p.Value.GetType());
                    param.Value = p.Value;
                    cmd.Parameters.Add(param);
                }
                sql = sql.Substring(0, sql.Length - 1) + " where ";
               
                foreach (KeyValuePair<string, object> p in conditions)
                {
                    // The old_ prefix keeps condition parameters distinct from set parameters when
                    // the same column appears in both dictionaries.
                    sql += p.Key + "=@old_" + p.Key + " and ";
                    OleDbParameter pa = new OleDbParameter("@old_" + p.Key, p.Value.GetType());
                    pa.Value = p.Value;
                    cmd.Parameters.Add(pa);
                }
                // Removes the final "and " and leaves a trailing space. Values {Score: 5} with
                // conditions {Id: 7} on T give update T set Score=@Score where Id=@old_Id. With no
                // conditions the cut removes part of the where keyword and the statement fails.
                sql = sql.Substring(0, sql.Length - 4);
                cmd.CommandText = sql;

                // Positional binding works because the set parameters are added before the
                // condition parameters, matching their order in the text.
                return (cmd.ExecuteNonQuery() > 0 ? true : false);
            }
            catch(Exception e)
            {
                MessageBox.Show(e.Message);
                if (Transaction != null) Transaction.Rollback();
                Transaction = null;
                if(DBConn!= null)
                {
                    CloseConn();
                }
                return false;
            }
        }

        /// <summary>
        /// 查询操作
        /// </summary>
        /// <param name="sqlString">查询的sql语句</param>
        /// <returns></returns>
        public DataTable Select(string sqlString)
        {
            try
            {
                if (Transaction == null) GetConn();
                OleDbDataAdapter adapter = new OleDbDataAdapter(sqlString, DBConn);
                // A command on a connection with a pending local transaction must be given that
                // transaction, otherwise execution throws.
                adapter.SelectCommand.Transaction = Transaction;
                DataTable result = new DataTable();
                adapter.Fill(result);
                return result;
            }
            catch (Exception e)
            {
                if (DBConn != null)
                {
                    CloseConn();
                }
                MessageBox.Show(e.Message);
                // A failed query yields null, not an empty table.
                return null;
            }
        }
    }
}
