-- Tables of the e-mail queue that MonitorEmailEml reads (with ini and cnt of SyreVia's schema).
-- eml_destinatario, eml_assunto, eml_texto and eml_bcc hold Base64 of UTF-8 text.
CREATE TABLE eml (eml_cod integer PRIMARY KEY, eml_destinatario text, eml_assunto text, eml_texto text, eml_bcc text, eml_status char(1) NOT NULL);
CREATE TABLE img (img_cod integer PRIMARY KEY, img_nome varchar(200), img_extensao varchar(10), img_imagem bytea);
CREATE TABLE eml_anx (e_anx_eml_cod integer NOT NULL, e_anx_img_cod integer NOT NULL, PRIMARY KEY (e_anx_eml_cod, e_anx_img_cod));
CREATE TABLE eml_env (e_env_cod integer PRIMARY KEY, e_env_eml_cod integer NOT NULL, e_env_dthr timestamp NOT NULL, e_env_ind_sucesso char(1) NOT NULL, e_env_erro text);
