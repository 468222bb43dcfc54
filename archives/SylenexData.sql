-- Schema of the Sylenex Access database (SylenexData.db in the user archive), taken from the
-- program's SQL. The build creates the database from it; the Jet replacement opens it as SQLite.
CREATE TABLE MedicalRecord (
  id INTEGER PRIMARY KEY AUTOINCREMENT, Medicalid varchar(50), pid varchar(50), pname varchar(50), bday datetime,
  age double, sex varchar(10), bid varchar(50), bname varchar(50), [NO] varchar(50), LOCATION varchar(50),
  rday datetime, HEIGHT double, WEIGHT double, HEST varchar(10), AGEHE varchar(10), AGEWE varchar(10), HEWE varchar(10),
  RANGAGEHE varchar(20), RANGAGEWE varchar(20), RANGHEWE varchar(20), FAT varchar(50), SUBFAT varchar(50), WFAT varchar(10),
  MALNU varchar(50), INHEIGHT double, STINHEIGHT varchar(20), REINHEIGHT varchar(20), INWEIGHT double, STINWEIGHT varchar(20),
  REINWEIGHT varchar(20), INHEWE varchar(20), CAR varchar(255), CAR1 integer, CAR2 integer, CAR3 integer,
  HEMATIN double, REHEMATIN varchar(20), RICKETS varchar(20), LEYE varchar(20), REYE varchar(20), REEYE varchar(20),
  EYECHECK varchar(20), EYECORRECT varchar(20), CHL varchar(20), CHLCORRECT varchar(20), LIS varchar(20),
  LISCHECK varchar(20), LISCORRECT varchar(20), LIVER varchar(50), SPLEEN varchar(50), HEART varchar(50), LUNG varchar(50),
  COMFAT varchar(20), TW varchar(50), TWPJ varchar(50), BTT varchar(10), wbid integer, wbtoothid integer, REM varchar(255)
);
CREATE TABLE tempmedical AS SELECT * FROM MedicalRecord WHERE 1 = 0;
CREATE TABLE PhysicalRecord (
  id INTEGER PRIMARY KEY AUTOINCREMENT, Physicalid varchar(50), pid varchar(50), pname varchar(50), bday datetime,
  age double, sex varchar(10), bid varchar(50), bname varchar(50), [NO] varchar(50), LOCATION varchar(50), rDay datetime,
  HEIGHT double, WEIGHT double, RUN double, JUMP double, SOFTBALL double, DJUMP double, BALANCEBEAM double,
  CIRCLEJUMP double, ANTE double, SH double, SHEAGE varchar(10), SHEWE varchar(10), SRUN integer, SJUMP integer,
  SSOFTBALL integer, SDJUMP integer, SBALANCEBEAM integer, SCIRCLEJUMP integer, SANTE integer, SSH integer,
  SCORE integer, [LEVEL] varchar(20), wbid integer, REM varchar(255), COMFAT double
);
CREATE TABLE ReportHtml (
  id INTEGER PRIMARY KEY AUTOINCREMENT, tableid varchar(50), tablename varchar(100), tablebody text,
  printtype varchar(10), parnum integer, recordid varchar(50), toothtype integer, shstate integer
);
CREATE TABLE Bacterin (BCode varchar(20) PRIMARY KEY, BName varchar(50), sort integer);
CREATE TABLE ZhenCi (ID integer PRIMARY KEY, Name varchar(50));
CREATE TABLE BacterinChild (BcCode varchar(20) PRIMARY KEY, BCode varchar(20), Zhenci integer, Age double, DayNum integer);
CREATE TABLE CurBacterin (PID varchar(50), BcCode varchar(20), CID varchar(50), CName varchar(50), BTime datetime, state integer DEFAULT 1);
CREATE TABLE Duty_Class (ATTID varchar(50) COLLATE NOCASE, CLASSID varchar(50) COLLATE NOCASE, CLASSNAME varchar(50), CNO integer, TON integer, SATD integer, SATN integer, AATN integer, ATTR double, BJ integer, SJ integer, QT integer);
CREATE TABLE Duty_Member (ATTID varchar(50) COLLATE NOCASE, CLASSID varchar(50) COLLATE NOCASE, pid varchar(50), pname varchar(50), sex varchar(10), age double);
CREATE TABLE NDuty_Class (ATTID varchar(50) COLLATE NOCASE, CLASSID varchar(50) COLLATE NOCASE, CLASSNAME varchar(50), CNO integer, TON integer, SATD integer, SATN integer, AATN integer, ATTR double, BJ integer, SJ integer, QT integer);
CREATE TABLE NDuty_Member (ATTID varchar(50) COLLATE NOCASE, CLASSID varchar(50) COLLATE NOCASE, pid varchar(50), pname varchar(50), sex varchar(10), age double);
CREATE TABLE pantry (CID varchar(50), PANTRYID varchar(50), XML text);
CREATE TABLE Scheme (SchemeId varchar(50), XML text);
CREATE TABLE ek_ahwstandard (age double, sex varchar(10), normal integer, ahle1 double, ahle2 double, awle1 double, awle2 double);
CREATE TABLE ek_hwstandard (height double, sex varchar(10), normal integer, hest integer, hwle1 double, hwlesd double, whle2 double);
CREATE TABLE ek_hwscore (height1 double, height2 double, sex varchar(10), normal integer, lev1 double, lev2 double, score varchar(20));
