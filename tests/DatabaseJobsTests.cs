using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using cysavex.Public;
using MySql.Data.MySqlClient;
using Xunit;

// The database jobs on MariaDB, called as a page calls them. Each test makes its own comm.
public class DatabaseJobsTests
{
    private readonly DataAccess da = new DataAccess { DB_TYPE = "MYSQL" };
    private readonly string comm = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

    public DatabaseJobsTests()
    {
        // SaveStreamToFile's folders lie below the working folder, which must hold no dot.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-tests")).FullName);
    }

    private static MySqlParameter[] P(params object[] pairs)
    {
        return Enumerable.Range(0, pairs.Length / 2).Select(i => new MySqlParameter((string)pairs[2 * i], pairs[2 * i + 1])).ToArray();
    }

    private void Exec(string sql, params object[] pairs)
    {
        da.ExeSql(sql, P(new object[] { "@comm", comm }.Concat(pairs).ToArray()));
    }

    private DataTable Rows(string sql, params object[] pairs)
    {
        return da.GetList(sql, P(new object[] { "@comm", comm }.Concat(pairs).ToArray()));
    }

    [Fact]
    public void SaveLoginRecord_writes_one_log_row()
    {
        da.SaveLoginRecord(comm, "u1", "张三", "订单", "登录", "order1", "10.0.0.9");

        DataTable dt = Rows("select * from s_log where COMM=@comm");
        Assert.Single(dt.Rows);
        DataRow r = dt.Rows[0];
        Assert.Equal(new object[] { "u1", "张三", "订单", "登录", "10.0.0.9", "order1" },
            new[] { r["USERID"], r["NAME"], r["MODULENA"], r["GN"], r["IP"], r["QX"] });
        Assert.Equal(r["RQ"], r["asp_time1"]);
        Assert.InRange((DateTime)r["RQ"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }
}
