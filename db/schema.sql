-- Tables of the back office for PostgreSQL, which stands in for SQL Server here.
-- The given SQL uses two SQL Server names, defined below so that it runs unchanged.
create collation Chinese_Taiwan_Stroke_CS_AS from "C";

create function isnull(anycompatible, anycompatible) returns anycompatible
    language sql immutable as 'select coalesce($1, $2)';

-- systems
create table SYS_INI (
    INI_SYSTYPE varchar(20) primary key,
    INI_SYSNAME varchar(100)
);

-- programs of the menu; PGM_PARENT empty, NULL or PGM_ID marks a root
create table SYS_PGM (
    PGM_SYSTYPE varchar(20) not null,
    PGM_ID varchar(50) not null,
    PGM_PARENT varchar(50),
    PGM_KIND integer,
    PGM_NAME varchar(100),
    PGM_URL varchar(200),
    PGM_SITEMAPURL varchar(200),
    PGM_ENABLED varchar(1),
    PGM_INMENU varchar(1),
    PGM_TESTING varchar(1),
    PGM_OPEN varchar(1),
    PGM_ORDER integer,
    primary key (PGM_SYSTYPE, PGM_ID)
);

-- programs that each group may open
create table SYS_PGMGRP (
    PG_SYSTYPE varchar(20) not null,
    PG_PGMID varchar(50) not null,
    PG_GRPID varchar(50) not null,
    primary key (PG_SYSTYPE, PG_PGMID, PG_GRPID)
);

-- visitor counter, a row a day (COUNT_DATE yyyyMMdd)
create table SYS_COUNT (
    COUNT_SYSTYPE varchar(20) not null,
    COUNT_DATE integer not null,
    COUNT_ONLINE integer,
    COUNT_TODAYTOTAL integer,
    COUNT_TOTAL integer,
    primary key (COUNT_SYSTYPE, COUNT_DATE)
);

-- page statistics (CP_YM yyyyMM)
create table SYS_COUNTPAGE (
    CP_SYSTYPE varchar(20) not null,
    CP_YM varchar(6) not null
);

-- user statistics (CO_YM yyyyMM)
create table SYS_COUNTOUTER (
    CO_SYSTYPE varchar(20) not null,
    CO_YM varchar(6) not null
);

-- links of the maintenance pages
create table SYS_URL (
    URL_SYSTYPE varchar(20) not null,
    URL_MODNAME varchar(50),
    URL_LINKNAME varchar(100),
    URL_ORDER integer
);

-- users: UB_PWD is AES-encrypted Base64, the dates yyyMMdd of the Republic of China calendar,
-- UB_SYSTYPE and UB_GROUP comma-separated, UB_LOGINSYS the system last signed into
create table SYS_USERBASE (
    UB_USERID varchar(50) primary key,
    UB_PWD varchar(200),
    UB_STARTDATE integer,
    UB_ENDDATE integer,
    UB_SYSTYPE varchar(200),
    UB_GROUP varchar(200),
    UB_LOGINSYS varchar(20)
);

-- confirmation codes of the second sign-in call
create table SYS_CONFIRM (
    CF_USERID varchar(50) not null,
    CF_RADOM varchar(20) not null
);

-- sign-ins
create table SYS_LOGINLOG (
    LOG_USERID varchar(50) not null,
    LOG_SYSTYPE varchar(200),
    LOG_TIME timestamp not null default current_timestamp
);
