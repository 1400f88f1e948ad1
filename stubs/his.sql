-- Stand-in for the HIS's own tables (the host program's database), with a few sample rows; not the real HIS schema.
CREATE TABLE YP_YPXXB (YP_XMBM varchar(30) PRIMARY KEY, YP_MC varchar(100), YP_DWX varchar(10), YP_DWZ varchar(10), YP_XSZX numeric(10,2));
CREATE TABLE GY_KSDM (KS_MC varchar(50) PRIMARY KEY, YB_KSBM varchar(30));
CREATE TABLE GY_YSDM (KS_MC varchar(50), YS_XM varchar(30), YB_YSBM varchar(30), PRIMARY KEY (KS_MC, YS_XM));
-- 门诊处方（主表、明细）；明细 YPMC 存医保编码
CREATE TABLE MZ_CF (CF_CFH varchar(30) PRIMARY KEY, CF_XM varchar(30), CF_XB varchar(4), CF_KS varchar(50), CF_YS varchar(30),
    CF_CFRQ timestamp, CF_SFY varchar(30), CF_DZ varchar(100), CF_ZY varchar(30), CF_DH varchar(30));
CREATE TABLE MZ_CFMX (CF_CFH varchar(30), ID integer, XMBM varchar(30), YPMC varchar(40), XY_YM varchar(100), XY_SJ numeric(10,2),
    XY_ZJL numeric(10,2), XY_SE numeric(12,2), XY_JX varchar(20), XY_DJL varchar(20), XY_DW varchar(10), ZY_CS varchar(20),
    XY_YH varchar(20), XY_TS varchar(10), XY_GG varchar(50), PRIMARY KEY (CF_CFH, ID));

INSERT INTO YP_YPXXB VALUES
    ('Y001', '阿莫西林胶囊', '粒', '盒', 24), ('Y002', '布洛芬缓释胶囊', '粒', '盒', 20),
    ('Y004', '硝苯地平缓释片', '片', '盒', 0), ('L001', '一般诊疗费', '次', '次', 1), ('L002', '血常规检查', '次', '次', 1);
INSERT INTO GY_KSDM VALUES ('内科', '0301'), ('外科', '0302'), ('儿科', '0303');
INSERT INTO GY_YSDM VALUES ('内科', '王建国', 'YS0001'), ('内科', '刘芳', 'YS0002'), ('外科', '陈明', 'YS0003');
INSERT INTO MZ_CF VALUES
    ('CF20261201001', '张三', '男', '内科', '王建国', '2026-12-01 09:30', '收费员甲', '石家庄市长安区', '工人', '13800000001'),
    ('CF20261201002', '李四', '女', '内科', '刘芳', '2026-12-01 10:15', '收费员甲', '石家庄市桥西区', '退休', '13800000002'),
    ('CF20261202001', '张三', '男', '外科', '陈明', '2026-12-02 14:00', '收费员乙', '石家庄市长安区', '工人', '13800000001');
INSERT INTO MZ_CFMX VALUES
    ('CF20261201001', 1, 'Y001', 'X0001', '阿莫西林胶囊', 1.50, 24, 36.00, '胶囊', '0.5g', '盒', 'tid', '口服', '7', '0.25g*24粒'),
    ('CF20261201001', 2, 'L001', 'Z0001', '一般诊疗费', 10.00, 1, 10.00, '', '', '次', '', '', '1', ''),
    ('CF20261201002', 1, 'Y004', 'X0004', '硝苯地平缓释片', 2.00, 30, 60.00, '片剂', '20mg', '盒', 'bid', '口服', '15', '20mg*30片'),
    ('CF20261201002', 2, 'L002', 'Z0002', '血常规检查', 25.00, 1, 25.00, '', '', '次', '', '', '1', ''),
    ('CF20261202001', 1, 'Y002', 'X0002', '布洛芬缓释胶囊', 1.20, 20, 24.00, '胶囊', '0.3g', '盒', 'bid', '口服', '5', '0.3g*20粒'),
    ('CF20261202001', 2, 'L001', 'Z0001', '一般诊疗费', 10.00, 1, 10.00, '', '', '次', '', '', '1', '');
