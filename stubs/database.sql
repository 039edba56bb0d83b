-- Stand-in for the product's SQL Server database, on MariaDB: the database and its login (web.config's values),
-- the tables with only the columns the site reads and writes, the NextIncrement routine, and the rows the pages need.
DROP DATABASE IF EXISTS physref;
CREATE DATABASE physref CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'physref'@'localhost' IDENTIFIED BY 'physref';
CREATE USER IF NOT EXISTS 'physref'@'127.0.0.1' IDENTIFIED BY 'physref';
GRANT ALL ON physref.* TO 'physref'@'localhost';
GRANT ALL ON physref.* TO 'physref'@'127.0.0.1';
USE physref;

CREATE TABLE syslogin (link INT AUTO_INCREMENT PRIMARY KEY, initials VARCHAR(10));
CREATE TABLE rs_list (link INT AUTO_INCREMENT PRIMARY KEY, descript VARCHAR(60));
CREATE TABLE html_ed (
    link INT AUTO_INCREMENT PRIMARY KEY,
    cd VARCHAR(20),
    access_opt VARCHAR(60),
    alternateLanguage BOOLEAN DEFAULT 0,
    fac_cd VARCHAR(10),
    l_syslogin INT,
    l_drFilter INT,
    l_drInfo INT,
    c40 VARCHAR(20), c41 VARCHAR(20), c42 VARCHAR(20),
    cartBtnTxt VARCHAR(40), purchaseBtnTxt VARCHAR(40), callBtnTxt VARCHAR(40), delBtnTxt VARCHAR(40), enrBtnTxt VARCHAR(40),
    CallbackDisclaimer TEXT,
    l_actionopdr INT,
    l_actiongpdr INT,
    actionntdr VARCHAR(250)
);
CREATE TABLE drname (link INT AUTO_INCREMENT PRIMARY KEY, dr_id VARCHAR(10), dr_fname VARCHAR(30), dr_lname VARCHAR(30), drtitle VARCHAR(10));
CREATE TABLE msl_hits (link INT AUTO_INCREMENT PRIMARY KEY, dte VARCHAR(10), time VARCHAR(8), page VARCHAR(30), dr_id VARCHAR(10));
CREATE TABLE staname (cd VARCHAR(2), txt VARCHAR(30));
CREATE TABLE sf_tab (id VARCHAR(10), code VARCHAR(10), descript VARCHAR(40));
CREATE TABLE rs_brchr (link INT AUTO_INCREMENT PRIMARY KEY, descript VARCHAR(60), inactive BOOLEAN NOT NULL DEFAULT 0);
CREATE TABLE sysmsl2 (next_cbid INT);
CREATE TABLE echo_version (version VARCHAR(10));
CREATE TABLE sysincr (fieldname VARCHAR(25) PRIMARY KEY, nextval INT);
CREATE TABLE patient (
    link INT AUTO_INCREMENT PRIMARY KEY,
    pat_id VARCHAR(10), title VARCHAR(20), first_name VARCHAR(30), last_name VARCHAR(30), birthdate VARCHAR(10),
    address VARCHAR(60), address2 VARCHAR(60), city VARCHAR(30), state VARCHAR(2), zip VARCHAR(10),
    email VARCHAR(60), phone VARCHAR(15), phone2 VARCHAR(15), extension2 VARCHAR(10)
);
CREATE TABLE rf_tick (
    link INT AUTO_INCREMENT PRIMARY KEY,
    l_sf_pop INT, l_on_call INT, oper_init VARCHAR(10), actionop VARCHAR(10), tic_dtet DATETIME,
    summary1 VARCHAR(250), summary2 VARCHAR(250), summary3 VARCHAR(250), note TEXT,
    l_usr_act INT, l_usr_grp INT, how_heard VARCHAR(10)
);
CREATE TABLE rf_cbhst (
    link INT AUTO_INCREMENT PRIMARY KEY,
    l_pop_call INT, l_pop_pat INT, l_usr_act INT, l_usr_init INT, l_usr_grp INT, dtet_in DATETIME,
    cb_type VARCHAR(2), phone VARCHAR(15), notes TEXT, cb_dtet VARCHAR(30), cb_id INT
);

DELIMITER //
CREATE FUNCTION NextIncrement(inFieldName VARCHAR(25), inQuantity INT) RETURNS INT
BEGIN
    UPDATE sysincr SET nextval = nextval + inQuantity WHERE fieldname = inFieldName;
    RETURN (SELECT nextval FROM sysincr WHERE fieldname = inFieldName);
END//
DELIMITER ;

INSERT INTO syslogin (link, initials) VALUES (1, 'WEB'), (2, 'CCOP'), (3, 'CCGRP');
INSERT INTO rs_list (link, descript) VALUES (1, 'Physician profile');
INSERT INTO html_ed (cd, access_opt, alternateLanguage, fac_cd, l_syslogin, l_drFilter, l_drInfo,
    cartBtnTxt, purchaseBtnTxt, callBtnTxt, delBtnTxt, enrBtnTxt, CallbackDisclaimer, l_actionopdr, l_actiongpdr, actionntdr) VALUES
('PHYREF', 'NNNNNNNNNNNNNNNNNYY', 0, 'MAIN', 1, 1, 1, 'Add to Cart', 'Purchase', 'Request a Callback', 'Delete', 'Enroll',
    CONCAT('A nurse will call you back within one business day.', CHAR(13), CHAR(10), 'In an emergency, call 911.'), 2, 3, 'Web callback request'),
('PHYREFM', 'NNNNNNNNNNNNNNNNNYY', 1, 'MAIN', 1, 1, 1, 'Agregar', 'Comprar', 'Solicitar llamada', 'Borrar', 'Inscribir',
    'Una enfermera le llamará.', 2, 3, 'Solicitud por web');
INSERT INTO drname (dr_id, dr_fname, dr_lname, drtitle) VALUES
('1001', 'Alice', 'Moreno', 'MD'), ('1002', 'Brian', 'Okafor', 'DO'), ('1003', 'Carla', 'Jensen', 'MD');
INSERT INTO staname (cd, txt) VALUES ('CA', 'California'), ('NY', 'New York'), ('TX', 'Texas');
INSERT INTO sf_tab (id, code, descript) VALUES ('hwhrd', 'TV', 'Television'), ('hwhrd', 'WEB', 'Web site'), ('hwhrd', 'FRND', 'Friend'), ('other', 'X', 'Not a how-heard code');
INSERT INTO rs_brchr (descript, inactive) VALUES ('Heart Health', 0), ('Diabetes Care', 0), ('Healthy Aging', 0), ('Retired brochure', 1);
INSERT INTO sysmsl2 (next_cbid) VALUES (100);
INSERT INTO echo_version (version) VALUES ('7.5');
INSERT INTO sysincr (fieldname, nextval) VALUES ('NextPat_ID', 5000);
