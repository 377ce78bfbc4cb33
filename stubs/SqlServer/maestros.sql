-- Stand-in for the SQL Server database Maestros, on MariaDB (loaded by stubs/setup.sh; each load
-- starts it anew). stubs/SqlServer hands the program's batches and procedure calls to it.
DROP DATABASE IF EXISTS Maestros;
CREATE DATABASE Maestros CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'sa'@'localhost' IDENTIFIED BY 'DB_PASSWORD';
ALTER USER 'sa'@'localhost' IDENTIFIED BY 'DB_PASSWORD';
GRANT ALL PRIVILEGES ON Maestros.* TO 'sa'@'localhost';
USE Maestros;

CREATE TABLE PriEnvioCorreoVigia (correo VARCHAR(200) NOT NULL);
INSERT INTO PriEnvioCorreoVigia VALUES ('operaciones@monitor.example'), ('sistemas@monitor.example');

CREATE TABLE PriParametrosEmailTrans (keySendinBlue VARCHAR(200) NOT NULL);
INSERT INTO PriParametrosEmailTrans VALUES ('SENDINBLUE_API_KEY');

CREATE TABLE PriPlantillaEmailTransac (plantilla VARCHAR(20) NOT NULL, subject VARCHAR(100) NOT NULL, modulo VARCHAR(50) NOT NULL);
INSERT INTO PriPlantillaEmailTransac VALUES ('7', 'Recursos', 'Vigia'), ('8', 'Api10', 'Vigia');

CREATE TABLE PriEstadoVigia (instancia INT PRIMARY KEY, estado INT NOT NULL);

DELIMITER //
CREATE PROCEDURE sp_KhipuEstadoVigiaUpsert(IN p_estado INT, IN p_instancia INT, OUT p_mensaje VARCHAR(100))
BEGIN
  IF EXISTS (SELECT 1 FROM PriEstadoVigia WHERE instancia = p_instancia) THEN
    UPDATE PriEstadoVigia SET estado = p_estado WHERE instancia = p_instancia;
    SET p_mensaje = 'Actualizado';
  ELSE
    INSERT INTO PriEstadoVigia (instancia, estado) VALUES (p_instancia, p_estado);
    SET p_mensaje = 'Insertado';
  END IF;
END //
CREATE PROCEDURE sp_KhipuActualizarEstadoVigia(IN p_estado INT, IN p_instancia INT, OUT p_mensaje VARCHAR(100))
BEGIN
  IF EXISTS (SELECT 1 FROM PriEstadoVigia WHERE instancia = p_instancia) THEN
    UPDATE PriEstadoVigia SET estado = p_estado WHERE instancia = p_instancia;
    SET p_mensaje = 'Actualizado';
  ELSE
    SET p_mensaje = 'Instancia no registrada';
  END IF;
END //
DELIMITER ;
