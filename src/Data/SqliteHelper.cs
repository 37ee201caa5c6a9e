/*
 * Wraps System.Data.SQLite in static helpers. Each call opens its own connection, runs one
 * statement or batch, then clears that connection's pool and closes and disposes it. Connection
 * text comes either as a bare file path or as a full connection string. GetTrueConnection turns a
 * path into a pooled connection string, and the ATTACH-based copy methods need the source as a
 * bare path. Schema helpers read sqlite_master or GetSchema("TABLES") to recreate tables in
 * another file. The generic Insert, Update, Delete and Save methods build SQL text from an
 * object's runtime type name and property values, then pass it to ExecuteNonQuery. Most methods
 * turn failures into 0, null, false or an empty string, and many log SQLite errors through
 * Logs.Write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Reflection;

namespace TaldeRa.BaseCommon.Data
{
    /// <summary>
    /// Has no fields and only static members. Every method that touches the database creates and
    /// disposes its own SQLiteConnection, so calls share no state apart from the provider's
    /// connection pool.
    /// </summary>
    public sealed class SqliteHelper
    {
        #region 基础公共辅助方法

        /// <summary>
        /// 使用SQLite数据库 执行非查询
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <returns> 执行命令所影响的行数</returns>
        public static int ExecuteNonQuery(String connection, CommandType cmdType, string cmdText)
        {
            // The connection is not passed through GetTrueConnection, so it must already be a full
            // connection string. PrepareCommand runs inside the try, so an exception while opening
            // or executing is caught and reported as 0. A 0 result therefore covers both a failure
            // and a statement that changed no rows.
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteConnection conn = new SQLiteConnection(connection);
            int val = 0;
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, null);
                val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            catch (Exception er)
            {
                string err = er.Message;
                val = 0;
            }
            finally
            {
                // Runs on success and on failure. The pool for this connection is cleared first,
                // then the connection is closed and disposed, then the command is disposed.
                ClearConnection(conn);
                if (conn != null) conn.Close();
                conn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
            return val;
        }

        /// <summary>
        /// 使用SQLite数据库 执行非查询
        /// </summary>
        /// <param name="connectionString">数据库连接字符串</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="commandParameters">Transact-SQL语句中使用的参数</param>
        /// <returns>执行命令所影响的行数</returns>
        public static int ExecuteNonQuery(String connection, CommandType cmdType, string cmdText, params object[] commandParameters)
        {
            int val = 0;
            SQLiteCommand cmd = new SQLiteCommand();
            SQLiteConnection conn = new SQLiteConnection(connection);
            try
            {
                // Each element of the object array is cast to SQLiteParameter. An element of any
                // other type throws InvalidCastException inside the try, and the method returns 0.
                // A null array adds no parameters.
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters == null ? null : Array.ConvertAll(commandParameters, p => (SQLiteParameter)p));
                val = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
            }
            catch (Exception er)
            {
                val = 0;
            }
            finally
            {
                ClearConnection(conn);
                if (conn != null) conn.Close();
                conn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
            return val;
        }

        /// <summary>
        /// 使用SQLite数据库   执行不带参数的数据查询并返回数据集
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <returns>返回的数据集</returns>
        public static DataSet ExecuteDataset(String connection, CommandType cmdType, string cmdText)
        {
            // A null connection returns null at once. The check must come before
            // GetTrueConnection, which calls IndexOf on the string.
            if (connection == null)
                return null;

            // A bare path such as "app.db" becomes a full pooled connection string here, so this
            // overload accepts either form.
            GetTrueConnection(ref connection);

            DataSet ds = new DataSet();
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    // PrepareCommand opens the connection outside the try below. An open failure
                    // therefore reaches the caller as an exception instead of producing a null
                    // result.
                    PrepareCommand(cmd, conn, null, cmdType, cmdText, null);
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        try
                        {
                            // Fill adds one DataTable per result set. Any exception while filling
                            // makes the method return null, not a partial DataSet, so callers must
                            // test for null before reading Tables[0].
                            adapter.Fill(ds);
                            cmd.Parameters.Clear();
                        }
                        catch
                        {
                            ds = null;
                        }
                        finally
                        {
                            ClearConnection(conn);
                            if (conn != null) conn.Close();
                            conn.Dispose();
                            if (cmd != null) cmd.Dispose();
                        }
                    }
                }

            }


            return ds;
        }

        /// <summary>
        /// 使用SQLite数据库  执行参数的数据查询并返回数据集
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="commandParameters">Transact-SQL语句中使用的参数</param>
        /// <returns>返回的数据集</returns>
        public static DataSet ExecuteDataset(String connection, CommandType cmdType, String cmdText, params SQLiteParameter[] commandParameters)
        {
            // Unlike the overload above, this one does not call GetTrueConnection. The value must
            // already be a connection string; a bare path is handed to SQLiteConnection unchanged.
            if (connection == null)
                return null;


            DataSet ds = new DataSet();
            using (SQLiteCommand cmd = new SQLiteCommand())
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                    {
                        try
                        {
                            adapter.Fill(ds);
                            cmd.Parameters.Clear();
                        }
                        catch
                        {
                            ds = null;
                        }
                        finally
                        {
                            ClearConnection(conn);
                            if (conn != null) conn.Close();
                            conn.Dispose();
                            if (cmd != null) cmd.Dispose();
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// 使用SQLite数据库 执行不带参数的数据查询并返回SqliteDataReader
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <returns>返回的SqliteDataReader</returns>
        public static IDataReader ExecuteIDataReader(String connection, CommandType cmdType, String cmdText)
        {
            // The returned reader owns the open connection. With CommandBehavior.CloseConnection,
            // the connection closes when the reader is closed, so the caller must close or dispose
            // the reader. A null connection, or a failure while preparing or executing, returns
            // null.
            SQLiteDataReader rdr = null;
            if (connection != null)
            {
                GetTrueConnection(ref connection);
                SQLiteConnection conn = new SQLiteConnection(connection);
                // The connection is opened before the try, so an open failure reaches the caller.
                // PrepareCommand then finds the connection open and skips its own Open.
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                try
                {
                    PrepareCommand(cmd, conn, null, cmdType, cmdText, null);
                    rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {

                    // On failure, the connection, its pool and the command are released here,
                    // because no reader will take the connection back to the caller.
                    if (rdr != null) rdr.Close();
                    ClearConnection(conn);
                    if (conn != null) conn.Close();
                    conn.Dispose();
                    if (cmd != null) cmd.Dispose();
                }
            }
            return rdr;
        }

        /// <summary>
        /// 使用SQLite数据库  执行参数的数据查询并返回SqliteDataReader
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param> 
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="commandParameters">Transact-SQL语句中使用的参数</param>
        /// <returns>返回的SqliteDataReader</returns>
        public static IDataReader ExecuteIDataReader(String connection, CommandType cmdType, String cmdText, params SQLiteParameter[] commandParameters)
        {
            SQLiteDataReader rdr = null;
            if (connection != null)
            {
                // Unlike the other parameterised overloads, this one normalises the connection, so
                // a bare file path is accepted. Once a reader is returned, ownership works as in
                // the overload above.
                GetTrueConnection(ref connection);
                SQLiteConnection conn = new SQLiteConnection(connection);
                conn.Open();
                SQLiteCommand cmd = conn.CreateCommand();
                try
                {
                    PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                    rdr = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                }
                catch (Exception ex)
                {

                    if (rdr != null) rdr.Close();
                    ClearConnection(conn);
                    if (conn != null) conn.Close();
                    conn.Dispose();
                    if (cmd != null) cmd.Dispose();
                }
            }
            return rdr;
        }

        /// <summary>
        /// 使用SQLite数据库  执行查询并返回查询结果集中的第一行第一列，忽略其他行或列
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <returns>返回的结果集中的第一行第一列</returns>
        public static object ExecuteScalar(String connection, CommandType cmdType, string cmdText)
        {             
            // The connection is used as given, so it must be a full connection string. Any
            // exception leaves val null, which is also the result when the query returns no rows.
            // A SQL NULL in the first cell comes back as DBNull, not null.
            SQLiteConnection conn = new SQLiteConnection(connection);
            SQLiteCommand cmd = new SQLiteCommand();
            object val = null;
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, null);
                val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
            }
            catch
            {

            }
            finally
            {
                ClearConnection(conn);
                if (conn != null) conn.Close();
                conn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
            return val;
        }

        /// <summary>
        /// 使用SQLite数据库   执行查询并返回查询结果集中的第一行第一列，忽略其他行或列
        /// </summary>
        /// <param name="cnnStr">连接字符串如："Data Source=example_db.db3;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;";</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="commandParameters">Transact-SQL语句中使用的参数</param>
        /// <returns>返回的结果集中的第一行第一列</returns>
        public static object ExecuteScalar(String connection, CommandType cmdType, string cmdText, params SQLiteParameter[] commandParameters)
        {
            // Same flow as the overload above. The caller's parameters are added to the command
            // and cleared from it after execution.
            SQLiteConnection conn = new SQLiteConnection(connection);
            SQLiteCommand cmd = new SQLiteCommand();
            object val = null;
            try
            {
                PrepareCommand(cmd, conn, null, cmdType, cmdText, commandParameters);
                val = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
            }
            catch
            {

            }
            finally
            {
                ClearConnection(conn);
                if (conn != null) conn.Close();
                conn.Dispose();
                if (cmd != null) cmd.Dispose();
            }
            return val;
        }


        /// <summary>
        /// 压缩数据库为新的数据库，旧的数据库即被删除。
        /// </summary>
        /// <param name="connecton">SQLite数据库链接</param>
        /// <returns></returns>
        public static int ExecuteZip(string connecton)
        {
            // VACUUM rebuilds the whole database file on a fresh connection that has no open
            // transaction, which VACUUM requires. Only SQLiteException is caught and logged; any
            // other exception type reaches the caller.
            int val = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connecton))
            {
                using (SQLiteCommand cmd = new SQLiteCommand("VACUUM", conn))
                {
                    try
                    {
                        conn.Open();
                        val = cmd.ExecuteNonQuery();

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行压缩数据库出现问题：" + er.ToString());
                        val = 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();
                    }
                }
            }
            return val;
        }

        #endregion

        #region 内部使用的辅助方法
        /// <summary>
        /// 辅助函数，作用：预处理用于执行的 SQLiteCommand 对象 
        /// </summary>
        /// <param name="cmd">SQLiteCommand对象</param>
        /// <param name="conn">SQLiteConnection对象</param>
        /// <param name="trans">SQLiteTransaction对象</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="cmdParms">执行命令的参数集合</param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, SQLiteTransaction trans, CommandType cmdType, string cmdText, SQLiteParameter[] cmdParms)
        {

            //判断连接的状态，如果是关闭状态，则打开
            if (conn.State == ConnectionState.Closed)
                conn.Open();


            //cmd绑定到conn
            cmd.Connection = conn;
            cmd.CommandText = cmdText;


            //判断是否需要事务处理
            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;

            // Parameters are appended to whatever the command already holds, so the Execute
            // methods clear them after running. Every call in this class passes null for trans, so
            // commands run in autocommit mode unless the SQL text itself begins a transaction.
            if (cmdParms != null)
            {
                foreach (SQLiteParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }


        }

        /// <summary>
        /// 辅助函数，作用：预处理用于执行的 SQLiteCommand 对象 
        /// </summary>
        /// <param name="cmd">SQLiteCommand对象</param>
        /// <param name="conn">SQLiteConnection对象</param>
        /// <param name="cmdType">执行命令类型</param>
        /// <param name="cmdText">Transact-SQL语句或者存储过程名称</param>
        /// <param name="cmdParms">执行命令的参数集合</param>
        private static void PrepareCommand(SQLiteCommand cmd, SQLiteConnection conn, CommandType cmdType, string cmdText, SQLiteParameter[] cmdParms)
        {

            //判断连接的状态，如果是关闭状态，则打开
            if (conn.State == ConnectionState.Closed)
                conn.Open();


            //cmd绑定到conn
            cmd.Connection = conn;
            // Performs the same steps as the overload above, minus the transaction assignment.
            cmd.CommandText = cmdText;

            cmd.CommandType = cmdType;

            if (cmdParms != null)
            {
                foreach (SQLiteParameter parm in cmdParms)
                    cmd.Parameters.Add(parm);
            }

        }

        /// <summary>
        /// 清除连接池
        /// </summary>
        /// <param name="conn"></param>
        public static void ClearConnection(SQLiteConnection conn)
        {
            // A null connection is ignored. Every caller invokes this before Close, so the pool
            // for that connection is emptied while the connection is still open.
            if (conn != null)
                SQLiteConnection.ClearPool(conn);

        }

        /// <summary>
        /// 创建一个数据库文件
        /// </summary>
        /// <param name="DatabaseFileUrl">数据库文件地址：如：D:\TestDb.db3</param>
        /// <returns></returns>
        public static int CreateDatabase(string DatabaseFileUrl)
        {
            // The connection string built below holds only the file path, with no password. The
            // method returns 1 when the new file opens and 0 otherwise. A SQLiteException is
            // logged and returns 0; other exception types reach the caller after the finally block
            // runs.
            SQLiteConnection conn = new SQLiteConnection();
            try
            {
                SQLiteConnection.CreateFile(DatabaseFileUrl);//创建数据库文件  
                SQLiteConnectionStringBuilder connstr = new SQLiteConnectionStringBuilder();
                connstr.DataSource = DatabaseFileUrl;
                conn.ConnectionString = connstr.ToString();

                conn.Open();

                if (conn.State == ConnectionState.Open)
                    return 1;
                else
                    return 0;

            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("执行创建数据库出现问题：" + er.ToString());
                return 0;
            }
            finally
            {
                ClearConnection(conn);
                if (conn != null) conn.Close();
                conn.Dispose();
            }
        }


        /// <summary>
        /// 打开指定的数据库,可执行指定的任意语句
        /// </summary>
        /// <param name="connStr"></param>
        /// <param name="strsql"></param>
        /// <returns></returns>
        public static bool OpenDatabase(string connection, string strsql)
        {
            // Runs strsql once on a new connection, using the connection string as given. True
            // means no SQLiteException was thrown, whatever number of rows the statement changed.
            bool bOk = false;
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(strsql, conn))
                {
                    try
                    {
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        bOk = true;
                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行打开数据库时出现问题：" + er.ToString());
                        bOk = false;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }
            }
            return bOk;
        }


        /// <summary>
        /// 创建数据库表
        /// </summary>
        /// <param name="connecton">数据库连接</param>
        /// <param name="cmdText">要执行的语句</param>
        public static int CreateTableCommand(string connecton, string cmdText)
        {
            // Runs any statement text, not only CREATE TABLE. The result is ExecuteNonQuery's
            // count. After a logged SQLiteException, such as creating a table that already exists,
            // the result is 0.
            int val = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connecton))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
                {
                    try
                    {
                        conn.Open();
                        val = cmd.ExecuteNonQuery();
                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行创建数据库表出现问题：" + er.ToString());
                        val = 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }
            }
            return val;
        }


        /// <summary>
        /// 复制整个表到目标连接中
        /// </summary>
        /// <param name="TargetConnection">目标连接</param>
        /// <param name="connection">原始连接</param>
        /// <param name="tableName">表名</param>
        /// <param name="password">连接口令</param>
        /// <returns></returns>
        public static int CopyTable(string TargetConnection, string connection, string tableName, string password)
        {
            // sqlite_sequence is SQLite's internal AUTOINCREMENT counter table. Names beginning
            // with sqlite_ are reserved, so it cannot be created this way; it is skipped and the
            // method returns 0.
            if (tableName == "sqlite_sequence")
                return 0;

            // Only the target is normalised. The source value is placed directly inside ATTACH
            // below, so it must be a bare file path, not a connection string.
            GetTrueConnection(ref TargetConnection);

            using (SQLiteConnection conn = new SQLiteConnection(TargetConnection))
            {
                string sql = String.Empty;
                // Existence is checked on a separate short-lived connection. If the table exists,
                // rows are appended with INSERT ... SELECT *, which needs the same column count on
                // both sides. If it is missing, CREATE TABLE ... AS SELECT copies columns and rows
                // but no primary key, constraints or defaults.
                if (ExistsDataBaseTable(TargetConnection, tableName) > 0)
                {
                    // ATTACH opens the source file under the schema name Database, with KEY
                    // supplying its password. The table name fills both the target name and the
                    // Database-qualified source name.
                    sql = @"attach '{0}' as Database key '{1}'; insert into {2}  select * from Database.{3};detach Database Database;";

                    sql = string.Format(sql, connection, password, tableName, tableName);
                }
                else
                {
                    sql = @"attach '{0}' as Database key '{1}';create table {2} as select * from Database.{3} ;detach Database Database;";
                    sql = string.Format(sql, connection, password, tableName, tableName);
                }

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        // Returns the value ExecuteNonQuery reports for the whole batch. The
                        // finally block still runs after this return.
                        return cmd.ExecuteNonQuery();

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行数据库间复制时出现问题：" + er.ToString());
                        return 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }

                }
            }
        }

        /// <summary>
        /// 复制整个表到目标连接中
        /// </summary>
        /// <param name="TargetConnection">目标连接</param>
        /// <param name="connection">原始连接</param>
        /// <param name="tableName">表名</param>
        /// <param name="password">连接口令</param>  
        /// <returns></returns>
        public static int CopyTable(string TargetConnection, string connection, string password, string Field, string where, params string[] tableName)
        {
            // Copies each named table in turn. A table missing from the target is first created
            // from the source's own CREATE statement. val keeps only the result of the last table
            // copied, and a null array returns 0.
            int val = 0;

            if (tableName != null)
            {
                GetTrueConnection(ref TargetConnection);

                //SQlite 格式如果没有表，须要创建条件有:Data Source,Pooling=true;FailIfMissing=false,和Password口令
                if (!String.IsNullOrWhiteSpace(where))
                    where = " where " + where;

                // The " where " prefix is added once, before the loop, so the same filter applies
                // to every table. A blank where adds nothing.
                foreach (string stable in tableName)
                {
                    if (stable == "sqlite_sequence")
                    {
                        continue;
                    }

                    using (SQLiteConnection conn = new SQLiteConnection(TargetConnection))
                    {

                        string sql = String.Empty;

                        string tableSql = string.Empty;

                        // For a missing table, GetTableCommandSql reads the CREATE statement from
                        // the source's sqlite_master. That statement is placed before the INSERT
                        // in the same batch, so the table exists when the rows arrive.
                        if (ExistsDataBaseTable(TargetConnection, stable) <= 0)
                        {
                            tableSql = GetTableCommandSql(connection, TargetConnection, stable, password);
                        }

                        if (!String.IsNullOrWhiteSpace(tableSql))
                            tableSql += ";";


                        // ATTACH needs a file path, so the source is cut down to the part after
                        // "Data Source=". The reassignment lasts across iterations: "Data
                        // Source=src.db;Pooling=true" becomes "src.db" during the first table.
                        // GetTableCommandSql is called before this point, so later tables pass it
                        // "src.db", which it wraps with the password again.
                        if (connection.IndexOf(";") >= 0)
                        {
                            if (connection.IndexOf("Data Source=") >= 0)
                            {
                                string[] arrCon = connection.Split(';');
                                if (arrCon != null && arrCon.Length > 0)
                                {
                                    string firstconn = arrCon[0].ToString();
                                    connection = firstconn.Replace("Data Source=", "").Trim();
                                }
                            }
                        }

                        sql = @"attach '{0}' as Database key '{1}';" + tableSql + " insert into {2} {3} select {4} from Database.{5} {6};detach Database Database;";
                        // An empty Field copies every column: "insert into T  select * from
                        // Database.T". Field "a,b" gives "insert into T (a,b) select a,b from
                        // Database.T". The where clause follows the source table name.
                        sql = string.Format(sql, connection, password, stable, Field == "" ? "" : "(" + Field + ")", Field == "" ? "*" : Field, stable, where);


                        using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                        {
                            try
                            {
                                conn.Open();

                                val = cmd.ExecuteNonQuery();

                            }
                            catch (System.Data.SQLite.SQLiteException er)
                            {
                                Logs.Write("执行数据库间复制时出现问题：" + er.ToString());
                                val = 0;
                            }
                            finally
                            {
                                ClearConnection(conn);
                                if (conn != null) conn.Close();
                                conn.Dispose();
                                if (cmd != null) cmd.Dispose();

                            }
                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// 复制特定的数据到另一个连接中
        /// </summary>   
        /// <param name="TargetConnection">目标连接</param>
        /// <param name="connection">源连接</param>
        /// <param name="tableName">要复制的表</param>
        /// <param name="password">连接口令</param>
        /// <param name="Field">要复制的字段，如果为空或null，则为所有字段</param>
        /// <param name="FieldValue">要复制字段对应的记录内容值，如果为空或为null，则为对应的字段值</param>
        /// <param name="where">记录查询条件</param>
        /// <returns></returns>
        public static int CopyTableData(string TargetConnection, string connection, string tableName, string password, string Field, string FieldValue, string where)
        {
            // A missing target table is created first from the source's schema definition, and
            // rows are then always copied with INSERT ... SELECT. Because the table comes from its
            // full CREATE statement, it keeps the source's constraints, unlike the overloads
            // below.
            int val = 0;

            bool isok = true;

            if (tableName == "sqlite_sequence")
            {
                isok = false;
            }
            else
            {
                GetTrueConnection(ref TargetConnection);
                if (ExistsDataBaseTable(TargetConnection, tableName) <= 0)
                {
                    // connection must be a bare path here. It is wrapped into a connection string
                    // for the schema read and also placed inside ATTACH below.
                    DataTable dt = GetTableCommand("Data Source=" + connection + ";Pooling=true;FailIfMissing=false;Password=" + password + ";");
                    // Table name and definition are read as table_name and table_definition;
                    // DataTable column lookup ignores case, so these resolve to TABLE_NAME and
                    // TABLE_DEFINITION. A failed schema read gives null, and table creation is
                    // skipped.
                    DataRow[] drs = dt?.Select("table_name='" + tableName + "'");
                    if (drs != null && drs.Length > 0)
                    {
                        string sql = drs[0]["table_definition"].ToString();
                        try
                        {
                            CreateTableCommand(TargetConnection, sql);
                        }
                        catch (Exception er)
                        {
                            isok = false;
                            Logs.Write("执行创建数据库表出现问题：" + er.ToString());
                        }
                    }
                }

            }

            if (isok)
            {
                using (SQLiteConnection conn = new SQLiteConnection(TargetConnection))
                {
                    //SQlite 格式如果没有表，须要创建条件有:Data Source,Pooling=true;FailIfMissing=false,和Password口令
                    if (!String.IsNullOrWhiteSpace(where))
                        where = " where " + where;

                    string sql = string.Empty;

                    sql = @"attach '{0}' as Database key '{1}'; insert into {2} {3} select {4} from Database.{5} {6};detach Database Database;";
                    // Field fills the insert column list and FieldValue fills the select list.
                    // Field "a,b" with FieldValue "a,'new'" gives "insert into T (a,b) select
                    // a,'new' from Database.T where ...". An empty FieldValue selects *.
                    sql = string.Format(sql, connection, password, tableName, String.IsNullOrEmpty(Field) ? "" : "(" + Field + ")", String.IsNullOrEmpty(FieldValue) ? "*" : FieldValue, tableName, where);


                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        try
                        {
                            conn.Open();

                            val = cmd.ExecuteNonQuery();

                        }
                        catch (System.Data.SQLite.SQLiteException er)
                        {
                            Logs.Write("执行数据库间复制时出现问题：" + er.ToString());
                            val = 0;
                        }
                        finally
                        {
                            ClearConnection(conn);
                            if (conn != null) conn.Close();
                            conn.Dispose();
                            if (cmd != null) cmd.Dispose();

                        }
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// 复制特定的数据到另一个连接中
        /// </summary>   
        /// <param name="TargetConnection">目标连接</param>
        /// <param name="connection">源连接</param>
        /// <param name="tableName">要复制的表</param>
        /// <param name="password">连接口令</param>
        /// <param name="Field">要复制的字段，如果为空或null，则为所有字段</param>
        /// <param name="FieldValue">要复制字段对应的记录内容值，如果为空或为null，则为对应的字段值</param>
        /// <returns></returns>
        public static int CopyTableData(string TargetConnection, string connection, string tableName, string password, string Field, string FieldValue)
        {
            // Has no where clause, so every source row is copied. When the target lacks the table,
            // CREATE TABLE ... AS SELECT uses FieldValue (or *) as its column list and ignores
            // Field. The new columns take their names from those select expressions, so FieldValue
            // "a, 0 as b" creates columns a and b.
            int val = 0;
            if (tableName == "sqlite_sequence")
                return val;

            GetTrueConnection(ref TargetConnection);
            using (SQLiteConnection conn = new SQLiteConnection(TargetConnection))
            {

                string sql = string.Empty;

                if (ExistsDataBaseTable(TargetConnection, tableName) > 0)
                {
                    sql = @"attach '{0}' as Database key '{1}'; insert into {2} {3} select {4} from Database.{5} ;detach Database Database;";

                    sql = string.Format(sql, connection, password, tableName, String.IsNullOrEmpty(Field) ? "" : "(" + Field + ")", String.IsNullOrEmpty(FieldValue) ? "*" : FieldValue, tableName);
                }
                else
                {
                    sql = @"attach '{0}' as Database key '{1}';create table {2} as select {3} from Database.{4};detach Database Database;";

                    sql = string.Format(sql, connection, password, tableName, String.IsNullOrEmpty(FieldValue) ? "*" : FieldValue, tableName);
                }


                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        val = cmd.ExecuteNonQuery();

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行数据库间复制时出现问题：" + er.ToString());
                        val = 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }
            }
            return val;
        }
        /// <summary>
        /// 特殊情况复制特定的数据到另一个连接中
        /// </summary>   
        /// <param name="TargetConnection">目标连接</param>
        /// <param name="connection">源连接</param>
        /// <param name="tableName">要复制的表</param>
        /// <param name="password">连接口令</param>
        /// <param name="Field">要复制的字段，如果为空或null，则为所有字段</param>
        /// <param name="FieldValue">要复制字段对应的记录内容值，如果为空或为null，则为对应的字段值</param> 
        /// <param name="DkeyValue">目标库没有该表，创建表时，创建语句后面拼凑语句，比如设置默认值的时候用 update {1} set {2}='{3}' 既（表名，字段更新属性，属性的值）， key=字段更新属性，val=属性的值</param> 
        /// <returns></returns>
        public static int CopyTableData(string TargetConnection, string connection, string tableName, string password, string Field, string FieldValue, Dictionary<string, Object> DkeyValue)
        {
            // Works like the overload above, with two differences in the create branch: it selects
            // Field rather than FieldValue, then runs one UPDATE that sets fixed values on the
            // copied rows. DkeyValue is ignored when the target table already exists.
            int val = 0;
            if (tableName == "sqlite_sequence")
                return val;

            GetTrueConnection(ref TargetConnection);
            using (SQLiteConnection conn = new SQLiteConnection(TargetConnection))
            {

                string sql = string.Empty;

                if (ExistsDataBaseTable(TargetConnection, tableName) > 0)
                {
                    sql = @"attach '{0}' as Database key '{1}'; insert into {2} {3} select {4} from Database.{5} ;detach Database Database;";

                    sql = string.Format(sql, connection, password, tableName, String.IsNullOrEmpty(Field) ? "" : "(" + Field + ")", String.IsNullOrEmpty(FieldValue) ? "*" : FieldValue, tableName);
                }
                else
                {
                    string temUpdate = string.Empty;
                    if (DkeyValue != null && DkeyValue.Count > 0)
                    {
                        temUpdate = "update " + tableName + " set ";
                        string temSetvalues = string.Empty;
                        foreach (KeyValuePair<string, object> kv in DkeyValue)
                        {
                            // Each value is quoted with its single quotes doubled, and a null
                            // value becomes ''. For {State:1, Note:"it's"} the text is "update T
                            // set State='1',Note='it''s';".
                            temSetvalues = temSetvalues + kv.Key + "='" + kv.Value?.ToString()?.Replace("'", "''") + "',";
                        }
                        temSetvalues = temSetvalues.TrimEnd(',');
                        temUpdate = temUpdate + temSetvalues + ";";
                    }
                    // The UPDATE comes after CREATE TABLE ... AS and before DETACH in one batch.
                    // It therefore touches only the rows just copied into the new table, and every
                    // one of them.
                    sql = @"attach '{0}' as Database key '{1}';create table {2} as select {3} from Database.{4};" + temUpdate + "detach Database Database;";

                    sql = string.Format(sql, connection, password, tableName, String.IsNullOrEmpty(Field) ? "*" : Field, tableName);
                }


                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        val = cmd.ExecuteNonQuery();

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("执行数据库间复制时出现问题：" + er.ToString());
                        val = 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }
            }
            return val;
        }


        /// <summary>
        /// 返回不带密码的连接
        /// </summary>
        /// <param name="connection"></param>
        public static void GetTrueConnection(ref string connection)
        {
            // Three cases, checked in order. With no "Data Source=", the value is taken as a file
            // path and wrapped as Data Source=path;Pooling=true;FailIfMissing=false;Password=...,
            // using DESEncryptor.Decrypt on two fixed strings. A string starting with "Data
            // Source=" that splits into more than five parts is rebuilt from its path with that
            // same password. Anything else is left unchanged. A null value throws on IndexOf.
            if (connection.IndexOf("Data Source=") < 0)
                connection = "Data Source=" + connection + ";Pooling=true;FailIfMissing=false;Password=" + DESEncryptor.Decrypt("ENCRYPTED_DB_PASSWORD", "DES_KEY") + ";";
            else if (connection.IndexOf(";") >= 0)
            {
                if (connection.IndexOf("Data Source=") == 0)
                {
                    string[] arrCon = connection.Split(';');
                    // The test counts parts after splitting on ';'. "Data
                    // Source=a.db;Pooling=true;FailIfMissing=false;Password=x;" has four
                    // semicolons and so five parts, and it stays as is. Adding "Version=3;" gives
                    // six parts, and the string is rebuilt, dropping every key except the path.
                    if (arrCon != null && arrCon.Length > 5)
                    {
                        string firstconn = arrCon[0].ToString();
                        connection = firstconn.Replace("Data Source=", "").Trim();

                        connection = "Data Source=" + connection + ";Pooling=true;FailIfMissing=false;Password=" + DESEncryptor.Decrypt("ENCRYPTED_DB_PASSWORD", "DES_KEY") + ";";

                    }

                }
            }
        }


        /// <summary>
        /// 判断数据库表是否存在
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public static int ExistsDataBaseTable(string connecton, string TableName)
        {

            // Counts sqlite_master table entries with this exact name, so the result is 1 when the
            // table exists and 0 when it does not. The text comparison is case-sensitive. A
            // SQLiteException is logged and also returns 0. The connection string is used as
            // given.
            int val = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connecton))
            {

                string sql = "SELECT Count(*) FROM sqlite_master WHERE type='table' AND name='{0}'";
                // Single quotes in the name are doubled so it stays inside the string literal. A
                // null name formats as empty and counts 0.
                sql = string.Format(sql, TableName?.Replace("'", "''"));

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        val = Convert.ToInt32(cmd.ExecuteScalar());

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("判断数据表是否存在出现问题：" + er.ToString());
                        val = 0;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }
            }
            return val;
        }

        /// <summary>
        /// 获取数据库表结构中的字段名
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public static string GetTableField(string Connecton, string TableName)
        {
            // Reads only the result schema of select *, so no rows are needed. Column names are
            // joined starting from the second column: columns ID, Name and Age give "Name,Age". A
            // one-column table, or a failed query, gives an empty string.
            string fields = string.Empty;

            using (SQLiteConnection conn = new SQLiteConnection(Connecton))
            {

                string sql = "select * from {0}";

                sql = string.Format(sql, TableName);

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            for (int i = 1; i < reader.FieldCount; i++)
                                fields += reader.GetName(i) + ",";

                            // Removes the trailing comma. The whitespace check skips this step
                            // when no name was added.
                            if (!String.IsNullOrWhiteSpace(fields))
                                fields = fields.Remove(fields.Length - 1, 1);

                        }

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("获取数据表字段时出现问题：" + er.ToString());
                        fields = string.Empty;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }

            }
            return fields;
        }

        /// <summary>
        /// 获取数据库表结构中的所有字段名
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <returns></returns>
        public static string GetTableAllField(string Connecton, string TableName)
        {
            // Same as GetTableField but starting from column 0, so ID, Name and Age give
            // "ID,Name,Age".
            string fields = string.Empty;

            using (SQLiteConnection conn = new SQLiteConnection(Connecton))
            {

                string sql = "select * from {0}";

                sql = string.Format(sql, TableName);

                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    try
                    {
                        conn.Open();

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            for (int i = 0; i < reader.FieldCount; i++)
                                fields += reader.GetName(i) + ",";

                            if (!String.IsNullOrWhiteSpace(fields))
                                fields = fields.Remove(fields.Length - 1, 1);

                        }

                    }
                    catch (System.Data.SQLite.SQLiteException er)
                    {
                        Logs.Write("获取数据表字段时出现问题：" + er.ToString());
                        fields = string.Empty;
                    }
                    finally
                    {
                        ClearConnection(conn);
                        if (conn != null) conn.Close();
                        conn.Dispose();
                        if (cmd != null) cmd.Dispose();

                    }
                }

            }
            return fields;
        }

        /// <summary>
        /// 获取数据库的数据表的标记，定义命令语句
        /// </summary>
        /// <param name="connecton">数据库连接（password=&lt;password&gt;），需要不带口令的连接。或者先获取不带口令的连接表命令</param>
        /// <returns></returns>
        public static DataTable GetTableCommand(string connecton)
        {
            // Returns the provider's TABLES schema collection, one row per table, holding its name
            // and CREATE statement. A SQLiteException is logged and returns null.
            DataTable dataTable = null;
            using (SQLiteConnection conn = new SQLiteConnection(connecton))
            {
                try
                {
                    conn.Open();

                    dataTable = conn.GetSchema("TABLES");

                }
                catch (System.Data.SQLite.SQLiteException er)
                {
                    Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                }
                finally
                {
                    ClearConnection(conn);
                    if (conn != null) conn.Close();
                }
            }


            return dataTable;
        }

        /// <summary>
        /// 获得数据库所有表名和字段集
        /// </summary>
        /// <param name="connecton">数据库连接（password=&lt;password&gt;），需要不带口令的连接。或者先获取不带口令的连接表命令</param>
        /// <returns>Tablename,ArrayList{Field}，无序的</returns>
        public static Dictionary<string, ArrayList> GetAllTabAndField(string connecton)
        {
            // Gets column names by parsing each table's CREATE text at commas instead of querying
            // column metadata. When parsing finds nothing, it falls back to the columns of a
            // select *. The result is keyed by table name and skips sqlite_sequence.
            Dictionary<string, ArrayList> tabAndField = new Dictionary<string, ArrayList>();
            try
            {
                DataTable dt = GetTableCommand(connecton);
                if (dt != null && dt.Rows.Count > 0)
                {
                    System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("\\s+");
                    foreach (DataRow row in dt.Rows)
                    {
                        string tableName = row["table_name"].ToString();
                        if (tableName == "sqlite_sequence")
                            continue;

                        string tablesql = row["table_definition"].ToString();
                        // Keeps the text from the first '(' onward. For "CREATE TABLE T ([ID]
                        // INTEGER, Name TEXT)" this is "([ID] INTEGER, Name TEXT)", which the
                        // split below turns into "([ID] INTEGER" and " Name TEXT)".
                        tablesql = tablesql.Substring(tablesql.IndexOf("("), tablesql.Length - tablesql.IndexOf("("));

                        ArrayList arrList = new ArrayList();

                        string[] arrValues = System.Text.RegularExpressions.Regex.Split(tablesql, ",", System.Text.RegularExpressions.RegexOptions.IgnoreCase);


                        foreach (string k in arrValues)
                        {
                            string key1 = reg.Replace(k, "");
                            key1 = key1.Replace("(", "");
                            // For bracketed names, whitespace and '(' are removed first.
                            // "[ID]INTEGER" then starts with '[', and the text between the
                            // brackets, "ID", is taken. The length IndexOf("]") - 1 is correct
                            // because '[' sits at index 0.
                            if (key1.IndexOf("[") == 0 && key1.IndexOf("]") >= 0)
                            {
                                arrList.Add(key1.Substring(key1.IndexOf("[") + 1, key1.IndexOf("]") - 1));
                                continue;
                            }
                            else
                            {

                                // Otherwise each whitespace run becomes a comma, and only token 1
                                // is considered. " Name TEXT)" becomes ",Name,TEXT)": the leading
                                // space after the comma leaves token 0 empty, so token 1 is
                                // "Name". The token must be letters only and not NULL, CONSTRAINT
                                // or DEFAULT, so a piece such as " CONSTRAINT pk PRIMARY KEY(ID)"
                                // adds nothing.
                                string strval = reg.Replace(k, ",");
                                strval = strval.Replace("(", "");
                                if (!String.IsNullOrEmpty(strval))
                                {
                                    string[] w = strval.Split(',');
                                    for (int i = 0; i < w.Length; i++)
                                    {
                                        if (i != 1)
                                            continue;

                                        var key2 = w[i];

                                        if (!String.IsNullOrEmpty(key2))
                                        {
                                            if (System.Text.RegularExpressions.Regex.IsMatch(key2, @"^[a-zA-Z]+$")
                                            && key2.ToLower() != "null"
                                            && key2.ToLower() != "constraint"
                                            && key2.ToLower() != "default"
                                            )
                                            {
                                                arrList.Add(key2);
                                                break;
                                            }

                                        }
                                     }
                                }


                            }

                        }

                        // Fallback when no names were parsed. The columns of a select * on the
                        // same connection are used. ExecuteDataset returns null on failure, and
                        // the list then stays empty.
                        if (arrList.Count == 0)
                        {
                            string sql = "select * from " + tableName;
                            DataTable table = ExecuteDataset(connecton, System.Data.CommandType.Text, sql)?.Tables[0];
                            if (table != null)
                            {
                                foreach (DataColumn column in table.Columns)
                                {
                                    arrList.Add(column.ColumnName);
                                }
                            }
                        }


                        // A repeated table name keeps its first entry. Only SQLiteException is
                        // caught here, so any other exception reaches the caller.
                        if (!tabAndField.ContainsKey(tableName))
                            tabAndField.Add(tableName, arrList);
                    }
                }
            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
            }


            return tabAndField;
        }


        /// <summary>
        /// 单表所有字段简单赋值的数据插入前提下 ，返回记录（int，bool，string）类型的插入。比如a，b具体有特殊值的，需要以赋值字段特殊对待
        /// </summary>
        /// <param name="TableName">表名</param>
        /// <param name="arrfield">表字段集，字符串类型集合里面有ID</param>
        /// <param name="dicvalue">赋值的def的key:字段名，Value:字段值</param>
        /// <param name="strwhere">附加条件</param> 
        /// <returns></returns>
        public static string GetInsertToSelectSql(string TableName, ArrayList arrfield, Dictionary<string, Object> dicvalue, string strwhere)
        {
            // Builds a statement that copies rows of one table back into the same table, replacing
            // chosen columns with literals. With fields [ID, Name, Qty], dicvalue {Name:"A"} and
            // strwhere "Qty>0", the result is "insert into T(Name,Qty) select 'A',Qty from T where
            // Qty>0".
            string sql = "";

            try
            {

                string fieldinsert = "insert into " + TableName + "(";
                string fieldselect = " select ";

                foreach (string item in arrfield)
                {
                    if (item.ToUpper() == "ID")
                        continue;

                    fieldinsert = fieldinsert + item + ",";

                    if (dicvalue.ContainsKey(item))
                    {
                        object t = dicvalue[item];

                        // Values whose runtime type name contains "string" are quoted, with single
                        // quotes doubled. Other values are written through ToString without
                        // quotes, so numbers go in as numeric literals.
                        if (t.GetType().ToString().ToLower().IndexOf("string") >= 0)
                            fieldselect = fieldselect + "'" + t?.ToString().Replace("'", "''") + "'" + ",";
                        else
                            fieldselect = fieldselect + t?.ToString() + ",";
                    }
                    else
                        fieldselect = fieldselect + item + ",";
                }

                fieldinsert = fieldinsert.TrimEnd(',') + ")";
                // strwhere is always appended after " where ", so it must hold a condition.
                fieldselect = fieldselect.TrimEnd(',') + " from " + TableName + " where " + strwhere;

                return sql = fieldinsert + fieldselect;

            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取同一个数据库文件下的同一个表的数据复制插入语句：" + er.ToString());
            }

            return sql;
        }

        /// <summary>
        /// 创建数据库所有的表
        /// </summary>
        /// <param name="connecton">数据库连接（password=&lt;password&gt;），需要不带口令的连接。或者先获取不带口令的连接表命令</param>
        /// <param name="TargetConnection">目标连接（Data Source=SpectralObtain.db;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;）</param>
        /// <returns></returns>
        public static int GetTableCommand(string connecton, string TargetConnection)
        {
            // Recreates every table from the source database in the target by running each
            // TABLE_DEFINITION, skipping sqlite_sequence. val keeps only the last
            // CreateTableCommand result. A table that already exists in the target is logged there
            // and does not stop the loop.
            int val = 0;
            using (SQLiteConnection conn = new SQLiteConnection(connecton))
            {
                try
                {
                    conn.Open();
                    DataTable dt = conn.GetSchema("TABLES");
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["TABLE_NAME"].ToString() != "sqlite_sequence")
                                val = CreateTableCommand(TargetConnection, dt.Rows[i]["TABLE_DEFINITION"].ToString());
                        }
                    }
                }
                catch (System.Data.SQLite.SQLiteException er)
                {
                    Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                    val = 0;
                }
                finally
                {
                    ClearConnection(conn);
                    if (conn != null) conn.Close();
                }
            }

            return val;
        }


        /// <summary>
        /// 创建数据库的一个指定表
        /// </summary>
        /// <param name="connecton">格式:不带口令的连接</param>
        /// <param name="TargetConnection">目标连接（Data Source=SpectralObtain.db;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;）</param>
        /// <param name="TableName">要创建表的表名</param>
        /// <param name="password">口令</param>
        /// <returns></returns>
        public static int GetTableCommand(string connecton, string TargetConnection, string TableName, string password)
        {
            int val = 0;
            try
            {

                string sql = "SELECT * FROM sqlite_master WHERE type='table' AND name='{0}'";
                sql = string.Format(sql, TableName?.Replace("'", "''"));

                // connecton is always treated as a bare path and wrapped with the given password.
                // ExecuteDataset's GetTrueConnection then leaves this string unchanged: with four
                // semicolons it splits into five parts, not more than five.
                connecton = "Data Source=" + connecton + ";Pooling=true;FailIfMissing=false;Password=" + password + ";";
                DataSet ds = ExecuteDataset(connecton, System.Data.CommandType.Text, sql);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The sql column of sqlite_master holds the table's CREATE TABLE text, which
                    // runs on the target without changes.
                    val = CreateTableCommand(TargetConnection, ds.Tables[0].Rows[0]["sql"].ToString());
                }


            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                val = 0;
            }
            finally
            {

            }

            return val;
        }

        /// <summary>
        /// 获取数据库一个表的创建DDL语句
        /// </summary>
        /// <param name="connecton">格式:不带口令的连接</param>
        /// <param name="TargetConnection">目标连接（Data Source=SpectralObtain.db;Pooling=true;FailIfMissing=false;Password=&lt;password&gt;）</param>
        /// <param name="TableName">要创建表的表名</param>
        /// <param name="password">口令</param>
        /// <returns></returns>
        public static string GetTableCommandSql(string connecton, string TargetConnection, string TableName, string password)
        {
            // Returns the CREATE TABLE text for one table. The result is an empty string when the
            // table is absent or ExecuteDataset fails. A value that already contains "Data
            // Source=" is used as the connection string without adding the password.
            string createsql = string.Empty;
            try
            {

                string sql = "SELECT * FROM sqlite_master WHERE type='table' AND name='{0}'";
                sql = string.Format(sql, TableName?.Replace("'", "''"));

                if (!connecton.Contains("Data Source="))
                {
                    connecton = "Data Source=" + connecton + ";Pooling=true;FailIfMissing=false;Password=" + password + ";";
                }


                DataSet ds = ExecuteDataset(connecton, System.Data.CommandType.Text, sql);

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    createsql = ds.Tables[0].Rows[0]["sql"].ToString();

            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                createsql = string.Empty;
            }

            return createsql;
        }


        /// <summary>
        /// 指定数据库表中新增一个字段
        /// </summary>
        /// <param name="connecton">连接</param>
        /// <param name="TableName">表名</param>
        /// <param name="ColumnName">字段名</param>
        /// <param name="Dataype">字段数据类型</param>
        /// <returns></returns>
        public static string AddTableColumnSql(string connecton, string TableName, string ColumnName, string Dataype)
        {
            // Returns ExecuteNonQuery's count as text. That overload returns 0 instead of throwing
            // when the ALTER fails, so "0" is what a failure produces.
            string num = string.Empty;
            try
            {
                string sql = "alter table {0} add {1} {2}";
                sql = string.Format(sql, TableName, ColumnName, Dataype);

                num = ExecuteNonQuery(connecton, System.Data.CommandType.Text, sql).ToString();

                return num;
            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                num = string.Empty;
            }

            return num;
        }

        /// <summary>
        /// 修改指定数据库表中的某个字段
        /// </summary>
        /// <param name="connecton"></param>
        /// <param name="TableName"></param>
        /// <param name="ColumnName"></param>
        /// <param name="Dataype"></param>
        /// <returns></returns>
        public static string UpdateTableColumnSql(string connecton, string TableName, string ColumnName, string Dataype)
        {
            try
            {
                // Changes a column's declared type in five steps inside BEGIN and COMMIT: add
                // {column}_new with the new type, copy the values, drop the old column, rename the
                // new one back. Table P, column Age and type TEXT start with "ALTER TABLE P ADD
                // COLUMN Age_new TEXT; UPDATE P SET Age_new = Age;". The column ends up last in
                // the column order, and the engine must support DROP COLUMN and RENAME COLUMN.
                int num = 0;
                string sql = "BEGIN; ALTER TABLE {0} ADD COLUMN {1}_new {2}; UPDATE {0} SET {1}_new = {1}; ALTER TABLE {0} DROP COLUMN {1}; ALTER TABLE {0} RENAME COLUMN {1}_new TO {1}; COMMIT;";
                sql = string.Format(sql, TableName, ColumnName, Dataype);

                num = ExecuteNonQuery(connecton, System.Data.CommandType.Text, sql);

                return num.ToString();
            }
            catch (System.Data.SQLite.SQLiteException er)
            {
                Logs.Write("获取数据库所有表结构出现问题：" + er.ToString());
                return string.Empty;
            }
        }



        /// <summary>
        /// 获得IDataReader
        /// </summary>
        /// <param name="connection">连接</param>
        /// <param name="strwhere">条件</param>
        /// <returns></returns>
        public static IDataReader GetIDataReader(string connection, string TableName, string strwhere)
        {
            // The table name and condition are spliced in as text. As with ExecuteIDataReader, the
            // reader keeps its connection open until the caller closes it, and the result is null
            // on failure.
            string sql = "select * from " + TableName;
            if (!String.IsNullOrWhiteSpace(strwhere))
                sql = sql + " where " + strwhere;

            IDataReader idr = SqliteHelper.ExecuteIDataReader(connection, CommandType.Text, sql);
            return idr;
        }

        /// <summary>
        /// 获得IDataReader
        /// </summary>
        /// <param name="connection">连接</param>
        /// <param name="strSql">完整的查询语句</param>
        /// <returns></returns>
        public static IDataReader GetIDataReader(string connection, string strSql)
        { 
            // Runs strSql as given, with the same reader ownership and null-on-failure rule as the
            // overload above.
            IDataReader idr = SqliteHelper.ExecuteIDataReader(connection, CommandType.Text, strSql);
            return idr;
        }


        /// <summary>
        /// 获得dataset,源码已经修改
        /// </summary>
        /// <param name="connection">连接</param>
        /// <param name="strwhere">条件</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string connection, string TableName, string strwhere)
        {
            // Goes through the parameterless ExecuteDataset, so a bare file path is accepted as
            // the connection and null comes back when the query fails.
            string sql = "select * from " + TableName;
            if (!String.IsNullOrWhiteSpace(strwhere))
                sql = sql + " where " + strwhere;

            DataSet dt = SqliteHelper.ExecuteDataset(connection, CommandType.Text, sql);
            return dt;
        }

        /// <summary>
        /// 获得dataset,源码已经修改
        /// </summary>
        /// <param name="connection">连接</param> 
        /// <param name="strSql">完整的查询语句</param>
        /// <returns></returns>
        public static DataSet GetDataSet(string connection, string strSql)
        { 
            // Runs strSql as given through the same ExecuteDataset path as the overload above.
            DataSet dt = SqliteHelper.ExecuteDataset(connection, CommandType.Text, strSql);
            return dt;
        }


        #endregion

        /// <summary>
        /// Insert the Specified Object to DataBase
        /// </summary>
        /// <param name="connection">本文档对象连接</param>
        /// <param name="item">本文档对象数据源</param>  
        /// <returns>影响行数</returns>
        public static int Insert<T>(string connection, T item)
        {
            // A null item, or an object that yields no columns, produces no SQL and returns 0.
            // Otherwise the result is the affected-row count, which is 0 on any failure.
            // connection must be a full connection string, since ExecuteNonQuery does not
            // normalise it.
            int val = 0;
            if (item == null)
                return val;

            string str = GetInsertSql<T>(item);

            if (!String.IsNullOrWhiteSpace(str))
                val = ExecuteNonQuery(connection, CommandType.Text, str);


            return val;
        }

        /// <summary>
        /// 修改一个数据对象
        /// </summary>
        /// <param name="connection">本文档对象连接</param>
        /// <param name="item">本文档对象数据源</param> 
        /// <param name="strwhere">条件</param>
        /// <returns>是否成功</returns>
        public static bool Update<T>(string connection, T item, string strwhere)
        {
            // True only when at least one row changed, so a where clause that matches nothing also
            // gives false.
            bool bOk = false;

            string str = GetUpdateSql<T>(item, strwhere);

            if (!String.IsNullOrWhiteSpace(str))
                bOk = ExecuteNonQuery(connection, CommandType.Text, str) > 0 ? true : false;

            return bOk;
        }

        /// <summary>
        /// 删除一个数据对象，如果strwhere为空，则删除对象ID,否则，根据strwhere
        /// </summary>
        /// <param name="connection">本文档对象连接</param>
        /// <param name="item">本文档对象数据源</param> 
        /// <param name="strwhere">条件</param>
        /// <returns>是否成功</returns>
        public static bool Delete<T>(string connection, T item, string strwhere)
        {
            // True only when at least one row was deleted. The statement's target rows are chosen
            // by GetDeleteSql.
            bool bOk = false;

            string str = GetDeleteSql<T>(item, strwhere);

            if (!String.IsNullOrWhiteSpace(str))
                bOk = ExecuteNonQuery(connection, CommandType.Text, str) > 0 ? true : false;

            return bOk;
        }

        /// <summary>
        /// 保存一个对象，如果已经存在，则修改，否则插入
        /// </summary>
        /// <param name="connection">本文档对象连接</param>
        /// <param name="item">本文档对象数据源</param>  
        /// <param name="strwhere">条件</param>
        /// <returns>是否成功</returns> 
        public static bool Save<T>(string connection, T item, string strwhere)
        {
            // GetSaveSql chooses INSERT or UPDATE from the object's id value. True means at least
            // one row changed.
            bool bOk = false;

            string str = GetSaveSql<T>(item, strwhere);

            if (!String.IsNullOrWhiteSpace(str))
                bOk = ExecuteNonQuery(connection, CommandType.Text, str) > 0 ? true : false;

            return bOk;
        }


        /// <summary>
        /// 生成一个查询语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>  
        /// <param name="strwhere">条件</param>
        /// <returns>查询语句</returns>
        public static string GetSeleteSql<T>(T obj, string strwhere)
        {
            // Only builds the text. The table is the runtime type's simple name, so an Order
            // object gives "select * from Order where ...", and a blank condition leaves a
            // trailing space.
            string str = string.Empty;
            if (obj == null)
                return str;

            Type t = obj.GetType();

            str = "select * from " + t.Name + " " + (string.IsNullOrEmpty(strwhere) ? "" : "where " + strwhere);

            return str;
        }


        /// <summary>
        /// 生成一个删除语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>  
        /// <param name="strwhere">条件</param>
        /// <returns>删除语句</returns>
        public static string GetDeleteSql<T>(T obj, string strwhere)
        {
            // The table name goes into {0} after the where clause is added, and string.Format runs
            // over the whole text, strwhere included. The condition therefore must not contain '{'
            // or '}'.
            string str = string.Empty;
            if (obj == null)
                return str;

            Type t = obj.GetType();

            str = "delete from {0}  ";

            if (!String.IsNullOrWhiteSpace(strwhere))
                str = str + " where  " + strwhere;
            else
            {
                // With no condition, the first public instance property named id, in any case,
                // supplies the key: an Order with ID = 7 gives "delete from Order   where  ID=7".
                // If no such property exists, or its value is -1, no where clause is added and the
                // statement covers every row of the table.
                PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                int id = -1;
                foreach (PropertyInfo pinfo in properties)
                {
                    object objValue = pinfo.GetValue(obj, null);

                    if (pinfo.Name.ToLower() == "id")
                    {
                        id = Convert.ToInt32(objValue);
                        break;
                    }
                }
                if (id != -1)
                    str = str + " where  ID=" + id.ToString();

            }


            str = string.Format(str, t.Name);

            return str;
        }

        /// <summary>
        /// 生成一个修改语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>
        /// <param name="strwhere">条件</param>
        /// <returns></returns>
        public static string GetUpdateSql<T>(T obj, string strwhere)
        {
            // Column values come from DataObjectConverter.GetProperties as a name-to-value map.
            // Null becomes '', a value whose text is exactly "null" is written unquoted so the
            // column becomes SQL NULL, and anything else is quoted with single quotes doubled. For
            // Person {ID:5, Name:"O'Neil", Note:null} this gives "update Person set
            // Name='O''Neil',Note=''  where ID=5".
            string str = string.Empty;
            if (obj == null)
                return str;

            Type t = obj.GetType();

            Dictionary<string, object> dic = DataObjectConverter.GetProperties(obj);

            string strsetvalues = string.Empty;
            int id = -1;
            foreach (string key in dic.Keys)
            {
                if (key.ToLower() == "id")
                    id = Convert.ToInt32(dic[key]);
                else
                {
                    if (dic[key] == null)
                        strsetvalues = strsetvalues + key + "='',";
                    else
                    {
                        if (dic[key].ToString() == "null")
                            strsetvalues = strsetvalues + key + "=" + dic[key]?.ToString() + ",";
                        else
                            strsetvalues = strsetvalues + key + "='" + dic[key].ToString().Replace("'", "''") + "',";
                    }
                }
            }

            if (!String.IsNullOrWhiteSpace(strsetvalues))
            {
                strsetvalues = strsetvalues.TrimEnd(',');

                str = "update {0} set {1} {2}";

                string _strwhere = string.Empty;

                // A non-empty strwhere always wins. Otherwise the id value is used, unless it is
                // -1 or there is no id key; then no where clause is added and every row is
                // updated. An object whose only column is id gives an empty string, and nothing
                // runs.
                if (id == -1)
                    _strwhere = (string.IsNullOrEmpty(strwhere) ? "" : " where " + strwhere);
                else
                    _strwhere = (string.IsNullOrEmpty(strwhere) ? " where ID=" + id.ToString() : " where " + strwhere);

                str = string.Format(str, t.Name, strsetvalues, _strwhere);
            }


            return str;
        }


        /// <summary>
        /// 生成一个修改语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>
        /// <param name="dic">字典</param>
        /// <param name="strwhere">条件</param>
        /// <returns></returns>
        public static string GetUpdateSql<T>(T obj, Dictionary<string, object> dic, string strwhere)
        {
            string str = string.Empty;
            if (obj == null)
                return str;

            Type t = obj.GetType();

            string strsetvalues = string.Empty;
            int id = -1;
            // Follows the same value and where rules as the overload above, but the values come
            // from the caller's dic; obj supplies only the table name.
            foreach (string key in dic.Keys)
            {
                if (key.ToLower() == "id")
                    id = Convert.ToInt32(dic[key]);
                else
                {
                    if (dic[key] == null)
                        strsetvalues = strsetvalues + key + "='',";
                    else
                    {
                        if (dic[key].ToString() == "null")
                            strsetvalues = strsetvalues + key + "=" + dic[key]?.ToString() + ",";
                        else
                            strsetvalues = strsetvalues + key + "='" + dic[key].ToString().Replace("'", "''") + "',";
                    }
                }
            }

            if (!String.IsNullOrWhiteSpace(strsetvalues))
            {
                strsetvalues = strsetvalues.TrimEnd(',');

                str = "update {0} set {1} {2}";

                string _strwhere = string.Empty;

                if (id == -1)
                    _strwhere = (string.IsNullOrEmpty(strwhere) ? "" : " where " + strwhere);
                else
                    _strwhere = (string.IsNullOrEmpty(strwhere) ? " where ID=" + id.ToString() : " where " + strwhere);

                str = string.Format(str, t.Name, strsetvalues, _strwhere);
            }


            return str;
        }

        /// <summary>
        /// 生成一个新增语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>  
        /// <returns></returns>
        public static string GetInsertSql<T>(T obj)
        {
            // Every key except id, in any case, becomes a column, and values follow the same rules
            // as GetUpdateSql. Person {ID:0, Name:"A", Note:null} gives "insert into Person
            // (Name,Note)  values ('A','')". If no column remains, the result is an empty string.
            string val = string.Empty;
            if (obj == null)
                return val;

            Type t = obj.GetType();
            Dictionary<string, object> dic = DataObjectConverter.GetProperties(obj);

            string field = string.Empty;
            string fieldvalue = string.Empty;
            foreach (string key in dic.Keys)
            {
                if (key.ToLower() == "id")
                    continue;

                field = field + key + ",";

                if (dic[key] == null)
                    fieldvalue += "'',";
                else
                {
                    if (dic[key].ToString() == "null")
                        fieldvalue = fieldvalue + dic[key] + ",";
                    else
                        fieldvalue = fieldvalue + "'" + dic[key].ToString().Replace("'", "''") + "',";
                }
            }


            if (!string.IsNullOrWhiteSpace(field) && !string.IsNullOrWhiteSpace(fieldvalue))
            {
                field = "(" + field.TrimEnd(',') + ")";
                fieldvalue = "(" + fieldvalue.TrimEnd(',') + ")";
                val = "insert into {0} {1}  values {2}";

                val = string.Format(val, t.Name, field, fieldvalue);

            }

            return val;
        }

        /// <summary>
        /// 生成一个新增语句
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>  
        /// <param name="dic">字典</param>
        /// <returns></returns>
        public static string GetInsertSql<T>(T obj, Dictionary<string, object> dic)
        { 
            // Same as GetInsertSql(obj) but using the caller's dic. GetSaveSql passes the map it
            // has already built, so the properties are read only once.
            string val = string.Empty;
            if (obj == null)
                return val;

            Type t = obj.GetType();
             
            string field = string.Empty;
            string fieldvalue = string.Empty;
            foreach (string key in dic.Keys)
            {
                if (key.ToLower() == "id")
                    continue;

                field = field + key + ",";

                if (dic[key] == null)
                    fieldvalue += "'',";
                else
                {
                    if (dic[key].ToString() == "null")
                        fieldvalue = fieldvalue + dic[key] + ",";
                    else
                        fieldvalue = fieldvalue + "'" + dic[key].ToString().Replace("'", "''") + "',";
                }
            }


            if (!string.IsNullOrWhiteSpace(field) && !string.IsNullOrWhiteSpace(fieldvalue))
            {
                field = "(" + field.TrimEnd(',') + ")";
                fieldvalue = "(" + fieldvalue.TrimEnd(',') + ")";
                val = "insert into {0} {1}  values {2}";

                val = string.Format(val, t.Name, field, fieldvalue);

            }

            return val;
        }

        /// <summary>
        /// 保存一个数据对象
        /// </summary>
        /// <param name="obj">本文档对象数据源</param>
        /// <param name="strwhere">条件</param>
        /// <returns></returns>
        public static string GetSaveSql<T>(T obj, string strwhere)
        {
            string val = string.Empty;
            if (obj == null)
                return val;

            Type t = obj.GetType();

            // Insert is chosen when the id value converts to -1 or is null. Convert.ToInt32(null)
            // gives 0, so it is the null test that catches a null id. Any other id, or no id key
            // at all, leads to an update that follows GetUpdateSql's where rules.
            bool isinsert = false;

            Dictionary<string, object> dic = DataObjectConverter.GetProperties(obj);

            foreach (string key in dic.Keys)
            {
                if (key.ToLower() == "id" && (Convert.ToInt32(dic[key]) == -1 || dic[key] == null))
                {
                    isinsert = true;
                    break;
                }
            }

            if (isinsert)
                val = GetInsertSql<T>(obj, dic);
            else
                val = GetUpdateSql<T>(obj, dic, strwhere);

            return val;
        }
    }
}
