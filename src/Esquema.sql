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

-- Kardex (libro de inventario): tipos de movimiento, cabeceras, detalles y existencias por bodega
CREATE TABLE TBL_TIPOMOVINVENT (tipo_mov VARCHAR(3) PRIMARY KEY, descripcion VARCHAR(60), signo INT);
CREATE TABLE TBL_EXISTENCIAS_BODEGA (idbodega VARCHAR(3), codigo VARCHAR(20), existencias DECIMAL(12,2), PRIMARY KEY (idbodega, codigo));
CREATE TABLE TBL_MAESTROMOVINVENT (compania VARCHAR(3), sucursal VARCHAR(3), oficina VARCHAR(3), tipo_mov VARCHAR(3), num_mov BIGINT,
  fecha_mov DATETIME, tx_referencia VARCHAR(200), tipo_idcliente VARCHAR(1), numero_idcliente VARCHAR(13), tipo_documento VARCHAR(3),
  num_documento VARCHAR(20), monto DECIMAL(12,2), idbodega VARCHAR(3), contabilizado VARCHAR(1), fechacontabilizacion DATETIME,
  tipocomprobante VARCHAR(3), numerocomprobante INT, estacionid INT, userid VARCHAR(20), fecharegistro DATETIME,
  fecha_ingreso_aduana DATETIME, dui VARCHAR(20), orden_compra VARCHAR(20), factura_exterior VARCHAR(20), numero_referencia VARCHAR(20),
  fecha_vencimiento_pago DATETIME, fecha_pago DATETIME, idbodegadestino VARCHAR(3), tipo_mov_prod VARCHAR(3), num_mov_prod INT,
  excedente DECIMAL(12,2), tipo_mov_exc VARCHAR(3), num_mov_exc INT, ctcosto VARCHAR(10), cuenta_motivo VARCHAR(20), estado VARCHAR(1),
  seriefactura VARCHAR(20), noautorizacionsri VARCHAR(40), tipo_doc_inv VARCHAR(3), numero_doc_inv VARCHAR(40), tipo_doc_exterior VARCHAR(3),
  serie_factura VARCHAR(40), tipo_causa VARCHAR(5), sucursalasiento VARCHAR(3), oficinaasiento VARCHAR(3), ctcostoasiento VARCHAR(10),
  observaciones VARCHAR(200), PRIMARY KEY (compania, sucursal, oficina, idbodega, tipo_mov, num_mov));
CREATE TABLE TBL_MOVINVENT (compania VARCHAR(3), sucursal VARCHAR(3), oficina VARCHAR(3), tipo_mov VARCHAR(3), num_mov BIGINT,
  codigo_producto VARCHAR(20), secuencial INT, fecha_mov DATETIME, cantidad DECIMAL(12,2), precio DECIMAL(12,4), tx_referencia VARCHAR(200),
  moneda VARCHAR(3), idbodega VARCHAR(3), estacionid INT, userid VARCHAR(20), fechaingreso DATETIME, fob DECIMAL(12,2), flete DECIMAL(12,2),
  otros_costos_importacion DECIMAL(12,2), costo_importacion_unitario DECIMAL(12,2), idbodegadestino VARCHAR(3), saldoexistencias DECIMAL(12,2),
  costopromedio DECIMAL(12,4), otros_gastos_nacionalizacion DECIMAL(12,2), numerosecuencialmovimiento BIGINT, iva_unitario DECIMAL(12,4),
  tbl_movinvent INT, cantidad_total DECIMAL(12,2), estado VARCHAR(10), ice_unitario DECIMAL(12,4), serie_factura VARCHAR(40),
  tipo_causa VARCHAR(5), entero INT, fraccion INT, costo_inv DECIMAL(12,4), costo_total DECIMAL(12,4), costo_unitario DECIMAL(12,4),
  PRIMARY KEY (compania, sucursal, oficina, idbodega, numerosecuencialmovimiento));

-- Planes de conteo de inventario
CREATE TABLE TBL_CAUSAS (cod_causa VARCHAR(5) PRIMARY KEY, descripcion VARCHAR(60), tipo_causa VARCHAR(10), DESCONTABLE VARCHAR(1));
CREATE TABLE PLAN_INVENTARIO (ID_PLAN BIGINT, NOMBRE VARCHAR(100), FECHA_INICIO DATETIME, FECHA_FIN DATETIME, SOLICITANTE VARCHAR(20),
  ESTADO VARCHAR(20), NOCONTEO INT, TIPO VARCHAR(20), DESCONTABLE VARCHAR(1), USUARIO VARCHAR(20), FECHA_CREACION DATETIME,
  USUARIO_MODIFICA VARCHAR(20), FECHA_MODIFICA DATETIME, USUARIO_IMPRESO VARCHAR(20), FECHA_IMPRESO DATETIME, USUARIO_RECONTEO VARCHAR(20),
  FECHA_RECONTEO DATETIME, USUARIO_DESCUENTO VARCHAR(20), FECHA_DESCUENTO DATETIME, USUARIO_FINALIZADO VARCHAR(20), FECHA_FINALIZADO DATETIME,
  OFICINA VARCHAR(3), SUCURSAL VARCHAR(3), IDBODEGA VARCHAR(3), NUMERO_DOCUMENTO VARCHAR(20), PROCESO VARCHAR(20), ORIGEN VARCHAR(5),
  PRIMARY KEY (ID_PLAN, OFICINA, SUCURSAL, IDBODEGA, ORIGEN));
CREATE TABLE PLAN_ARTICULOS (ID_PLAN BIGINT, COD_ARTICULO VARCHAR(20), CLASE VARCHAR(5), LINEA VARCHAR(5), ESTADO VARCHAR(20), CANTIDAD DECIMAL(12,2),
  CONTEO DECIMAL(12,2), DIFERENCIA DECIMAL(12,2), ENTERO INT, FRACCION INT, FECHA_RECONTEO DATETIME, USUARIO_RECONTEO VARCHAR(20),
  FECHA_FINALIZADO DATETIME, USUARIO_FINALIZADO VARCHAR(20), VALORDIFERENCIA DECIMAL(12,2), OFICINA VARCHAR(3), SUCURSAL VARCHAR(3),
  IDBODEGA VARCHAR(3), PROCESO VARCHAR(20), ORIGEN VARCHAR(5), PRIMARY KEY (ID_PLAN, COD_ARTICULO, CLASE, LINEA, OFICINA, SUCURSAL, IDBODEGA, ORIGEN));
CREATE TABLE PLAN_OFICINAS (ID_PLAN BIGINT, SUCURSAL VARCHAR(3), OFICINA VARCHAR(3), IDBODEGA VARCHAR(3), SUCURSAL_CREACION VARCHAR(3),
  OFICINA_CREACION VARCHAR(3), IDBODEGA_CREACION VARCHAR(3), ORIGEN VARCHAR(5),
  PRIMARY KEY (ID_PLAN, SUCURSAL, OFICINA, IDBODEGA, SUCURSAL_CREACION, OFICINA_CREACION, IDBODEGA_CREACION, ORIGEN));
CREATE TABLE PLAN_FACTURACION (ID_PLAN BIGINT, FECHA_INICIO DATETIME, FECHA_FIN DATETIME, ESTADO VARCHAR(20), OFICINA VARCHAR(3),
  SUCURSAL VARCHAR(3), IDBODEGA VARCHAR(3), ORIGEN VARCHAR(5), PRIMARY KEY (ID_PLAN, OFICINA));

-- Grabar facturas, notas de crédito, devoluciones de clientes y ajustes de matriz
CREATE TABLE secuencia (Compania VARCHAR(3), Sucursal VARCHAR(3), Oficina VARCHAR(3), NumeroSerieSucursal VARCHAR(3),
  NumeroSerieOficina VARCHAR(3), tipo_doc VARCHAR(3), IdBodega VARCHAR(3), Numero_Autorizacion_Doc VARCHAR(40), numero_doc BIGINT,
  PRIMARY KEY (Compania, Sucursal, Oficina, NumeroSerieSucursal, NumeroSerieOficina, tipo_doc, IdBodega, Numero_Autorizacion_Doc));
CREATE TABLE tbl_maestrofact (compania VARCHAR(3), sucursal VARCHAR(3), oficina VARCHAR(3), idbodega VARCHAR(3), tipo_documento VARCHAR(3),
  numero_factura BIGINT, Serie_Factura VARCHAR(40), fecha_factura DATETIME, tipo_idcliente VARCHAR(1), numero_idcliente VARCHAR(13),
  totalfactura DECIMAL(12,2), estatus VARCHAR(1), comentario VARCHAR(200), PRIMARY KEY (Serie_Factura));
CREATE TABLE tbl_detallefact (Serie_Factura VARCHAR(40), codigo_producto VARCHAR(20), cantidad DECIMAL(12,2), precio DECIMAL(12,4),
  PRIMARY KEY (Serie_Factura, codigo_producto));
CREATE TABLE TBL_PROMOCIONES_GANADORES (IDPROMGANADOR BIGINT, ID_PROMOCION BIGINT, TIPO_IDCLIENTE VARCHAR(1), NUMERO_IDCLIENTE VARCHAR(13),
  SERIE_FACTURA VARCHAR(40), ESTADOPROCESADO VARCHAR(20), PRIMARY KEY (IDPROMGANADOR));
CREATE TABLE EasyGestionEmpresarial.dbo.tbl_maestrofact_auxiliar (compania VARCHAR(3), sucursal VARCHAR(3), oficina VARCHAR(3),
  Serie_Factura VARCHAR(40), fecha_factura DATETIME, totalfactura DECIMAL(12,2), PRIMARY KEY (Serie_Factura));
