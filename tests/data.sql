-- Test data; users, whose passwords are encrypted with the site's key, and the visitor counts,
-- whose dates follow today, are added by tests/run.
insert into SYS_INI values ('BACKEND', '後台'), ('FRONT', '前台'), ('OTHER', '其他');

-- A heads A1 (over A11), A2 (kind 2) and A3 (testing); B is its own parent, over B1 of another
-- group; C is of another group; Z is of another system.
insert into SYS_PGM (PGM_SYSTYPE, PGM_ID, PGM_PARENT, PGM_KIND, PGM_NAME, PGM_URL, PGM_SITEMAPURL,
                     PGM_ENABLED, PGM_INMENU, PGM_TESTING, PGM_OPEN, PGM_ORDER) values
('BACKEND', 'A',   '',   1, '系統管理', '',             '',              'y', 'y', '0', '0', 1),
('BACKEND', 'A1',  'A',  1, '帳號',     'A1.aspx',      'Modules/A1.aspx',  'y', 'y', '0', '1', 1),
('BACKEND', 'A11', 'A1', 1, '群組',     'A11.aspx',     'Modules/A11.aspx', 'y', 'y', '0', '0', 1),
('BACKEND', 'A2',  'A',  2, '參數',     'A2.aspx',      'Modules/A2.aspx',  'y', 'y', '0', '0', 2),
('BACKEND', 'A3',  'A',  1, '測試中',   'A3.aspx',      'Modules/A3.aspx',  'y', 'y', '1', '0', 3),
('BACKEND', 'B',   'B',  1, '公告',     'Modules/B.aspx', 'Modules/B.aspx', 'y', 'y', '0', '0', 2),
('BACKEND', 'B1',  'B',  1, '公告類別', 'B1.aspx',      'Modules/B1.aspx',  'y', 'y', '0', '0', 1),
('BACKEND', 'C',   null, 1, '報表',     'C.aspx',       'Modules/C.aspx',   'y', 'y', '0', '0', 3),
('FRONT',   'Z',   '',   1, '前台',     'Z.aspx',       'Modules/Z.aspx',   'y', 'y', '0', '0', 1);

insert into SYS_PGMGRP (PG_SYSTYPE, PG_PGMID, PG_GRPID)
select 'BACKEND', PGM_ID, GRP from SYS_PGM, (values ('users'), ('administrator')) g(GRP)
 where PGM_ID in ('A', 'A1', 'A11', 'A2', 'A3', 'B');
insert into SYS_PGMGRP values ('BACKEND', 'B1', 'other'), ('BACKEND', 'C', 'other');

insert into SYS_URL values
('BACKEND', 'title', '連結二', 2), ('BACKEND', 'title', '連結一', 1),
('BACKEND', 'other', '其他連結', 3), ('FRONT', 'title', '前台連結', 1);

insert into SYS_COUNTPAGE values
('BACKEND', '201307'), ('BACKEND', '202612'), ('BACKEND', '202612'), ('BACKEND', '201912'), ('FRONT', '202001');
insert into SYS_COUNTOUTER values ('BACKEND', '201001'), ('BACKEND', '202001'), ('FRONT', '203001');
