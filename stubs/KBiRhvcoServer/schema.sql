-- Data of the stand-in server: loaded into an in-memory database at start.
CREATE TABLE usuarios (usuario TEXT PRIMARY KEY, clave TEXT NOT NULL, nombre TEXT NOT NULL);
INSERT INTO usuarios VALUES ('admin', 'secreto', 'Administrador'), ('ana', 'clave1', 'Ana Torres');

CREATE TABLE programas (codigo TEXT PRIMARY KEY, ruta TEXT NOT NULL);
INSERT INTO programas VALUES ('NOM001', '/kactus/nomina.exe'), ('CON002', '/kactus/contabilidad.exe');

CREATE TABLE salidas (programa TEXT, usuario TEXT, fecha TEXT);
CREATE TABLE rmt (usuario TEXT, dato TEXT);

-- Data tables: every other table is a provider.
CREATE TABLE clientes (id INTEGER PRIMARY KEY, nombre TEXT, ciudad TEXT);
INSERT INTO clientes VALUES (1, 'Andes SA', 'Bogota'), (2, 'Caribe Ltda', 'Cartagena'), (3, 'Pacifico SAS', 'Cali');

CREATE TABLE productos (codigo TEXT PRIMARY KEY, descripcion TEXT, precio REAL);
INSERT INTO productos VALUES ('P1', 'Papel', 12.5), ('P2', 'Lapiz', 1.2);
