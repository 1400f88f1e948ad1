-- ZenbeRio 的表（PostgreSQL）
CREATE TABLE GZ_YBMAIN (
    MZ varchar(1) NOT NULL,
    ZY_ZYH varchar(40) NOT NULL,
    PRM_AKC190 varchar(60) NOT NULL,
    PRM_AAC001 varchar(30), PRM_YKA103 varchar(60), PRM_AKA130 varchar(10), PRM_HISBH varchar(30),
    PRM_YKD519 varchar(30), PRM_YKB065 varchar(30), PRM_YAB003 varchar(50), PRM_AAC003 varchar(20),
    PRM_AAC004 varchar(10), PRM_AAC002 varchar(30), PRM_AAB001 varchar(40), PRM_AAE011 varchar(30),
    PRM_AAE036 timestamp,
    PRM_YKA055 numeric(12,2), PRM_YKA056 numeric(12,2), PRM_YKA057 numeric(12,2), PRM_YKA111 numeric(12,2),
    PRM_YKA058 numeric(12,2), PRM_YKA248 numeric(12,2), PRM_YKA062 numeric(12,2), PRM_YKE030 numeric(12,2),
    PRM_AKC087 numeric(12,2), PRM_001 numeric(12,2),
    PRM_YKC280 varchar(30), PRM_YKC281 varchar(100), PRM_YAE366 varchar(30), JS varchar(10),
    PRM_YKA110 varchar(60), PRM_YKB037 varchar(30), AKA026 varchar(60),
    PRIMARY KEY (ZY_ZYH, PRM_AKC190)
);

CREATE TABLE GZ_YBXM (
    YKA002 varchar(40) PRIMARY KEY,
    YKA001 varchar(10), YKA003 varchar(100), YKD110 varchar(30), YKA389 varchar(50), YAE036 varchar(30),
    YKA096_TJ varchar(30), YKA459_TJ varchar(30), YKA459_LX varchar(10), YKA233 varchar(30), YKA096 varchar(30),
    YKA096_JM varchar(30), YKA096_LX varchar(30), YKA284 varchar(100), YKA459_JM varchar(30), AKA070 varchar(50),
    AKA074 varchar(100), YKA606 varchar(50), YKA401 varchar(50), YKA601 varchar(50), YKA459 varchar(50),
    YKA603 varchar(50), AAE013 varchar(200), YKA007 varchar(50), YKA295 varchar(50), YAA027 varchar(50),
    YKA604 varchar(50)
);

CREATE TABLE GZ_YBICD10 (
    YKE120 varchar(30) PRIMARY KEY,
    YKE121 varchar(100), YKA260 varchar(50), AAE013 varchar(30)
);

CREATE TABLE GZ_YBDMB (
    AAA100 varchar(20) NOT NULL,
    AAA102 varchar(20) NOT NULL,
    AAA103 varchar(50),
    PRIMARY KEY (AAA100, AAA102)
);

INSERT INTO GZ_YBDMB VALUES
    ('AKA130', '11', '普通门诊'),
    ('AKA130', '14', '门诊慢特病'),
    ('CKAA13', '1', '设为门诊定点'),
    ('CKAA13', '0', '取消门诊定点');
