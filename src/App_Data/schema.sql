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

CREATE TABLE ams_asset (
    asset_num        varchar(40) PRIMARY KEY,
    asset_no_pp      varchar(40),
    asset_no_pb      varchar(40),
    asset_name       varchar(100),
    asset_status     varchar(20),
    used_by          varchar(20),
    asset_category   varchar(40),
    type_code        varchar(10),
    asset_site       varchar(5),
    asset_location   varchar(100),
    asset_model      varchar(100),
    asset_merk       varchar(100),
    asset_sn         varchar(100),
    asset_price      numeric(18, 2),
    asset_photo      varchar(200),
    asset_photo_path varchar(300),
    sn_photo         varchar(200),
    sn_path          varchar(300),
    created_by       varchar(20),
    created_at       timestamp DEFAULT now()
);

CREATE TABLE ams_request (
    req_number           varchar(40) PRIMARY KEY,
    req_date             timestamp NOT NULL,
    req_nik              varchar(20),
    req_site             varchar(5),
    req_dept             varchar(10),
    type_code            varchar(10),
    req_spec             text,
    req_acc              varchar(5),
    req_owning           int NOT NULL DEFAULT 0,
    req_remark           text,
    req_status           varchar(5),
    prev_asset           varchar(40),
    prev_asset_condition int NOT NULL DEFAULT 0,
    asset_recommendation int,
    asset_number         varchar(40),
    asset_condition      varchar(100),
    standard_id          int,
    it_processed_by      varchar(20),
    it_processed_remark  text,
    it_sign              varchar(200),
    it_sign_path         varchar(300),
    hr_processed_by      varchar(20),
    hr_processed_remark  text,
    hr_sign              varchar(200),
    hr_sign_path         varchar(300),
    mp_status            int,
    cc_processed_by      varchar(20),
    cc_sign              varchar(200),
    cc_sign_path         varchar(300),
    cc_is_process        boolean,
    budget_status        boolean,
    budget_year_period   varchar(4),
    budget_month_period  varchar(2),
    created_by           varchar(20),
    updated_by           varchar(20),
    updated_at           timestamp
);

-- Documents uploaded with a request and each signing role's name, signature file and folder.
CREATE TABLE ams_request_detail (
    req_number         varchar(40) PRIMARY KEY REFERENCES ams_request (req_number),
    jobdesc_file       varchar(200), jobdesc_path varchar(300), is_upload_jobdesc int,
    so_file            varchar(200), so_path varchar(300), is_upload_so int,
    budget_file        varchar(200), budget_path varchar(300), is_upload_budget int,
    dept_by            varchar(20), dept_sign varchar(200), dept_sign_path varchar(300),
    pm_by              varchar(20), pm_sign varchar(200), pm_sign_path varchar(300),
    cc_by              varchar(20), cc_sign varchar(200), cc_sign_path varchar(300),
    it_dev_by          varchar(20), it_dev_sign varchar(200), it_dev_sign_path varchar(300),
    it_ops_by          varchar(20), it_ops_sign varchar(200), it_ops_sign_path varchar(300),
    thinktank_by       varchar(20), thinktank_sign varchar(200), thinktank_sign_path varchar(300),
    director_by        varchar(20), director_sign varchar(200), director_sign_path varchar(300)
);

CREATE TABLE ams_handout (
    handout_number    varchar(40) PRIMARY KEY,
    handout_date      timestamp,
    asset_code        varchar(40),
    asset_spec        text,
    req_number        varchar(40),
    req_dept          varchar(10),
    user_accept_by    varchar(20),
    it_process_by     varchar(20),
    it_process_remark text,
    it_sign_name      varchar(200),
    it_sign_path      varchar(300),
    user_sign_name    varchar(200),
    user_sign_path    varchar(300),
    created_by        varchar(20),
    created_at        timestamp DEFAULT now()
);
