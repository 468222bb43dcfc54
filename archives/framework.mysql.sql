-- The framework tables that the shell requests (002 rule.cs, 008 AlritiaSQL/AlritiaSP, 002 download.cs)
-- read on MariaDB/MySQL (datatype 2): users for Login/PHash/AHash, stored connections, exchanged tables.
CREATE TABLE IF NOT EXISTS ehaipf_user (id INT AUTO_INCREMENT PRIMARY KEY, username VARCHAR(50), pwd VARCHAR(100), company VARCHAR(100), truename VARCHAR(50),
  creationtime DATETIME DEFAULT CURRENT_TIMESTAMP, altertime DATETIME, creator VARCHAR(50), alteruser VARCHAR(50), delflag SMALLINT NOT NULL DEFAULT 0);
CREATE TABLE IF NOT EXISTS ehaipf_connect (id INT AUTO_INCREMENT PRIMARY KEY, strconnection VARCHAR(500), connectionstring VARCHAR(500), datatype VARCHAR(2));
CREATE TABLE IF NOT EXISTS ehaipf_ctable (id INT AUTO_INCREMENT PRIMARY KEY, tablename VARCHAR(100), keyfield VARCHAR(100), timefieldname VARCHAR(100), ehaipf_downtime DATETIME);
