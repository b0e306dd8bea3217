/*
 * Runs the DataAccess database jobs against a live MySQL-protocol database with the same ExeSql
 * and GetList calls a page makes. Each test gets its own random comm code, a T followed by 12 hex
 * characters, and every row it inserts or reads is keyed on that code. Tests and runs therefore do
 * not see each other's rows, and nothing is deleted afterwards. The helpers P, Exec and Rows turn
 * name/value pairs into MySqlParameter arrays and always put @comm first. The stock tests seed inh
 * and outh and check kucun, the progress tests seed the order tables and check order_jd, and the
 * upload tests check both the saved files and the rows they stamp.
 */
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
    /// <summary>
    /// xUnit creates a new instance for every test, so each test has its own comm. Twelve hex
    /// characters of a fresh GUID make a clash between runs unlikely.
    /// </summary>
    private readonly string comm = "T" + Guid.NewGuid().ToString("N").Substring(0, 12);

    public DatabaseJobsTests()
    {
        // SaveStreamToFile's folders lie below the working folder, which must hold no dot.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "backend-tests")).FullName);
    }

    private static MySqlParameter[] P(params object[] pairs)
    {
        // The pairs alternate name and value, so P("@a", 1, "@b", 2) gives two parameters. An odd
        // trailing item is dropped by the integer division.
        return Enumerable.Range(0, pairs.Length / 2).Select(i => new MySqlParameter((string)pairs[2 * i], pairs[2 * i + 1])).ToArray();
    }

    private void Exec(string sql, params object[] pairs)
    {
        // @comm is prepended so every statement can refer to it. The affected-row count is
        // ignored.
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
        // RQ and asp_time1 must hold the same timestamp, and that time must be within a minute of
        // now.
        Assert.Equal(r["RQ"], r["asp_time1"]);
        Assert.InRange((DateTime)r["RQ"], DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    private void AddStock(string table, string dateColumn, decimal sl, decimal ddwsl, DateTime date, string qr = "Y", string cancel = "")
    {
        // Every row uses the same ckdm, wzdm, lot_no, color and siz as the key the tests pass to
        // the jobs. Only inh rows also get bz 首批, which the inbound test expects to reach kucun.
        Exec("insert into " + table + "(comm,ckdm,wzdm,lot_no,color,siz,sl,ddwsl," + dateColumn + ",qr,asp_cancel" + (table == "inh" ? ",bz" : "") +
            ") values (@comm,'CK','WZ','L1','红','M',@sl,@ddwsl,@date,@qr,@cancel" + (table == "inh" ? ",'首批'" : "") + ")",
            "@sl", sl, "@ddwsl", ddwsl, "@date", date, "@qr", qr, "@cancel", cancel);
    }

    private DataTable Kucun()
    {
        return Rows("select rkl,rkl2,ckl,ckl2,yl,yl2,bz from kucun where comm=@comm");
    }

    private static void AssertStock(DataTable dt, decimal rkl, decimal rkl2, decimal ckl, decimal ckl2)
    {
        Assert.Single(dt.Rows);
        DataRow r = dt.Rows[0];
        // yl and yl2 are expected to be the balance, inbound minus outbound, so rkl 10 and ckl 4
        // give yl 6. All values are compared as decimals, so the column types do not matter.
        Assert.Equal(new[] { rkl, rkl2, ckl, ckl2, rkl - ckl, rkl2 - ckl2 },
            new[] { r["rkl"], r["rkl2"], r["ckl"], r["ckl2"], r["yl"], r["yl2"] }.Select(Convert.ToDecimal).ToArray());
    }

    [Fact]
    public void In_ToWarehouse_sums_this_months_confirmed_rows_inserting_then_updating_kucun()
    {
        // The day before the first of this month is always in the previous month, so that row must
        // be left out of the sum.
        DateTime lastMonth = da.FirstDayOfMonth(DateTime.Now).AddDays(-1);
        // Only the first two rows may count, giving 10 + 5 = 15 and 1 + 0.5 = 1.5. The rows from
        // last month, the unconfirmed row (qr N) and the cancelled row (asp_cancel Y) are
        // excluded.
        AddStock("inh", "in_date", 10, 1, DateTime.Now);
        AddStock("inh", "in_date", 5, 0.5m, DateTime.Now);
        AddStock("inh", "in_date", 100, 100, lastMonth);
        AddStock("inh", "in_date", 200, 200, DateTime.Now, qr: "N");
        AddStock("inh", "in_date", 400, 400, DateTime.Now, cancel: "Y");

        da.In_ToWarehouse(comm, "CK", "WZ", "L1", "红", "M");
        AssertStock(Kucun(), 15, 1.5m, 0, 0);
        Assert.Equal("首批", Kucun().Rows[0]["bz"]);

        // A second run must update the existing kucun row to the same totals, without adding a row
        // or adding the sums a second time.
        da.In_ToWarehouse(comm, "CK", "WZ", "L1", "红", "M");
        AssertStock(Kucun(), 15, 1.5m, 0, 0);
    }

    [Fact]
    public void Out_ToWarehouse_sums_outbound_rows_and_keeps_the_balance()
    {
        // Only the confirmed row of 4 / 0.4 counts, and the qr N row of 50 is excluded.
        AddStock("outh", "out_date", 4, 0.4m, DateTime.Now);
        AddStock("outh", "out_date", 50, 50, DateTime.Now, qr: "N");

        da.Out_ToWarehouse(comm, "CK", "WZ", "L1", "红", "M");
        AssertStock(Kucun(), 0, 0, 4, 0.4m);

        // The later inbound run fills rkl but keeps ckl, so each job updates only its own columns
        // of the single row. The expected balances are 10 - 4 = 6 and 1 - 0.4 = 0.6.
        AddStock("inh", "in_date", 10, 1, DateTime.Now);
        da.In_ToWarehouse(comm, "CK", "WZ", "L1", "红", "M");
        AssertStock(Kucun(), 10, 1, 4, 0.4m);
    }

    private void AddOrder(string od_no, DateTime jh_date, string ja = "T")
    {
        // od_date is ten days ago at 08:00. ja defaults to T, the only value the progress tests
        // expect the job to act on.
        Exec("insert into order_bt(comm,od_no,khdm,od_date,jh_date,ja,asp_cancel) values (@comm,@od_no,'K1',@od_date,@jh_date,@ja,'')",
            "@od_no", od_no, "@od_date", DateTime.Today.AddDays(-10).AddHours(8), "@jh_date", jh_date, "@ja", ja);
    }

    private DataRow Progress(string od_no)
    {
        return Rows("select * from order_jd where comm=@comm and od_no=@od_no", "@od_no", od_no).Rows[0];
    }

    [Fact]
    public void od_jd_fills_the_progress_row_from_the_orders_tables()
    {
        // A delivery date three days ahead is expected to give lx B. The theory below covers the
        // other bands.
        AddOrder("OD1", DateTime.Today.AddDays(3));
        Exec("insert into order_jd(comm,od_no) values (@comm,'OD1')");
        Exec("insert into order_bs(comm,od_no,qty,qty2) values (@comm,'OD1',60,120.456)");
        Exec("insert into tmp_odml(comm,od_no,rksl,ycsl,ybsl) values (@comm,'OD1',130,7,8)");
        // Of the two outbound rows only the 45 counts, because the 1000 row is cancelled. The test
        // then expects jh_qty 45, qh_qty 60 - 45 = 15 and wgl 45 / 60 = 75%.
        Exec("insert into outh(comm,od_no,sl,bz1,qr,asp_cancel,out_date) values (@comm,'OD1',45,'销售出库','Y','',@d),(@comm,'OD1',1000,'销售出库','Y','Y',@d)",
            "@d", DateTime.Today.AddDays(1));
        // The porder date, 13 days ago at 03:00, lies 3 days and 5 hours before the order date,
        // which the test expects as cgys 77时. The -3 row is expected as tb_qty.
        Exec("insert into porder(comm,od_no2,sl,od_date) values (@comm,'OD1',-3,@d),(@comm,'OD1',50,@d)", "@d", DateTime.Today.AddDays(-13).AddHours(3));
        Exec("insert into ccrw_dy(comm,od_no,sl) values (@comm,'OD1',60)");
        // The test expects scx to show this time in yy-MM-dd HH:mm form.
        Exec("insert into scpc(comm,od_no,sc_date,scx) values (@comm,'OD1',@d,'L1')", "@d", new DateTime(2026, 3, 9, 14, 5, 0));
        Exec("insert into scjl(comm,od_no,gxmc,gxsm,sl) values (@comm,'OD1','剪线','',50),(@comm,'OD1','大烫','',40),(@comm,'OD1','尾查','',30)," +
            "(@comm,'OD1','总查','',20),(@comm,'OD1','包装','',10),(@comm,'OD1','包装质检','',5),(@comm,'OD1','入库','下发成品',3)");
        Exec("insert into cpfpmx(comm,od_no,sl) values (@comm,'OD1',30)");
        Exec("insert into ccrw_mx(comm,od_no,asp_user2) values (@comm,'OD1','Y01')");
        Exec("insert into dm_ywy(comm,dm,mc) values (@comm,'Y01','李四')");

        da.od_jd(comm, "OD1");

        DataRow r = Progress("OD1");
        Assert.Equal(new object[] { "B", "75%", "50", "N", "李四", "77时", DateTime.Today.AddDays(1).ToString("MM-dd"), "26-03-09 14:05", "T" },
            new[] { r["lx"], r["wgl"], r["shl"], r["sfcq"], r["ccz"], r["cgys"], r["chrq"], r["scx"], r["ja"] });
        // db_qty is expected as qty2 120.456 rounded to 120.46, and qb_qty as that minus sb_qty
        // 130, which is -9.54. The scjl steps fill jx, dt, wc, zc, bz and zj in order, and the 入库
        // row marked 下发成品 fills qtwc_qty.
        Assert.Equal(new[] { 60, 120.46, 130, -3, -9.54, 45, 15, 7, 60, 8, 50, 40, 30, 20, 10, 5, 30, 3 },
            new[] { "od_qty", "db_qty", "sb_qty", "tb_qty", "qb_qty", "jh_qty", "qh_qty", "cb_qty", "sc_qty", "ss_qty",
                "jx_qty", "dt_qty", "wc_qty", "zc_qty", "bz_qty", "zj_qty", "sh_qty", "qtwc_qty" }.Select(c => Convert.ToDouble(r[c])).ToArray());
    }

    /// <summary>
    /// Seven days out leaves lx empty, six days gives C and two days gives A, so the band limits
    /// lie between these day counts. With no detail rows, wgl is expected to be "0" and shl and
    /// sfcq to stay empty.
    /// </summary>
    [Theory]
    [InlineData(7, "")]
    [InlineData(6, "C")]
    [InlineData(2, "A")]
    public void od_jd_bands_lx_by_the_delivery_date(int days, string lx)
    {
        AddOrder("OD2", DateTime.Today.AddDays(days));
        Exec("insert into order_jd(comm,od_no) values (@comm,'OD2')");

        da.od_jd(comm, "OD2");

        DataRow r = Progress("OD2");
        Assert.Equal(new object[] { lx, "0", "", "" }, new[] { r["lx"], r["wgl"], r["shl"], r["sfcq"] });
    }

    [Fact]
    public void od_jd_leaves_alone_an_order_without_order_jd_row_or_not_ja_T()
    {
        // OD3 has no order_jd row, and the job must not create one.
        AddOrder("OD3", DateTime.Today);
        da.od_jd(comm, "OD3");
        Assert.Empty(Rows("select * from order_jd where comm=@comm").Rows);

        // With ja F the existing order_jd row must stay untouched, so lx keeps its empty column
        // default.
        AddOrder("OD4", DateTime.Today, ja: "F");
        Exec("insert into order_jd(comm,od_no) values (@comm,'OD4')");
        da.od_jd(comm, "OD4");
        Assert.Equal("", Progress("OD4")["lx"]);
    }

    // SaveStreamToFile writes below the working folder, where MONO_IOMAP=all maps its Windows paths.
    private static string Folder(string name)
    {
        // Builds the folder below the working folder that corresponds to the job's D: path for the
        // given subfolder, and creates it if it is absent.
        string dir = Path.Combine(Environment.CurrentDirectory, "D:", "GARRILIX_WEB2016", "jalvoro", "pict", name);
        Directory.CreateDirectory(dir);
        return dir;
    }

    private static MemoryStream Upload(string text)
    {
        return new MemoryStream(Encoding.UTF8.GetBytes(text));
    }

    [Fact]
    public void SaveStreamToFile_saves_a_video_and_stamps_its_video_time()
    {
        // The _3 in the file name is expected to select video_time3 of the order1 row whose id is
        // comm. The other eight video_time columns must stay empty.
        string name = comm + "_3.mp4";
        string dir = Folder("bf_video");
        Exec("insert into order1(id) values (@comm)");

        da.SaveStreamToFile(Upload("video"), name, comm, comm, "", "BF-VIDEO", "u1");

        Assert.Equal("video", File.ReadAllText(Path.Combine(dir, name)));
        DataRow r = Rows("select * from order1 where id=@comm").Rows[0];
        Assert.Equal(DateTime.Now.Date, Convert.ToDateTime(r["video_time3"]).Date);
        Assert.Equal(8, Enumerable.Range(1, 9).Count(i => (string)r["video_time" + i] == ""));
    }

    [Fact]
    public void SaveStreamToFile_stamps_the_signature_row_qm_or_qs()
    {
        string dir = Folder("bf_hyqm");
        Exec("insert into dm_ddfp(comm,hybh) values (@comm,'H1'),(@comm,'H2')");

        // A name ending in jia is expected to set qm and qm_date, and one ending in yi to set
        // qsqm, qs_date, qscg 1 and asp_user3. Each change goes to the dm_ddfp row whose hybh is
        // the third argument.
        da.SaveStreamToFile(Upload("qm"), "H1jia.png", "H1", comm, "", "BF-hyqm", "u1");
        da.SaveStreamToFile(Upload("qs"), "H2yi.png", "H2", comm, "", "BF-hyqm", "u2");

        Assert.Equal("qm", File.ReadAllText(Path.Combine(dir, "H1jia.png")));
        DataTable dt = Rows("select qm,qm_date<>'' as qm_set,qsqm,qs_date<>'' as qs_set,qscg,asp_user3 from dm_ddfp where comm=@comm order by hybh");
        // MySQL returns the <> comparisons as 64-bit integers, so they are converted to int before
        // the comparison with 1 and 0.
        Assert.Equal(new object[] { "u1", 1, "", 0, "0", "" }, dt.Rows[0].ItemArray.Select(v => v is long l ? (int)l : v).ToArray());
        Assert.Equal(new object[] { "", 0, "u2", 1, "1", "u2" }, dt.Rows[1].ItemArray.Select(v => v is long l ? (int)l : v).ToArray());
    }

    [Fact]
    public void SaveStreamToFile_refuses_an_escaping_name_and_ignores_an_empty_stream()
    {
        string dir = Folder("bf_video");
        Exec("insert into order1(id) values (@comm)");
        string outside = Path.Combine(dir, "..", comm + "_1.mp4");

        // A name that climbs out of the folder with ..\ must throw ArgumentException and write
        // nothing. An empty upload must write no file and stamp neither video_time1 nor
        // video_time2.
        Assert.Throws<ArgumentException>(() => da.SaveStreamToFile(Upload("x"), "..\\" + comm + "_1.mp4", comm, comm, "", "BF-VIDEO", "u1"));
        da.SaveStreamToFile(new MemoryStream(), comm + "_2.mp4", comm, comm, "", "BF-VIDEO", "u1");

        Assert.False(File.Exists(outside));
        Assert.False(File.Exists(Path.Combine(dir, comm + "_2.mp4")));
        Assert.Empty(Rows("select * from order1 where id=@comm and concat(video_time1,video_time2)<>''").Rows);
    }
}
