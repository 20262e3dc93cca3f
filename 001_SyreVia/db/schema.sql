-- Tables that SyreVia's SQL names (Ini, Rest, SFTP), in their plainest form.
CREATE TABLE ini (ini_ing_cod varchar(30) NOT NULL, ini_cod varchar(60) NOT NULL, ini_valor varchar(2000), PRIMARY KEY (ini_ing_cod, ini_cod));
CREATE TABLE cnt (cnt_tipo varchar(3) NOT NULL, cnt_serie bigint NOT NULL, cnt_num bigint NOT NULL, PRIMARY KEY (cnt_tipo, cnt_serie));
CREATE TABLE osm (osm_serie integer NOT NULL, osm_num integer NOT NULL, osm_click_ind_integracao char(1), PRIMARY KEY (osm_serie, osm_num));
CREATE TABLE smm (smm_osm_serie integer NOT NULL, smm_osm integer NOT NULL, smm_num integer NOT NULL, smm_ind_click char(1), PRIMARY KEY (smm_osm_serie, smm_osm, smm_num));
CREATE TABLE nwa (nwa_id integer PRIMARY KEY, nwa_xml text);
CREATE TABLE evt (evt_dthr timestamp NOT NULL, evt_usr_login varchar(60), evt_processo varchar(60), evt_registro varchar(2000), evt_gr_ses_id varchar(60));
