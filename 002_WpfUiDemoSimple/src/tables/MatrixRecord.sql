-- Calibration matrices by sensor serial number (MysqlMatrixHelper), in the database named by its connection string.
CREATE TABLE IF NOT EXISTS MatrixRecord (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SID VARCHAR(64),
    Matrix TEXT,
    RecordTime DATETIME,
    DeviceNumber VARCHAR(64),
    INDEX idx_sid (SID)
) DEFAULT CHARSET = utf8mb4;
