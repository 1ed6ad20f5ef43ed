-- The company's MySQL server: the database Config/AppSettings.cs names, with the tables and
-- columns that Services/MySqlService.cs reads and writes. updated_at is kept by the server's clock.
CREATE DATABASE IF NOT EXISTS CalsaNex2015 CHARACTER SET utf8mb4;
USE CalsaNex2015;

CREATE TABLE IF NOT EXISTS cars (
    id           INT AUTO_INCREMENT PRIMARY KEY,
    make         VARCHAR(50)   NOT NULL,
    model        VARCHAR(50)   NOT NULL,
    year         INT           NOT NULL,
    plate        VARCHAR(20)   NOT NULL UNIQUE,
    category     VARCHAR(30)   NOT NULL,
    daily_rate   DECIMAL(10,2) NOT NULL,
    image_url    VARCHAR(255)  NULL,
    is_available TINYINT(1)    NOT NULL DEFAULT 1,
    seats        INT           NOT NULL DEFAULT 5,
    transmission VARCHAR(20)   NOT NULL DEFAULT 'Auto',
    fuel_type    VARCHAR(20)   NOT NULL DEFAULT 'Petrol',
    description  TEXT          NULL,
    updated_at   DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS rentals (
    id             INT AUTO_INCREMENT PRIMARY KEY,
    car_id         INT           NOT NULL,
    customer_name  VARCHAR(100)  NOT NULL,
    customer_phone VARCHAR(30)   NOT NULL,
    customer_email VARCHAR(100)  NULL,
    start_date     DATE          NOT NULL,
    end_date       DATE          NOT NULL,
    total_amount   DECIMAL(10,2) NOT NULL,
    status         VARCHAR(20)   NOT NULL DEFAULT 'Pending',
    notes          TEXT          NULL,
    created_at     DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP,
    updated_at     DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP,
    FOREIGN KEY (car_id) REFERENCES cars (id)
);
