-- Tables of the asset management app (PostgreSQL). Run on an empty database after stubs/erp-hr.sql.

CREATE TABLE it_user (
    nik        varchar(20) NOT NULL,
    app        varchar(10) NOT NULL,
    password   varchar(64) NOT NULL,
    PRIMARY KEY (nik, app)
);

CREATE TABLE it_access (
    id         serial PRIMARY KEY,
    nik        varchar(20) NOT NULL,
    app        varchar(10) NOT NULL,
    role_id    varchar(5)  NOT NULL,
    site       varchar(5),
    dept       varchar(10),
    created_by varchar(20),
    created_at timestamp DEFAULT now(),
    UNIQUE (nik, app, role_id)
);

-- The first administrator: nik 100001, initial password 100001 (its nik, as for every new user).
INSERT INTO it_user (nik, app, password) VALUES ('100001', 'Ams', encode(sha256('100001'::bytea), 'hex'));
INSERT INTO it_access (nik, app, role_id, site, dept, created_by) VALUES ('100001', 'Ams', 'ADM', 'JKT', 'ITE', 'system');

CREATE TABLE ams_asset_type (
    type_code  varchar(10) PRIMARY KEY,
    type_name  varchar(100) NOT NULL
);

CREATE TABLE ams_asset_merk (
    merk_code  varchar(10) PRIMARY KEY,
    merk_name  varchar(100) NOT NULL,
    created_by varchar(20),
    created_at timestamp,
    updated_by varchar(20),
    updated_at timestamp
);

CREATE TABLE ams_standard (
    id            serial PRIMARY KEY,
    standard_site varchar(5),
    standard_dept varchar(10),
    type_code     varchar(10),
    standard_desc text
);
