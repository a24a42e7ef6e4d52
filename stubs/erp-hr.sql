-- Stand-in for the company ERP's HR data, which can't be had here: the two tables that
-- HrServiceV1 reads (departments and employees), in the app's own database, with a handful
-- of made-up employees over two sites (JKT head office and BPN).

CREATE TABLE erp_dept (
    dept_code varchar(10) PRIMARY KEY,
    dept_name varchar(100) NOT NULL
);

CREATE TABLE erp_employee (
    nik       varchar(20) PRIMARY KEY,
    name      varchar(100) NOT NULL,
    jabatan   varchar(100),
    dept_code varchar(10) REFERENCES erp_dept (dept_code),
    site      varchar(5)
);

INSERT INTO erp_dept VALUES
    ('ITE', 'INFORMATION TECHNOLOGY'), ('FIN', 'FINANCE'), ('HRD', 'HUMAN RESOURCES'),
    ('PRD', 'PRODUKSI'), ('CCT', 'COST CONTROL');

INSERT INTO erp_employee VALUES
    ('100001', 'Agus Setiawan', 'IT Manager', 'ITE', 'JKT'),
    ('100002', 'Budi Santoso', 'Staff IT', 'ITE', 'JKT'),
    ('100003', 'Siti Rahma', 'Staff Finance', 'FIN', 'JKT'),
    ('100004', 'Dewi Anggraini', 'Kepala Departemen Finance', 'FIN', 'JKT'),
    ('100005', 'Hendra Gunawan', 'Staff HR', 'HRD', 'JKT'),
    ('100006', 'Lina Marlina', 'Staff Cost Control', 'CCT', 'JKT'),
    ('200001', 'Joko Susilo', 'Staff IT Site', 'ITE', 'BPN'),
    ('200002', 'Wahyu Hidayat', 'Operator Produksi', 'PRD', 'BPN'),
    ('200003', 'Rudi Hartono', 'Kepala Teknik', 'PRD', 'BPN');
