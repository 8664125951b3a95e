-- Esquema de LogicaDatos_PV: las tablas y columnas que nombran las consultas y el código de filas de la
-- librería, en su forma más simple. La base principal del punto de venta es la de la conexión; las otras
-- bases se nombran como en las consultas (Base.dbo.tabla).
CREATE DATABASE EasyGestionEmpresarial;
CREATE DATABASE MedicacionFrecuente;
CREATE DATABASE EasyPagos;

-- EasyGestionEmpresarial: compañía, sucursales, oficinas y usuarios por bodega
CREATE TABLE EasyGestionEmpresarial.dbo.tbl_pais (idpais VARCHAR(5) PRIMARY KEY, descripcion VARCHAR(60));
CREATE TABLE EasyGestionEmpresarial.dbo.tbl_ciudad (ciudad VARCHAR(5) PRIMARY KEY, descripcion VARCHAR(60));
CREATE TABLE EasyGestionEmpresarial.dbo.sucursal (sucursal VARCHAR(3) PRIMARY KEY, nombre VARCHAR(60), compania VARCHAR(3));
CREATE TABLE EasyGestionEmpresarial.dbo.oficina (oficina VARCHAR(3) PRIMARY KEY, sucursal VARCHAR(3), nombre VARCHAR(60),
  establecimiento_SRI VARCHAR(3), direccion1 VARCHAR(100), correo_electronico VARCHAR(60), estado VARCHAR(1),
  es_franquicia VARCHAR(1), tipo_idfranquiciado VARCHAR(1), numero_idfranquiciado VARCHAR(13), tipo_idfranquiciado_real VARCHAR(1),
  numero_idfranquiciado_real VARCHAR(13), telefono1 VARCHAR(15), telefono2 VARCHAR(15), pais VARCHAR(5), canton VARCHAR(5),
  nombre_comercial VARCHAR(60));
CREATE TABLE EasyGestionEmpresarial.dbo.tbl_UsuariosBodega (usuario VARCHAR(20), Oficina VARCHAR(3), IdBodega VARCHAR(3),
  PRIMARY KEY (usuario, Oficina));
CREATE TABLE EasyGestionEmpresarial.dbo.tbl_ambiente (compania VARCHAR(3) PRIMARY KEY, nombre_compania VARCHAR(60),
  direccionempresa1 VARCHAR(100), iva DECIMAL(5,2), ice DECIMAL(5,2), rucempresa VARCHAR(13), telefonoempresa VARCHAR(15),
  pais VARCHAR(5), provincia VARCHAR(5), ciudad VARCHAR(5), codigo_moneda VARCHAR(3), autorizacionsri VARCHAR(20),
  fecfinautorizacion DATETIME, resolucion_contrib_especial VARCHAR(20), tiene_iva_inspublica VARCHAR(1), VALOR_GENERAFACTURA DECIMAL(12,2));

-- Devoluciones de farmacias
CREATE TABLE PV_CAB_DEVFARMACIAS (IDDEVOLUCIONES INT, SECUENCIA INT, TIPO_MOVIMIENTO VARCHAR(3), FECHA_DEVOLUCION DATETIME,
  COD_CAUSA VARCHAR(5), DESCONTABLE VARCHAR(1), OFICINA VARCHAR(3), IDBODEGA VARCHAR(3), USUARIO VARCHAR(20), ESTADO VARCHAR(10),
  PRIMARY KEY (IDDEVOLUCIONES, SECUENCIA));
CREATE TABLE PV_DET_DEVFARMACIAS (IDDEVOLUCIONES INT, SECUENCIA INT, CODIGO_PRODUCTO VARCHAR(20), CANTIDAD DECIMAL(12,2),
  VALORDIFERENCIA DECIMAL(12,2), PRIMARY KEY (IDDEVOLUCIONES, SECUENCIA, CODIGO_PRODUCTO));
CREATE TABLE CONVENIO_FACTURAS (Serie_Factura VARCHAR(20), CODIGO_CONVENIO VARCHAR(10), PORCENTAJE DECIMAL(5,2),
  PRIMARY KEY (Serie_Factura, CODIGO_CONVENIO));

-- Artículos
CREATE TABLE tbl_clases (clase VARCHAR(5) PRIMARY KEY, descripcion VARCHAR(60));
CREATE TABLE tbl_lineas (clase VARCHAR(5), linea VARCHAR(5), descripcion VARCHAR(60), PRIMARY KEY (clase, linea));
CREATE TABLE tbl_articulos (codigo VARCHAR(20) PRIMARY KEY, descripcion VARCHAR(100), clase VARCHAR(5), linea VARCHAR(5),
  existencias DECIMAL(12,2) DEFAULT 0, valor_POS INT DEFAULT 1, ES_VIRTUAL VARCHAR(1) DEFAULT 'N', estado VARCHAR(10));
