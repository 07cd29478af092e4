-- Stand-in data: the schema gam as it stands before this upgrade, dropped and made anew.
SET client_min_messages = warning;
DROP SCHEMA IF EXISTS gam CASCADE;
CREATE SCHEMA gam;
CREATE TABLE gam.AppPermission (RepId INTEGER NOT NULL, AppId BIGINT NOT NULL, AppPrmGUID CHAR(40) NOT NULL,
   AppPrmName CHAR(254) NOT NULL, PRIMARY KEY (RepId, AppId, AppPrmGUID));
CREATE TABLE gam.UserAppPrm (RepId INTEGER NOT NULL, UserGUID CHAR(40) NOT NULL, AppId BIGINT NOT NULL,
   AppPrmGUID CHAR(40) NOT NULL, UserAppPrmToken CHAR(254) NOT NULL,
   PRIMARY KEY (RepId, UserGUID, AppId, AppPrmGUID, UserAppPrmToken));
CREATE TABLE gam.SessionLog (RepId INTEGER NOT NULL, SesToken CHAR(120) NOT NULL, SesLogGuid CHAR(40) NOT NULL,
   SesLogDateTime TIMESTAMP NOT NULL, SesLogType CHAR(30) NOT NULL, SesLogDetail TEXT,
   PRIMARY KEY (RepId, SesToken, SesLogGuid));
