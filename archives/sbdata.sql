-- Schema of the purchasing database (Data\sbdata.db, connection "DataProvider", SQLite) as 004's
-- CSRuleEx expects it before its own migration steps (updateDatabase) run: the tables it reads
-- and writes, with the columns its SQL names; the columns and tables that the migration adds are
-- left to it. The build creates the database from it where none exists.
CREATE TABLE IF NOT EXISTS ehaipf_user (id INTEGER PRIMARY KEY AUTOINCREMENT, username nvarchar(50), pwd nvarchar(100), company nvarchar(100), truename nvarchar(50),
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ek_food (id INTEGER PRIMARY KEY AUTOINCREMENT, foodnum nvarchar(20), foodname nvarchar(50), treetype smallint DEFAULT 0, tsort integer, upid nvarchar(20),
  truename nvarchar(50), usage nvarchar(50), price numeric, foodpart nvarchar(20), kindname nvarchar(50), picture nvarchar(255), weigth numeric, water numeric, cglx smallint,
  cal numeric, pro numeric, fat numeric, ch numeric, df numeric, va numeric, va2 numeric, vb1 numeric, vb2 numeric, vb3 numeric, vc numeric, ve numeric, caro numeric,
  ca numeric, p numeric, k numeric, na2 numeric, mg numeric, fe numeric, zn numeric, se numeric, cu numeric, mn numeric, i numeric, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ek_usefood (id INTEGER PRIMARY KEY AUTOINCREMENT, foodnum nvarchar(20), foodname nvarchar(50), treetype smallint DEFAULT 0, tsort integer, upid nvarchar(20),
  truename nvarchar(50), usage nvarchar(50), price numeric, foodpart nvarchar(20), kindname nvarchar(50), picture nvarchar(255), weigth numeric, water numeric, cglx smallint,
  cal numeric, pro numeric, fat numeric, ch numeric, df numeric, va numeric, va2 numeric, vb1 numeric, vb2 numeric, vb3 numeric, vc numeric, ve numeric, caro numeric,
  ca numeric, p numeric, k numeric, na2 numeric, mg numeric, fe numeric, zn numeric, se numeric, cu numeric, mn numeric, i numeric, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_zslx (id INTEGER PRIMARY KEY AUTOINCREMENT, zsmc nvarchar(50), kindname nvarchar(50), cglx smallint, zslbwhid integer, delflag smallint NOT NULL DEFAULT 0);
-- the food kinds that the program offers (003's category list, the last one empty; the migration step cg10 keeps
-- ids 1-28), each with the purchase type that the food tables take (cglx; the code names none, so the default 1)
INSERT INTO cg_zslx (id, zsmc, kindname, cglx) VALUES
  (1, '谷类(细粮)', '谷类(细粮)', 1), (2, '谷类(杂粮)', '谷类(杂粮)', 1), (3, '糕点', '糕点', 1), (4, '干豆类', '干豆类', 1), (5, '豆制品', '豆制品', 1), (6, '蔬菜类', '蔬菜类', 1), (7, '咸菜类', '咸菜类', 1),
  (8, '菌藻类', '菌藻类', 1), (9, '水果', '水果', 1), (10, '干果类', '干果类', 1), (11, '果制品', '果制品', 1), (12, '饮料', '饮料', 1), (13, '鲜奶', '鲜奶', 1), (14, '奶类制品', '奶类制品', 1),
  (15, '蛋类', '蛋类', 1), (16, '猪肉类', '猪肉类', 1), (17, '牛羊肉类', '牛羊肉类', 1), (18, '鸡鸭肉类', '鸡鸭肉类', 1), (19, '肝类', '肝类', 1), (20, '肉制品', '肉制品', 1), (21, '鱼类', '鱼类', 1),
  (22, '虾蟹类', '虾蟹类', 1), (23, '软体动物', '软体动物', 1), (24, '糖类', '糖类', 1), (25, '油脂类', '油脂类', 1), (26, '调味品', '调味品', 1), (27, '淀粉类', '淀粉类', 1), (28, '', '', 1);
CREATE TABLE IF NOT EXISTS cg_zdylbwhb (id INTEGER PRIMARY KEY AUTOINCREMENT, zslbmc nvarchar(20), zdylbmc nvarchar(20), zslbwhid integer, zb smallint, splbid integer, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_foodrelation (id INTEGER PRIMARY KEY AUTOINCREMENT, foodnum nvarchar(20), cf nvarchar(50), kcmax numeric, kcmin numeric, gysid integer, gg nvarchar(50),
  priceck numeric, shelflifeck numeric, slremain numeric, unitarr nvarchar(255), sbstat smallint DEFAULT 0,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_cgjhzb (id INTEGER PRIMARY KEY AUTOINCREMENT, cgjhbh nvarchar(20), cgdbh nvarchar(20), yesjcq integer, jhzsl numeric, lstzrs integer, xstzrs integer, yjzje numeric,
  cgswzl integer DEFAULT 0, ysswzl integer DEFAULT 0, cgrq datetime, cgyear integer, cgmonth integer, cgweeknum integer, cglx smallint, cgweek integer, weekdata text,
  cgrid integer, cgr nvarchar(20), creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_cgjhmxb (id INTEGER PRIMARY KEY AUTOINCREMENT, cgjhzbid integer, cgdate datetime, foodnum nvarchar(20), pm nvarchar(50), cglx smallint, gg nvarchar(50),
  zdylbid integer, zdylbmc nvarchar(20), bjid integer, gysid integer, gysmc nvarchar(50), lxfs nvarchar(15), lxr nvarchar(18), gysdz nvarchar(100), pjmr numeric, jhsl numeric, lscgsl numeric,
  cgsl numeric, unit nvarchar(6), conversion numeric, cgdj numeric, count numeric, yjje numeric, kcjy numeric, cgzt smallint DEFAULT 0, isyswc smallint DEFAULT 0, video nvarchar(255),
  sendername nvarchar(20), sendtime datetime, picture nvarchar(1200), sbstat smallint DEFAULT 0, isscvideo smallint DEFAULT 0, ckcount numeric, isck smallint DEFAULT 0,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_ysdzinfo (id INTEGER PRIMARY KEY AUTOINCREMENT, ysdbh nvarchar(20), ysrq datetime, isch smallint DEFAULT 0, isyswc smallint DEFAULT 0, hjje numeric,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_ysdzb (id INTEGER PRIMARY KEY AUTOINCREMENT, ysdbh nvarchar(20), ysrq datetime, hjje numeric,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_ysinfo (id INTEGER PRIMARY KEY AUTOINCREMENT, ysdzbid integer, cgdid integer, bjid integer, gysid integer, gysmc nvarchar(50), lxfs nvarchar(15), gysdz nvarchar(100),
  foodnum nvarchar(20), foodname nvarchar(50), splbid integer, zdylbmc nvarchar(20), gg nvarchar(50), cgdj numeric, cgsl numeric, shsl numeric, unit nvarchar(6), conversion numeric,
  cgcount numeric, yscount numeric, yfkje numeric, jszt smallint DEFAULT 0, fkzt smallint DEFAULT 0, wfje numeric, yfje numeric, scph nvarchar(50), scrq datetime, bctj nvarchar(50),
  ggxz nvarchar(50), bzqx datetime, isyswc smallint DEFAULT 0, ysrq datetime, picture nvarchar(1200), video nvarchar(255), sbstat smallint DEFAULT 0, iscknow smallint DEFAULT 0,
  stucount numeric, teaccount numeric,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_rkdzb (id INTEGER PRIMARY KEY AUTOINCREMENT, rkdbh nvarchar(20), rkrq datetime, ysdid integer, hjje numeric, isch smallint DEFAULT 0, ckstate smallint DEFAULT 0,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_rkdmx (id INTEGER PRIMARY KEY AUTOINCREMENT, ysdmcid integer, rkdzid integer, foodnum nvarchar(20), foodname nvarchar(50), splbid integer, price numeric,
  rksl numeric, zje numeric, gysid integer, gysmc nvarchar(50), lxfs nvarchar(15), productdate datetime, scph nvarchar(50), bzqx datetime, bctj nvarchar(50), unit nvarchar(6),
  conversion numeric, rkcount numeric, iscknow smallint DEFAULT 0, stucount numeric, teaccount numeric,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_kcb (id INTEGER PRIMARY KEY AUTOINCREMENT, foodnum nvarchar(20), foodname nvarchar(50), splbid integer, quantity numeric DEFAULT 0, kczje numeric DEFAULT 0, state smallint DEFAULT 1,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_kcmx (id INTEGER PRIMARY KEY AUTOINCREMENT, kcid integer, rkdzbid integer, rkdbh nvarchar(20), ysdmxid integer, price numeric, kcje numeric, productdate datetime,
  scph nvarchar(50), bctj nvarchar(50), bzqx datetime, rest numeric, unit nvarchar(6), conversion numeric, count numeric, isysch smallint DEFAULT 0,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_lydzb (id INTEGER PRIMARY KEY AUTOINCREMENT, ckid nvarchar(20), ckdate datetime, cklx smallint, hjje numeric, shr nvarchar(20), shrid integer, keeper nvarchar(20),
  keeperid integer, recipient nvarchar(20), recipientid integer,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_lydmxb (id INTEGER PRIMARY KEY AUTOINCREMENT, ckdid integer, foodnum nvarchar(20), foodname nvarchar(50), splbid integer, unit nvarchar(6), xslysl numeric,
  lslysl numeric, lysl numeric, total numeric, scph nvarchar(255),
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_kcpdmx (id INTEGER PRIMARY KEY AUTOINCREMENT, pdid integer, kcid integer, foodnum nvarchar(20), foodname nvarchar(50), splbid integer, quantity numeric,
  creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS eb_diseases (id INTEGER PRIMARY KEY AUTOINCREMENT, disflname nvarchar(50), disname nvarchar(50), diatime datetime, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS eb_indiseases (id INTEGER PRIMARY KEY AUTOINCREMENT, diseasename nvarchar(50), fabtime datetime, age numeric, isbaof smallint, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS eb_childhurt (id INTEGER PRIMARY KEY AUTOINCREMENT, hurttype nvarchar(50), age numeric, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS eb_childhurt1 (id INTEGER PRIMARY KEY AUTOINCREMENT, ywsgtype nvarchar(50), age numeric, delflag smallint NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS cg_kcpdhz (id INTEGER PRIMARY KEY AUTOINCREMENT, pdid nvarchar(20), pdname nvarchar(50), pdrq datetime, pdstate smallint, keeper nvarchar(20), keeperusr nvarchar(20),
  pder nvarchar(20), remark nvarchar(255), creationtime datetime DEFAULT (datetime('now','localtime')), altertime datetime DEFAULT (datetime('now','localtime')), creator nvarchar(50), alteruser nvarchar(50), delflag smallint NOT NULL DEFAULT 0);
CREATE VIEW IF NOT EXISTS cg_foodview AS SELECT foodnum, foodname FROM ek_food WHERE delflag = 0;
-- emptied by the purchasing reset (cgsystemRestore), read by nothing else
CREATE TABLE IF NOT EXISTS cg_bjinfo (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_gysinfo (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_gyslb (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_linker (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_yfzd (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_yfzdmcb (id INTEGER PRIMARY KEY AUTOINCREMENT);
CREATE TABLE IF NOT EXISTS cg_yfzdzb (id INTEGER PRIMARY KEY AUTOINCREMENT);
-- the exchanged tables that downData reads from the local database
CREATE TABLE IF NOT EXISTS ehaipf_ctable (id INTEGER PRIMARY KEY AUTOINCREMENT, tablename nvarchar(100), keyfield nvarchar(100), timefieldname nvarchar(100), ehaipf_downtime datetime);
