using System;
using System.Data;
using cysavex.Public;
using MySql.Data.MySqlClient;

// Records a log entry as a page would, then prints the row that the job wrote in MariaDB.
class Program
{
    static void Main()
    {
        DataAccess da = new DataAccess();
        da.DB_TYPE = "MYSQL";
        string id = "example-" + DateTime.Now.Ticks;
        da.SaveLoginRecord("C01", "u001", "张三", "订单", "登录", "order1", id);

        DataTable dt = da.GetList("select * from s_log where IP=@IP", new MySqlParameter[] { new MySqlParameter("@IP", id) });
        foreach (DataColumn col in dt.Columns)
        {
            Console.WriteLine(col.ColumnName + ": " + dt.Rows[0][col]);
        }
    }
}
