/*
 * Runs SQL against the database named by the "Connection" connection string, each call opening and
 * disposing its own connection. The parameterised helpers share PrepareCommand, which attaches the
 * parameters and opens the connection, and they clear the parameters afterwards. Query takes only
 * raw text, the bulk copy maps columns by name, and ExecuteSqlTran runs a list of statements in
 * one transaction.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

/// <summary>
/// 数据库访问，连接字符串为web.config中的Connection
/// </summary>
public class SqlHelper
{
    /// <summary>
    /// Read on every call; a missing "Connection" entry makes the indexer return null and this
    /// getter throw NullReferenceException.
    /// </summary>
    private static string connectionString
    {
        get { return ConfigurationManager.ConnectionStrings["Connection"].ConnectionString; }
    }

    public static DataTable Query(string SQLString)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        using (SqlDataAdapter da = new SqlDataAdapter(SQLString, connection))
        {
            DataTable dt = new DataTable();
            // Fill opens the closed connection itself and closes it again when done.
            da.Fill(dt);
            return dt;
        }
    }

    /// <summary>第一行，没有时为null</summary>
    public static DataRow QueryRow(string SQLString, params SqlParameter[] cmdParms)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
        {
            DataTable dt = new DataTable();
            da.Fill(dt);
            // Clearing detaches the caller's SqlParameter objects, which may belong to only one
            // command's collection at a time, so they can be reused.
            cmd.Parameters.Clear();
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
    }

    /// <summary>执行SQL语句，返回影响的记录数</summary>
    public static int ExecuteSql(string SQLString, params SqlParameter[] cmdParms)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
        {
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return rows;
        }
    }

    /// <summary>第一行第一列的值，没有或为DBNull时为null</summary>
    public static object GetSingle(string SQLString, params SqlParameter[] cmdParms)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        using (SqlCommand cmd = PrepareCommand(connection, SQLString, cmdParms))
        {
            object obj = cmd.ExecuteScalar();
            cmd.Parameters.Clear();
            // ExecuteScalar gives null when no row comes back and DBNull.Value for a SQL NULL;
            // both become null here.
            return (obj == null || obj == DBNull.Value) ? null : obj;
        }
    }

    /// <summary>批量写入，按列名对应</summary>
    public static void SqlBulkCopyByDatatable(string TableName, DataTable dt)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        using (SqlBulkCopy bulk = new SqlBulkCopy(connection))
        {
            connection.Open();
            bulk.DestinationTableName = TableName;
            // Mapping by name lets the DataTable's column order differ from the table's, but every
            // DataTable column must exist in the destination.
            foreach (DataColumn col in dt.Columns)
                bulk.ColumnMappings.Add(col.ColumnName, col.ColumnName);
            bulk.WriteToServer(dt);
        }
    }

    /// <summary>在一个事务中执行多条SQL语句，出错时回滚并抛出</summary>
    public static void ExecuteSqlTran(ArrayList SQLStringList)
    {
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
            connection.Open();
            SqlTransaction tx = connection.BeginTransaction();
            try
            {
                // Each item runs via ToString, in list order, in the same transaction; nothing is
                // committed until all succeed.
                foreach (object sql in SQLStringList)
                {
                    using (SqlCommand cmd = new SqlCommand(sql.ToString(), connection, tx))
                        cmd.ExecuteNonQuery();
                }
                tx.Commit();
            }
            catch
            {
                tx.Rollback();
                throw;
            }
        }
    }

    private static SqlCommand PrepareCommand(SqlConnection connection, string SQLString, SqlParameter[] cmdParms)
    {
        SqlCommand cmd = new SqlCommand(SQLString, connection);
        if (cmdParms != null)
            cmd.Parameters.AddRange(cmdParms);
        // Opened here, so callers need not open it; the caller's using block owns and closes the
        // connection.
        connection.Open();
        return cmd;
    }
}
