/*
 * Reads and writes the business database and moves files between local disk, an FTP folder and
 * HTTP URLs. Every database routine picks between two paths on DB_TYPE: "MYSQL" goes through
 * GetList, ExeSql and the GET_* helpers with MySqlParameter arrays, and anything else goes through
 * the matching "2" helpers with SqlParameter arrays. The two builders at the end turn flat
 * name/value arrays into those parameter arrays. The stock routines rebuild a kucun row from a
 * month's confirmed inh or outh lines. od_jd rebuilds an order's order_jd progress row from many
 * aggregate lookups.
 */
using Microsoft.Data.SqlClient;
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Management;
using System.IO;
using System.Web.SessionState;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Mail;
using TencentCloud;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using System.Drawing;
using System.IO.Compression;

namespace cysavex.Public
{
public partial class DataAccess
{
    // 删除FTP图片
    public void FTP_Delete(string fileName)
    {
        // Any failure, including a missing remote file or a refused login, is caught and ignored,
        // so the caller gets no signal either way.
        try
        {
            // The remote path is the FtpRoot app setting with fileName appended directly, so
            // fileName is relative to that folder. The fallback is used only when the setting is
            // absent.
            string strFtp = (System.Configuration.ConfigurationManager.AppSettings["FtpRoot"] ?? "ftp://203.0.113.10/jalvoro/pict/") + fileName;
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(new Uri(strFtp));
            req.Credentials = new NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["FtpUser"], System.Configuration.ConfigurationManager.AppSettings["FtpPassword"]);
            // KeepAlive false closes the control connection after this one command rather than
            // leaving it open for reuse.
            req.KeepAlive = false;
            req.Method = WebRequestMethods.Ftp.DeleteFile;
            FtpWebResponse response = (FtpWebResponse)req.GetResponse();
            Stream datastream = response.GetResponseStream();
            StreamReader sr = new StreamReader(datastream);
            // The response body is read to the end before the reader, stream and response are
            // closed in that order.
            sr.ReadToEnd();
            sr.Close();
            datastream.Close();
            response.Close();
        }
        catch (Exception) { }
    }
    //系统根目录删除文件

    public void file_Delete(string fileName)
    {
        // Any exception from File.Delete, such as a bad path or an access error, is swallowed. For
        // a file that does not exist, File.Delete itself does not throw.
        try
        {
            System.IO.File.Delete(fileName);
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Writes one s_log row. The ID argument is stored in the IP column and table_na in the QX
    /// column.
    /// </summary>
    public void SaveLoginRecord(string COMM, string USERID, string NAME,string MODULENA, string GN, string table_na, string ID)
    {
        // Both parameter sets are built on every call even though only the one matching DB_TYPE is
        // used.
        MySqlParameter[] parameters = {
                             new MySqlParameter("@COMM", COMM ),
                            new MySqlParameter("@USERID", USERID ),
                            new MySqlParameter("@NAME", NAME ),
                            new MySqlParameter("@MODULENA", MODULENA ),
                             new MySqlParameter("@GN", GN ),
                            new MySqlParameter("@RQ", DateTime.Now  ),
                            new MySqlParameter("@IP", ID    ),
                            new MySqlParameter("@QX", table_na    )
                };

        SqlParameter[] parameters2 = {
                             new SqlParameter("@COMM", COMM ),
                            new SqlParameter("@USERID", USERID ),
                            new SqlParameter("@NAME", NAME ),
                            new SqlParameter("@MODULENA", MODULENA ),
                             new SqlParameter("@GN", GN ),
                            new SqlParameter("@RQ", DateTime.Now  ),
                            new SqlParameter("@IP", ID    ),
                            new SqlParameter("@QX", table_na    )
                };
        // @RQ appears twice, so RQ and asp_time1 get the same timestamp taken when the parameters
        // were built.
        string strSql = @"insert into s_log (COMM,USERID,NAME,RQ,MODULENA,GN,IP,QX,asp_time1) values (@COMM,@USERID,@NAME,@RQ,@MODULENA,@GN,@IP,@QX,@RQ)";
        // The MySQL path runs only when DB_TYPE is exactly "MYSQL". Any other value, including
        // null, takes the SQL Server path.
        if (DB_TYPE == "MYSQL")
        {
            ExeSql(strSql, parameters);
        }
        else
        {
            ExeSql2(strSql, parameters2);
        }
    }


    /// <summary>
    /// Recomputes the inbound totals of one kucun row, keyed by company, warehouse, item, lot,
    /// color and size. It sets them to this month's confirmed inh sums rather than adding to the
    /// stored value, then refreshes the balance.
    /// </summary>
    public void In_ToWarehouse(string comm, string ckdm, string wzdm, string lot_no, string color, string size)
    {
        //入库
        try
        {
            string strSql = "";
            string kucun_comm = "";
            string qty1 = "0";
            string qty2 = "0";

            // Alternating name/value pairs shared by every statement below. They are turned into
            // provider parameters by MySqlParams or SqlParams.
            object[] keys = { "@comm", comm, "@ckdm", ckdm, "@wzdm", wzdm, "@lot_no", lot_no, "@color", color, "@siz", size };
            string strWhere = "comm=@comm and ckdm=@ckdm and wzdm=@wzdm and lot_no=@lot_no and color=@color and siz=@siz";
            string date1 = FirstDayOfMonth(DateTime.Now).ToString("yyyy-MM-dd");
            // date1 is the first day of the current month and date2 the day after its last day.
            // With in_date>=date1 and in_date<date2 this gives a half-open range that covers the
            // whole month, including any time of day on the last day.
            string date2 = LastDayOfMonth(DateTime.Now).AddDays(1).ToString("yyyy-MM-dd");

            // 生成SQL查询语句
            strSql = "SELECT Sum(inh.sl) AS qty1, Sum(inh.ddwsl) AS qty2, Max(inh.bz) AS bz2 FROM inh WHERE " + strWhere + " and in_date>=@date1 and in_date<@date2 and qr='Y' and asp_cancel<>'Y'";

            // 执行查询
            DataTable dt = null;
            if (DB_TYPE == "MYSQL")
            {
                dt = GetList(strSql, MySqlParams(keys, "@date1", date1, "@date2", date2));
            }
            else
            {
                dt = GetList2(strSql, SqlParams(keys, "@date1", date1, "@date2", date2));
            }

            // 更新库存
            if (dt.Rows.Count > 0)
            {
                // An aggregate with no GROUP BY returns one row even when nothing matches. In that
                // case the sums are NULL, and ToString on DBNull gives "", which the checks below
                // turn into "0".
                qty1 = dt.Rows[0]["qty1"].ToString();
                qty2 = dt.Rows[0]["qty2"].ToString();
            }

            // 确保值不为空
            if (qty1 == "")
            {
                qty1 = "0";
            }
            if (qty2 == "")
            {
                qty2 = "0";
            }

            // 检查库存记录是否存在
            if (DB_TYPE == "MYSQL")
            {
                // The kucun comm value is used only as an existence check. An empty result means
                // no row matches all six key fields.
                kucun_comm = GET_STR("comm", "kucun", strWhere, MySqlParams(keys));
            }
            else
            {
                kucun_comm = GET_STR2("comm", "kucun", strWhere, SqlParams(keys));
            }
            // 插入或更新库存记录
            object[] values;
            if (kucun_comm == "")
            {
                strSql = "insert into kucun(comm, ckdm, wzdm, lot_no, color,siz,rkl,rkl2,bz, asp_user1, asp_time1) values (@comm,@ckdm,@wzdm,@lot_no,@color,@siz,@qty1,@qty2,@bz,'',@time)";
                // dt.Rows[0] is present here because the aggregate query always yields one row.
                // bz2 comes from the maximum inh remark in the month and is "" when there were no
                // lines.
                values = new object[] { "@qty1", qty1, "@qty2", qty2, "@bz", dt.Rows[0]["bz2"].ToString(), "@time", DateTime.Now.ToString() };
            }
            else
            {
                // When the row exists only rkl and rkl2 are replaced. Outbound totals and other
                // columns keep their stored values.
                strSql = "update kucun set rkl=@qty1,rkl2=@qty2 where " + strWhere;
                values = new object[] { "@qty1", qty1, "@qty2", qty2 };
            }
            if (DB_TYPE == "MYSQL")
            {
                ExeSql(strSql, MySqlParams(keys, values));
            }
            else
            {
                ExeSql2(strSql, SqlParams(keys, values));
            }

            // 结余量更新
            strSql = "update kucun set yl=kucun.rkl-kucun.ckl,yl2=kucun.rkl2-kucun.ckl2 where " + strWhere;

            if (DB_TYPE == "MYSQL")
            {
                ExeSql(strSql, MySqlParams(keys));
            }
            else
            {
                ExeSql2(strSql, SqlParams(keys));
            }
        }
        catch (Exception)
        {
            // The rethrow passes any database error to the caller unchanged. Earlier statements
            // that already ran are not rolled back here.
            throw;
        }
    }

    /// <summary>
    /// The outbound twin of In_ToWarehouse. It replaces ckl and ckl2 with this month's confirmed,
    /// non-cancelled outh sums for the same six-field key, then recomputes yl and yl2.
    /// </summary>
    public void Out_ToWarehouse(string comm, string ckdm, string wzdm, string lot_no, string color, string size)
    {
        //出库
        try
        {
            string strSql = "";
            string kucun_comm = "";
            string qty1 = "0";
            string qty2 = "0";

            object[] keys = { "@comm", comm, "@ckdm", ckdm, "@wzdm", wzdm, "@lot_no", lot_no, "@color", color, "@siz", size };
            string strWhere = "comm=@comm and ckdm=@ckdm and wzdm=@wzdm and lot_no=@lot_no and color=@color and siz=@siz";
            string date1 = FirstDayOfMonth(DateTime.Now).ToString("yyyy-MM-dd");
            string date2 = LastDayOfMonth(DateTime.Now).AddDays(1).ToString("yyyy-MM-dd");

            // 生成SQL查询语句
            strSql = "SELECT Sum(outh.sl) AS qty1, Sum(outh.ddwsl) AS qty2 FROM outh WHERE " + strWhere + " and out_date>=@date1 and out_date<@date2 and qr='Y' and asp_cancel<>'Y'";

            // 执行查询
            DataTable dt = null;
            if (DB_TYPE == "MYSQL")
            {
                dt = GetList(strSql, MySqlParams(keys, "@date1", date1, "@date2", date2));
            }
            else
            {
                dt = GetList2(strSql, SqlParams(keys, "@date1", date1, "@date2", date2));
            }

            // 更新库存
            if (dt.Rows.Count > 0)
            {
                qty1 = dt.Rows[0]["qty1"].ToString();
                qty2 = dt.Rows[0]["qty2"].ToString();
            }

            // 确保值不为空
            if (qty1 == "")
            {
                qty1 = "0";
            }
            if (qty2 == "")
            {
                qty2 = "0";
            }

            // 检查库存记录是否存在
            if (DB_TYPE == "MYSQL")
            {
                kucun_comm = GET_STR("comm", "kucun", strWhere, MySqlParams(keys));
            }
            else
            {
                kucun_comm = GET_STR2("comm", "kucun", strWhere, SqlParams(keys));
            }

            // 插入或更新库存记录
            object[] values;
            if (kucun_comm == "")
            {
                // A kucun row created here starts with only outbound quantities. Its inbound
                // columns take their database defaults, so the balance below depends on those
                // defaults.
                strSql = "insert into kucun(comm, ckdm, wzdm, lot_no, color,siz,ckl,ckl2, asp_user1, asp_time1) values (@comm,@ckdm,@wzdm,@lot_no,@color,@siz,@qty1,@qty2,'',@time)";
                values = new object[] { "@qty1", qty1, "@qty2", qty2, "@time", DateTime.Now.ToString() };
            }
            else
            {
                strSql = "update kucun set ckl=@qty1,ckl2=@qty2 where " + strWhere;
                values = new object[] { "@qty1", qty1, "@qty2", qty2 };
            }

            if (DB_TYPE == "MYSQL")
            {
                ExeSql(strSql, MySqlParams(keys, values));
            }
            else
            {
                ExeSql2(strSql, SqlParams(keys, values));
            }

            // 结余量更新
            strSql = "update kucun set yl=kucun.rkl-kucun.ckl,yl2=kucun.rkl2-kucun.ckl2 where " + strWhere;

            if (DB_TYPE == "MYSQL")
            {
                ExeSql(strSql, MySqlParams(keys));
            }
            else
            {
                ExeSql2(strSql, SqlParams(keys));
            }
        }
        catch (Exception)
        {
            throw;
        }

    }
    /// <summary>
    /// Refreshes the order_jd row for one order from its order_bt header. It only considers headers
    /// that are not cancelled and whose ja is 'T', and uses only the first header by jh_date then
    /// khdm. The two database paths compute different sets of columns. Both only issue an UPDATE,
    /// so an order with no order_jd row stays without one.
    /// </summary>
    public void od_jd(string Comm,string od_no)
    {
        DataTable dt = null;
        string strSql = "SELECT  order_bt.*  FROM order_bt where comm=@comm and od_no=@od_no and order_bt.asp_cancel<>'Y'  and order_bt.ja='T'  order by jh_date,khdm";
        object[] odKeys = { "@comm", Comm, "@od_no", od_no };
        string od_date = "";
        string jh_date = "";

        //订单进度表更新
        if (DB_TYPE == "MYSQL")
        {
            dt = GetList(strSql, MySqlParams(odKeys));
            if (dt.Rows.Count > 0)
            {
                // The keys come from the fetched header rather than the arguments, so later
                // lookups use the stored comm and od_no values.
                object[] keys = { "@comm", dt.Rows[0]["comm"].ToString(), "@od_no", dt.Rows[0]["od_no"].ToString() };

                // 订货交期摘要
                string lx = "";
                // The checks run from widest to narrowest and each overwrites the last. For a
                // delivery date 3 days away the result is "C" then "B", ending as "B". A past date
                // ends as "A", and a date more than 6 days away leaves lx "".
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(6))
                {
                    lx = "C";
                }
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(4))
                {
                    lx = "B";
                }
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(2))
                {
                    lx = "A";
                }

                // 订单数量
                double od_qty = 0;
                double db_qty = 0;
                strSql = "SELECT  Sum(qty) AS qty,Sum(qty2) AS qty2  FROM order_bs where comm=@comm and od_no=@od_no";
                DataTable dt2 = GetList(strSql, MySqlParams(keys));
                if (dt2.Rows.Count > 0)
                {
                    // qty2 is converted only when the qty sum is present. If qty is empty both
                    // stay 0, and if qty has a value but qty2 is NULL the conversion fails.
                    if (dt2.Rows[0]["qty"].ToString() != "")
                    {
                        od_qty = Convert.ToDouble(dt2.Rows[0]["qty"].ToString());
                        db_qty = Convert.ToDouble(dt2.Rows[0]["qty2"].ToString());
                        // Rounded to 2 decimals before the owed amount below is derived from it.
                        db_qty = Math.Round(db_qty, 2);
                    }
                }
                dt2.Clear();
                jh_date = dt.Rows[0]["jh_date"].ToString();           //交货日期
                od_date = dt.Rows[0]["od_date"].ToString();
                double sb_qty = GET_SUM("rksl", "tmp_odml", "comm=@comm and od_no=@od_no", MySqlParams(keys));        //收布数量
                double jh_qty = GET_SUM("ck_sl", "v_od_ckl", "comm=@comm and od_no=@od_no", MySqlParams(keys));        //交货数量
                double tb_qty = GET_SUM("sl", "porder", "comm=@comm and od_no2=@od_no and sl<0", MySqlParams(keys)); //退布数量
                // The owed amounts are simple differences. For example, db_qty 300.5 and sb_qty
                // 280 give qb_qty "20.5". The result can be negative when more was received or
                // delivered than ordered.
                string qb_qty = (db_qty - sb_qty).ToString();//欠布数量
                string qh_qty = (od_qty - jh_qty).ToString();//欠货数量

                // 出货日期
                string chrq = GET_MIN("out_date", "outh", "comm=@comm and od_no=@od_no and bz1='销售出库'", MySqlParams(keys));
                string chrq2 = chrq;
                if (chrq != "")
                {
                    chrq = Convert.ToDateTime(chrq).ToString("MM-dd");
                }
                double cb_qty = GET_SUM("ycsl", "tmp_odml", "comm=@comm and od_no=@od_no", MySqlParams(keys));        //备货数量
                double sc_qty = GET_SUM("sl", "ccrw_dy", "comm=@comm and od_no=@od_no", MySqlParams(keys));        //生产数量
                string ss_qty = GET_SUM("ybsl", "tmp_odml", "comm=@comm and od_no=@od_no", MySqlParams(keys)).ToString();

                string wgl = "";
                if (sc_qty != 0)
                {
                    // Shipped as a percentage of planned production. For example, jh_qty 45 and
                    // sc_qty 60 give "75%". Convert.ToInt32 rounds halves to even, so 12.5 becomes
                    // 12. The value stays "" when nothing is planned.
                    wgl = Convert.ToInt32(100 * jh_qty / sc_qty).ToString() + "%";
                }

                string cgys = "";
                string sbrq = GET_MIN("od_date", "porder", "comm=@comm and od_no2=@od_no", MySqlParams(keys));
                if (sbrq != "")
                {
                    // Whole hours from the earliest purchase order date to the order date,
                    // truncated toward zero, with a unit suffix. It is negative if the purchase
                    // came after the order.
                    cgys = ((int)Convert.ToDateTime(dt.Rows[0]["od_date"]).Subtract(Convert.ToDateTime(sbrq)).TotalHours).ToString() + "时";
                }

                string scx = GET_MIN("sc_date", "scpc", "comm=@comm and od_no=@od_no and scx is not null", MySqlParams(keys));
                if (scx != "")
                {
                    scx = Convert.ToDateTime(scx).ToString("yy-MM-dd HH:mm");
                }

                // One pass over scjl with a conditional sum per process name. This if() form is
                // MySQL syntax, which is why this query appears only in the MySQL path.
                strSql = "select scjl.comm, scjl.od_no,Sum(if(gxmc= '包装质检',sl,0)) AS zj_sl,Sum(if(gxmc= '包装',sl,0)) AS bz_sl,Sum(if(gxmc= '总查',sl,0)) AS zc_sl,Sum(if(gxmc= '尾查',sl,0)) AS wc_sl,Sum(if(gxmc= '大烫',sl,0)) AS dt_sl,Sum(if(gxmc= '剪线',sl,0)) AS jx_sl,Sum(if(gxsm= '下发成品',sl,0)) AS cfwg_sl FROM scjl where comm=@comm and od_no=@od_no and (gxmc= '包装质检' or gxmc= '包装' or gxmc= '总查' or gxmc= '尾查' or gxmc= '大烫' or gxmc= '剪线' or gxsm= '下发成品')";

                dt2 = GetList(strSql, MySqlParams(keys));
                string jx_sl = "", dt_sl = "", wc_sl = "", zc_sl = "", bz_sl = "", zj_sl = "", cfwg_sl = "";
                // The aggregate always returns a row, so cfwg_sl being "" is used to detect that
                // no scjl line matched. In that case all stage quantities stay "" and become "0"
                // below.
                if (dt2.Rows.Count > 0 && dt2.Rows[0]["cfwg_sl"].ToString() != "")
                {
                jx_sl = dt2.Rows[0]["jx_sl"].ToString();                  //剪线
                dt_sl = dt2.Rows[0]["dt_sl"].ToString();                  //大烫
                wc_sl = dt2.Rows[0]["wc_sl"].ToString();                  //尾查
                zc_sl = dt2.Rows[0]["zc_sl"].ToString();                  //总查
                bz_sl = dt2.Rows[0]["bz_sl"].ToString();                  //包装
                zj_sl = dt2.Rows[0]["zj_sl"].ToString();                  //证检
                cfwg_sl = dt2.Rows[0]["cfwg_sl"].ToString();              //下发成品
                }
                dt2.Clear();

                //完工数量
                double wg_sl = GET_SUM("sl", "cpfpmx", "comm=@comm and od_no=@od_no", MySqlParams(keys));        //完工数量
                string shl = "";
                //完成率
                if (sc_qty != 0)
                {
                    // Completion uses finished quantity rather than shipped. For example, wg_sl 50
                    // and sc_qty 60 give "83", with no percent sign, unlike wgl.
                    shl = Convert.ToInt32(100 * wg_sl / sc_qty).ToString();
                }

                //是否超期
                string sfcq = "";
                if (chrq != "")
                {
                    // Compares against the full first-shipment value. sfcq stays "" when there has
                    // been no sales shipment yet.
                    if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) < Convert.ToDateTime(chrq2))
                    {
                        sfcq = "Y";
                    }
                    else
                    {
                        sfcq = "N";
                    }
                }

                //业务员
                string ywy = GET_STR("asp_user2", "ccrw_mx", "comm=@comm and od_no=@od_no and asp_user2 is not null", MySqlParams(keys));
                // Two-step lookup: first a user code from ccrw_mx, then that code's name in
                // dm_ywy. If no code is found, the second lookup runs with an empty @dm.
                ywy= GET_STR("mc", "dm_ywy", "comm=@comm and dm=@dm", MySqlParams(new object[] { "@comm", dt.Rows[0]["comm"].ToString(), "@dm", ywy }));

                // 确保值不为空
                wgl = wgl == "" ? "0" : wgl;
                qb_qty = qb_qty == "" ? "0" : qb_qty;
                qh_qty = qh_qty == "" ? "0" : qh_qty;
                ss_qty = ss_qty == "" ? "0" : ss_qty;
                jx_sl = jx_sl == "" ? "0" : jx_sl;
                dt_sl = dt_sl == "" ? "0" : dt_sl;
                wc_sl = wc_sl == "" ? "0" : wc_sl;
                zc_sl = zc_sl == "" ? "0" : zc_sl;
                bz_sl = bz_sl == "" ? "0" : bz_sl;
                zj_sl = zj_sl == "" ? "0" : zj_sl;

                strSql = "update order_jd set lx=@lx,chrq=@chrq, ccz=@ccz, scx=@scx ,wgl=@wgl, od_qty=@od_qty,db_qty=@db_qty, sfcq=@sfcq,sb_qty=@sb_qty,tb_qty=@tb_qty, qb_qty=@qb_qty,jh_qty=@jh_qty, qh_qty=@qh_qty,cb_qty=@cb_qty, sc_qty=@sc_qty,ss_qty=@ss_qty, cgys=@cgys,sbrq=@sbrq,jx_qty=@jx_qty,  dt_qty=@dt_qty, wc_qty=@wc_qty,zc_qty=@zc_qty, bz_qty=@bz_qty, zj_qty=@zj_qty ,sh_qty=@sh_qty,shl=@shl,qtwc_qty=@qtwc_qty,asp_cancel=@asp_cancel,ja=@ja where comm=@comm and od_no=@od_no";
                // The values are passed mostly as strings, so the database converts them to the
                // column types. asp_cancel and ja are copied from the header.
                ExeSql(strSql, MySqlParams(keys,
                    "@lx", lx, "@chrq", chrq, "@ccz", ywy, "@scx", scx, "@wgl", wgl,
                    "@od_qty", od_qty.ToString(), "@db_qty", db_qty.ToString(), "@sfcq", sfcq,
                    "@sb_qty", sb_qty.ToString(), "@tb_qty", tb_qty.ToString(), "@qb_qty", qb_qty,
                    "@jh_qty", jh_qty.ToString(), "@qh_qty", qh_qty, "@cb_qty", cb_qty.ToString(),
                    "@sc_qty", sc_qty.ToString(), "@ss_qty", ss_qty, "@cgys", cgys, "@sbrq", sbrq,
                    "@jx_qty", jx_sl, "@dt_qty", dt_sl, "@wc_qty", wc_sl, "@zc_qty", zc_sl,
                    "@bz_qty", bz_sl, "@zj_qty", zj_sl, "@sh_qty", wg_sl.ToString(), "@shl", shl,
                    "@qtwc_qty", cfwg_sl, "@asp_cancel", dt.Rows[0]["asp_cancel"].ToString(),
                    "@ja", dt.Rows[0]["ja"].ToString()));
            }
            // Clear empties the header table. dt is still used as non-null in the branches above,
            // so it must be assigned before this point.
            dt.Clear();
        }
        else
        {
            dt = GetList2(strSql, SqlParams(odKeys));
            if (dt.Rows.Count > 0)
            {
                object[] keys = { "@comm", dt.Rows[0]["comm"].ToString(), "@od_no", dt.Rows[0]["od_no"].ToString() };

                // 订货交期摘要
                string lx = "";
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(6))
                {
                    lx = "C";
                }
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(4))
                {
                    lx = "B";
                }
                if (Convert.ToDateTime(dt.Rows[0]["jh_date"]) <= DateTime.Today.AddDays(2))
                {
                    lx = "A";
                }
                jh_date = dt.Rows[0]["jh_date"].ToString();           //交货日期
                od_date = dt.Rows[0]["od_date"].ToString();
                //总生产数量
                double sc_qty = GET_SUM2("sl", "ccrw_dy", "comm=@comm and od_no=@od_no", SqlParams(keys));        //生产数量

                //可出日
                string cb_sj = GET_BIG2("out_date", "outh", "comm=@comm and od_no=@od_no and type='面料' and bz1='生产领料' and qr='Y' and asp_cancel<>'Y'", SqlParams(keys));

                string cgys = "";
                string sbrq = GET_MIN2("od_date", "porder", "comm=@comm and od_no2=@od_no", SqlParams(keys));

                if (sbrq != "")
                {
                    cgys = ((int)Convert.ToDateTime(dt.Rows[0]["od_date"]).Subtract(Convert.ToDateTime(sbrq)).TotalHours).ToString() + "时";
                }

                string scx = GET_MIN2("sc_date", "scpc", "comm=@comm and od_no=@od_no and scx is not null", SqlParams(keys));
                if (scx != "")
                {
                    scx = Convert.ToDateTime(scx).ToString("yy-MM-dd HH:mm");
                }

                //完工数量
                double wgsl_qty = GET_SUM2("sl", "cpfpmx", "comm=@comm and od_no=@od_no", SqlParams(keys));        //完工数量
                string sh_sj= GET_BIG2("asp_time1", "cpfpmx", "comm=@comm and od_no=@od_no", SqlParams(keys));        //完工时间

                string shl = "";                  //完工率
                //完成率
                if (sc_qty != 0)
                {
                    shl = Convert.ToInt32(100 * wgsl_qty / sc_qty).ToString();
                }
                // The quantity planned but not yet finished. For example, sc_qty 500 and wgsl_qty
                // 420 give 80.
                double ych_qty = sc_qty - wgsl_qty;

                //出货数量
                double all_qty = GET_SUM2("sl", "outh", "comm=@comm and od_no=@od_no and bz1='销售出库' and asp_cancel<>'Y' and qr='Y'", SqlParams(keys));
                string ch_sj = GET_BIG2("asp_time1", "outh", "comm=@comm and od_no=@od_no and bz1='销售出库' and asp_cancel<>'Y' and qr='Y'", SqlParams(keys));

                //剩余量
                string sybz_qty = GET_BIG2("bz_qty", "order_jd", "comm=@comm and od_no=@od_no and asp_cancel<>'Y'", SqlParams(keys));
                sybz_qty = sybz_qty == "" ? "0" : sybz_qty;
                // By default the remaining quantity subtracts the bz_qty already stored in
                // order_jd. Once any confirmed sales shipment exists, the shipped total is
                // subtracted instead.
                double sy_qty = ych_qty - Convert.ToDouble(sybz_qty);
                if (all_qty != 0)
                { sy_qty = ych_qty - all_qty;}
                // Clamped so an over-shipment stores 0 rather than a negative. For example,
                // ych_qty 80 and all_qty 100 would give -20 and become 0.
                if (sy_qty < 0) {
                    sy_qty = 0;
                }
                    // Unlike the MySQL path, this update also rewrites od_date and jh_date. It
                    // leaves the owed, stage and salesperson columns untouched.
                    strSql = "update order_jd set"
                    +" od_date=@od_date,jh_date=@jh_date,lx=@lx," +
                    "  scx=@scx,  sc_qty=@sc_qty,cb_sj=@cb_sj," +
                    "cgys=@cgys,sbrq=@sbrq, sh_qty=@sh_qty," +
                    "shl=@shl,sh_sj=@sh_sj,ch_sj=@ch_sj," +
                    "ych_qty=@ych_qty,all_qty=@all_qty,sy_qty=@sy_qty," +
                    "asp_cancel=@asp_cancel,ja=@ja" +
                    " where comm=@comm and od_no=@od_no";
                 ExeSql2(strSql, SqlParams(keys,
                     "@od_date", od_date, "@jh_date", jh_date, "@lx", lx,
                     "@scx", scx, "@sc_qty", sc_qty.ToString(), "@cb_sj", cb_sj,
                     "@cgys", cgys, "@sbrq", sbrq, "@sh_qty", wgsl_qty.ToString(),
                     "@shl", shl, "@sh_sj", sh_sj, "@ch_sj", ch_sj,
                     "@ych_qty", ych_qty.ToString(), "@all_qty", all_qty.ToString(), "@sy_qty", sy_qty.ToString(),
                     "@asp_cancel", dt.Rows[0]["asp_cancel"].ToString(), "@ja", dt.Rows[0]["ja"].ToString()));
            }
            dt.Clear();
        }
    }


    /// <summary>
    /// Any response within 16 seconds counts as existing. Any exception, including an HTTP error
    /// status that GetResponse raises as WebException, returns false.
    /// </summary>
    public Boolean GetServerFileExists(string URL)  
    {
        try  
        {
            WebRequest request = WebRequest.Create(URL);
            request.Timeout = 16000;                                        //设置超时时间为16秒
            WebResponse response = request.GetResponse();
            response.Close();
            request.Abort();
            return true;
        }
        catch                                                               //失败时返回错误
        {
            return false;
        }
    }
    public void FTP_Download(string filePath, string fileName)
    {
        //FTP 图片下载
        FileStream outputStream = null;
        FtpWebResponse response = null;
        try
        {

            // The local target is opened with FileMode.Create before the request, which truncates
            // an existing file of that name. The folder and name are joined with a backslash.
            outputStream = new FileStream(filePath + "\\" + fileName, FileMode.Create);

            FtpWebRequest reqFTP;

            reqFTP = (FtpWebRequest)WebRequest.Create(new Uri((System.Configuration.ConfigurationManager.AppSettings["FtpRoot"] ?? "ftp://203.0.113.10/jalvoro/pict/") + fileName));
            reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;
            // Binary transfer keeps image bytes unchanged, with no line-ending conversion.
            reqFTP.UseBinary = true;
            reqFTP.Credentials = new NetworkCredential(System.Configuration.ConfigurationManager.AppSettings["FtpUser"], System.Configuration.ConfigurationManager.AppSettings["FtpPassword"]);

            response = (FtpWebResponse)reqFTP.GetResponse();

            Stream ftpStream = response.GetResponseStream();

            int bufferSize = 2048;

            int readCount;

            byte[] buffer = new byte[bufferSize];



            // Copies in 2048-byte chunks until Read returns 0, which marks the end of the FTP data
            // stream.
            readCount = ftpStream.Read(buffer, 0, bufferSize);  //读完返回0

            while (readCount > 0)

            {

                outputStream.Write(buffer, 0, readCount);

                readCount = ftpStream.Read(buffer, 0, bufferSize);

            }



            ftpStream.Close();

            outputStream.Close();

            response.Close();

        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            // The streams are closed in the try block and again here. A second Close on an already
            // closed stream is allowed, and this also covers the path where an exception skipped
            // the first close.
            if (outputStream != null) { outputStream.Close(); }
            if (response != null) { response.Close(); }
        }
    }
    //上传二进制图片
    public string UploadBase64Img(string image,string new_file) //将Base64码上传到系统指定路径
    {
    try
    {
    // Only the JPEG data-URL prefix is stripped. Any other prefix stays in the text and makes
    // FromBase64String throw.
    string textBase64 = image.Replace("data:image/jpeg;base64,","");
    byte[] arr2 = Convert.FromBase64String(textBase64);
    using (MemoryStream ms1 = new MemoryStream(arr2))  //在内存中创建一个流对象
    using (System.Drawing.Image img = System.Drawing.Image.FromStream(ms1))
    {
    img.Save(new_file); //上传图片指定路径
    // Returns the same path it was given, once the save has succeeded.
    return new_file;
    }
    }            
    catch (Exception ex)
    {
        throw ex;
    }
    }
    /// <summary>
    /// Copies a seekable stream into a file, overwriting any existing file. It needs stream.Length,
    /// so non-seekable streams fail here.
    /// </summary>
    public void StreamToFile(Stream stream, string fileName)
    {
        FileStream fs = null;
        BinaryWriter bw = null;
        try
        {
            // 把 Stream 转换成 byte[]
            byte[] bytes = new byte[stream.Length];
            int count = 0, n;
            // Read may return fewer bytes than asked, so the loop advances count until the buffer
            // is full or the stream ends. Reading starts at the current position, so a stream not
            // at the start yields fewer than Length bytes.
            while (count < bytes.Length && (n = stream.Read(bytes, count, bytes.Length - count)) > 0) { count += n; }

            // 设置当前流的位置为流的开始
            stream.Seek(0, SeekOrigin.Begin);

            // 把 byte[] 写入文件
            fs = new FileStream(fileName, FileMode.Create);
            bw = new BinaryWriter(fs);
            // Writes only the count bytes actually read, not the whole buffer.
            bw.Write(bytes, 0, count);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            if (bw != null)
            {
                bw.Close();
            }
            if (fs != null)
            {
                fs.Close();
            }
        }
    }

    // 组装 MySql 参数
    private MySqlParameter[] MySqlParams(object[] keys, params object[] extra)
    {
        // keys and extra are one flat list of name, value, name, value, and so on. For example, 12
        // key entries plus 4 extra give 8 parameters. An odd trailing entry is dropped by the
        // integer division.
        object[] all = keys.Concat(extra).ToArray();
        MySqlParameter[] parameters = new MySqlParameter[all.Length / 2];
        for (int i = 0; i < parameters.Length; i++)
        {
            // A null value is replaced by an empty string, so a null argument is sent as "" rather
            // than as a database NULL.
            parameters[i] = new MySqlParameter(all[2 * i].ToString(), all[2 * i + 1] ?? "");
        }
        return parameters;
    }

    // 组装 SqlServer 参数
    private SqlParameter[] SqlParams(object[] keys, params object[] extra)
    {
        // Same pairing rule as MySqlParams, but it builds SqlParameter objects for the SQL Server
        // path.
        object[] all = keys.Concat(extra).ToArray();
        SqlParameter[] parameters = new SqlParameter[all.Length / 2];
        for (int i = 0; i < parameters.Length; i++)
        {
            parameters[i] = new SqlParameter(all[2 * i].ToString(), all[2 * i + 1] ?? "");
        }
        return parameters;
    }
}
}
