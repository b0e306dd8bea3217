-- MariaDB/MySQL schema of the tables that the data-access jobs read and write.
-- Text columns that receive DateTime.ToString() text or "" are varchar.

CREATE TABLE IF NOT EXISTS s_log (
  id int AUTO_INCREMENT PRIMARY KEY,
  COMM varchar(50) DEFAULT '', USERID varchar(50) DEFAULT '', NAME varchar(100) DEFAULT '',
  RQ datetime NULL, MODULENA varchar(100) DEFAULT '', GN varchar(200) DEFAULT '',
  IP varchar(100) DEFAULT '', QX varchar(100) DEFAULT '', asp_time1 datetime NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS inh (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', ckdm varchar(50) DEFAULT '', wzdm varchar(50) DEFAULT '',
  lot_no varchar(50) DEFAULT '', color varchar(50) DEFAULT '', siz varchar(50) DEFAULT '',
  sl decimal(18,4) DEFAULT 0, ddwsl decimal(18,4) DEFAULT 0, bz varchar(200) DEFAULT '',
  in_date datetime NULL, qr varchar(10) DEFAULT '', asp_cancel varchar(10) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS outh (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', ckdm varchar(50) DEFAULT '', wzdm varchar(50) DEFAULT '',
  lot_no varchar(50) DEFAULT '', color varchar(50) DEFAULT '', siz varchar(50) DEFAULT '',
  sl decimal(18,4) DEFAULT 0, ddwsl decimal(18,4) DEFAULT 0, od_no varchar(50) DEFAULT '',
  type varchar(50) DEFAULT '', bz1 varchar(50) DEFAULT '', out_date datetime NULL,
  qr varchar(10) DEFAULT '', asp_cancel varchar(10) DEFAULT '', asp_time1 datetime NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS kucun (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', ckdm varchar(50) DEFAULT '', wzdm varchar(50) DEFAULT '',
  lot_no varchar(50) DEFAULT '', color varchar(50) DEFAULT '', siz varchar(50) DEFAULT '',
  rkl decimal(18,4) DEFAULT 0, rkl2 decimal(18,4) DEFAULT 0, ckl decimal(18,4) DEFAULT 0,
  ckl2 decimal(18,4) DEFAULT 0, yl decimal(18,4) DEFAULT 0, yl2 decimal(18,4) DEFAULT 0,
  bz varchar(200) DEFAULT '', asp_user1 varchar(50) DEFAULT '', asp_time1 varchar(50) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS order_bt (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', khdm varchar(50) DEFAULT '',
  od_date datetime NULL, jh_date datetime NULL, ja varchar(10) DEFAULT '', asp_cancel varchar(10) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS order_bs (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', qty decimal(18,4) DEFAULT 0, qty2 decimal(18,4) DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS tmp_odml (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '',
  rksl decimal(18,4) DEFAULT 0, ycsl decimal(18,4) DEFAULT 0, ybsl decimal(18,4) DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS porder (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no2 varchar(50) DEFAULT '', sl decimal(18,4) DEFAULT 0, od_date datetime NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS ccrw_dy (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', sl decimal(18,4) DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS scpc (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', sc_date datetime NULL, scx varchar(50) NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS scjl (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', gxmc varchar(50) DEFAULT '',
  gxsm varchar(50) DEFAULT '', sl decimal(18,4) DEFAULT 0
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS cpfpmx (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', sl decimal(18,4) DEFAULT 0, asp_time1 datetime NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS ccrw_mx (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', asp_user2 varchar(50) NULL
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS dm_ywy (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', dm varchar(50) DEFAULT '', mc varchar(100) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS order_jd (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', od_no varchar(50) DEFAULT '', od_date varchar(50) DEFAULT '',
  jh_date varchar(50) DEFAULT '', lx varchar(10) DEFAULT '', chrq varchar(50) DEFAULT '',
  ccz varchar(100) DEFAULT '', scx varchar(50) DEFAULT '', wgl varchar(20) DEFAULT '',
  od_qty decimal(18,4) DEFAULT 0, db_qty decimal(18,4) DEFAULT 0, sfcq varchar(10) DEFAULT '',
  sb_qty decimal(18,4) DEFAULT 0, tb_qty decimal(18,4) DEFAULT 0, qb_qty decimal(18,4) DEFAULT 0,
  jh_qty decimal(18,4) DEFAULT 0, qh_qty decimal(18,4) DEFAULT 0, cb_qty decimal(18,4) DEFAULT 0,
  sc_qty decimal(18,4) DEFAULT 0, ss_qty decimal(18,4) DEFAULT 0, cgys varchar(50) DEFAULT '',
  sbrq varchar(50) DEFAULT '', jx_qty decimal(18,4) DEFAULT 0, dt_qty decimal(18,4) DEFAULT 0,
  wc_qty decimal(18,4) DEFAULT 0, zc_qty decimal(18,4) DEFAULT 0, bz_qty decimal(18,4) DEFAULT 0,
  zj_qty decimal(18,4) DEFAULT 0, sh_qty decimal(18,4) DEFAULT 0, shl varchar(20) DEFAULT '',
  qtwc_qty varchar(50) DEFAULT '', cb_sj varchar(50) DEFAULT '', sh_sj varchar(50) DEFAULT '',
  ch_sj varchar(50) DEFAULT '', ych_qty decimal(18,4) DEFAULT 0, all_qty decimal(18,4) DEFAULT 0,
  sy_qty decimal(18,4) DEFAULT 0, ja varchar(10) DEFAULT '', asp_cancel varchar(10) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE OR REPLACE VIEW v_od_ckl AS
  SELECT comm, od_no, sl AS ck_sl FROM outh
  WHERE bz1 = '销售出库' AND qr = 'Y' AND asp_cancel <> 'Y';

CREATE TABLE IF NOT EXISTS order1 (
  id varchar(50) PRIMARY KEY,
  video_time1 varchar(50) DEFAULT '', video_time2 varchar(50) DEFAULT '', video_time3 varchar(50) DEFAULT '',
  video_time4 varchar(50) DEFAULT '', video_time5 varchar(50) DEFAULT '', video_time6 varchar(50) DEFAULT '',
  video_time7 varchar(50) DEFAULT '', video_time8 varchar(50) DEFAULT '', video_time9 varchar(50) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;

CREATE TABLE IF NOT EXISTS dm_ddfp (
  id int AUTO_INCREMENT PRIMARY KEY,
  comm varchar(50) DEFAULT '', hybh varchar(50) DEFAULT '', qm varchar(50) DEFAULT '',
  qm_date varchar(50) DEFAULT '', qsqm varchar(50) DEFAULT '', qs_date varchar(50) DEFAULT '',
  qscg varchar(10) DEFAULT '', asp_user3 varchar(50) DEFAULT '', asp_time3 varchar(50) DEFAULT ''
) DEFAULT CHARSET=utf8mb4;
