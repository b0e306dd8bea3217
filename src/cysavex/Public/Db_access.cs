/*
 * Runs SQL against two databases, MySQL and SQL Server, through one partial class: the plain
 * methods use the mysqlcon connection string and the ones ending in 2 use sqlcon. Each call builds
 * a new connection, runs one parameterized command and disposes the connection before returning,
 * so no connection is shared between calls. The GET_ helpers assemble a select from the field,
 * table and where text they are given, run it through GetList or GetList2, and reduce the result
 * to its first cell through FirstValue. An empty result or a database null therefore comes back as
 * an empty string, or as 0 from the sum helpers. Two date helpers compute the bounds of a month.
 */
using System;
using System.Configuration;
using System.Data;
using Microsoft.Data.SqlClient;  //sql server用此
using MySql.Data.MySqlClient;//MySql server用此

namespace cysavex.Public
{
    /// <summary>
    /// 数据访问：连接串取自宿主的配置文件（Web.config / App.config）的 connectionStrings，
    /// 名称为 mysqlcon 和 sqlcon。where 中的 @名称 由 parameters 传值。
    /// </summary>
    public partial class DataAccess
    {
        // SqlServer 连接（未打开，由调用者打开并释放）
        public SqlConnection getSqlCon()
        {
            // ConnectionStrings gives null for a name that is not configured, so a missing sqlcon
            // entry ends in a NullReferenceException here, not in a connection error.
            return new SqlConnection(ConfigurationManager.ConnectionStrings["sqlcon"].ConnectionString);
        }

        // MySql 连接（未打开）
        public MySqlConnection getMySqlCon()
        {
            return new MySqlConnection(ConfigurationManager.ConnectionStrings["mysqlcon"].ConnectionString);
        }

        // 执行 MySql 语句，返回受影响行数
        public int ExeSql(string strSql, MySqlParameter[] parameters)
        {
            using (MySqlConnection conn = getMySqlCon())
            using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
            {
                // The parameter array must not be null, so a statement without parameters is given
                // an empty array.
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                // Both using blocks dispose the command and the connection when this returns or
                // throws, so no connection stays open after the call.
                return cmd.ExecuteNonQuery();
            }
        }

        // 执行 SqlServer 语句，返回受影响行数
        public int ExeSql2(string strSql, SqlParameter[] parameters)
        {
            using (SqlConnection conn = getSqlCon())
            using (SqlCommand cmd = new SqlCommand(strSql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        // MySql 查询，返回数据表
        public DataTable GetList(string strSql, MySqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection conn = getMySqlCon())
            using (MySqlCommand cmd = new MySqlCommand(strSql, conn))
            using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
            {
                cmd.Parameters.AddRange(parameters);
                // Fill opens the closed connection itself and closes it again afterwards, so no
                // Open call is needed. The table's columns follow the columns of the result set.
                da.Fill(dt);
            }
            return dt;
        }

        // SqlServer 查询，返回数据表
        public DataTable GetList2(string strSql, SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlConnection conn = getSqlCon())
            using (SqlCommand cmd = new SqlCommand(strSql, conn))
            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
            {
                cmd.Parameters.AddRange(parameters);
                da.Fill(dt);
            }
            return dt;
        }

        // 第一行的值（无记录或为空时返回 ""）
        private string FirstValue(DataTable dt)
        {
            // The DBNull test matters for aggregates: sum, min or max over zero matching rows
            // still return one row holding null, and that row gives "" just as an empty result
            // does.
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value) return "";
            return dt.Rows[0][0].ToString();
        }

        // 取第一条记录的字段值，无记录时返回 ""
        public string GET_STR(string field, string table, string where, MySqlParameter[] parameters)
        {
            // The field, table and where arguments are joined into the SQL text as given, and only
            // the @names in where are bound to values. For example, field "name", table "users"
            // and where "id=@id" give select name from users where id=@id limit 1.
            return FirstValue(GetList("select " + field + " from " + table + " where " + where + " limit 1", parameters));
        }

        public string GET_STR2(string field, string table, string where, SqlParameter[] parameters)
        {
            // SQL Server has no limit clause, so top 1 after select gives the same first-row
            // result.
            return FirstValue(GetList2("select top 1 " + field + " from " + table + " where " + where, parameters));
        }

        // 合计，无记录时返回 0
        public double GET_SUM(string field, string table, string where, MySqlParameter[] parameters)
        {
            string sum = FirstValue(GetList("select sum(" + field + ") from " + table + " where " + where, parameters));
            return sum == "" ? 0 : Convert.ToDouble(sum);
        }

        public double GET_SUM2(string field, string table, string where, SqlParameter[] parameters)
        {
            string sum = FirstValue(GetList2("select sum(" + field + ") from " + table + " where " + where, parameters));
            return sum == "" ? 0 : Convert.ToDouble(sum);
        }

        // 最小值，无记录时返回 ""
        public string GET_MIN(string field, string table, string where, MySqlParameter[] parameters)
        {
            return FirstValue(GetList("select min(" + field + ") from " + table + " where " + where, parameters));
        }

        public string GET_MIN2(string field, string table, string where, SqlParameter[] parameters)
        {
            return FirstValue(GetList2("select min(" + field + ") from " + table + " where " + where, parameters));
        }

        // 最大值，无记录时返回 ""
        public string GET_BIG2(string field, string table, string where, SqlParameter[] parameters)
        {
            return FirstValue(GetList2("select max(" + field + ") from " + table + " where " + where, parameters));
        }

        // 当月第一天
        public DateTime FirstDayOfMonth(DateTime datetime)
        {
            // Subtracting Day - 1 days from the date part always lands on day 1: the 17th at 15:00
            // minus 16 days gives the 1st at midnight.
            return datetime.Date.AddDays(1 - datetime.Day);
        }

        // 当月最后一天
        public DateTime LastDayOfMonth(DateTime datetime)
        {
            // Moving to the first of the next month and stepping back one day covers months of 28
            // to 31 days. For example, any day in February of a leap year gives the 29th at
            // midnight.
            return FirstDayOfMonth(datetime).AddMonths(1).AddDays(-1);
        }
    }
}
