-- Northwind schema for MySQL / MariaDB: the tables and columns that NWindsSetup maps
-- (Jalrelix/DemoData/NWindsSetup.cs, InitializeDatabase), under the same names.
-- Database and tables only: rows and the database user are set up separately.

CREATE DATABASE IF NOT EXISTS `Northwind` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
USE `Northwind`;

CREATE TABLE IF NOT EXISTS `Categories` (
  `CategoryID` INT NOT NULL AUTO_INCREMENT,
  `CategoryName` VARCHAR(15) NOT NULL,
  `Description` MEDIUMTEXT NULL,
  `Picture` LONGBLOB NULL,
  PRIMARY KEY (`CategoryID`)
);

CREATE TABLE IF NOT EXISTS `Customers` (
  `CustomerID` VARCHAR(5) NOT NULL,
  `CompanyName` VARCHAR(40) NOT NULL,
  `ContactName` VARCHAR(30) NULL,
  `ContactTitle` VARCHAR(30) NULL,
  `Address` VARCHAR(60) NULL,
  `City` VARCHAR(15) NULL,
  `Region` VARCHAR(15) NULL,
  `PostalCode` VARCHAR(10) NULL,
  `Country` VARCHAR(15) NULL,
  `Phone` VARCHAR(24) NULL,
  `Fax` VARCHAR(24) NULL,
  PRIMARY KEY (`CustomerID`)
);

CREATE TABLE IF NOT EXISTS `Employees` (
  `EmployeeID` INT NOT NULL AUTO_INCREMENT,
  `FirstName` VARCHAR(10) NOT NULL,
  `LastName` VARCHAR(20) NOT NULL,
  `Title` VARCHAR(30) NULL,
  `TitleOfCourtesy` VARCHAR(25) NULL,
  `BirthDate` DATETIME NULL,
  `HireDate` DATETIME NULL,
  `Address` VARCHAR(60) NULL,
  `City` VARCHAR(15) NULL,
  `Region` VARCHAR(15) NULL,
  `PostalCode` VARCHAR(10) NULL,
  `Country` VARCHAR(15) NULL,
  `HomePhone` VARCHAR(24) NULL,
  `Extension` VARCHAR(4) NULL,
  `Photo` LONGBLOB NULL,
  `Notes` MEDIUMTEXT NULL,
  `ReportsTo` INT NULL,
  `PhotoPath` VARCHAR(255) NULL,
  PRIMARY KEY (`EmployeeID`)
);

CREATE TABLE IF NOT EXISTS `Region` (
  `RegionID` INT NOT NULL,
  `RegionDescription` VARCHAR(50) NOT NULL,
  PRIMARY KEY (`RegionID`)
);

CREATE TABLE IF NOT EXISTS `Territories` (
  `TerritoryID` VARCHAR(20) NOT NULL,
  `TerritoryDescription` VARCHAR(50) NOT NULL,
  `RegionID` INT NOT NULL,
  PRIMARY KEY (`TerritoryID`)
);

CREATE TABLE IF NOT EXISTS `EmployeeTerritories` (
  `EmployeeID` INT NOT NULL,
  `TerritoryID` VARCHAR(20) NOT NULL,
  PRIMARY KEY (`EmployeeID`, `TerritoryID`)
);

CREATE TABLE IF NOT EXISTS `Shippers` (
  `ShipperID` INT NOT NULL AUTO_INCREMENT,
  `CompanyName` VARCHAR(40) NOT NULL,
  `Phone` VARCHAR(24) NULL,
  PRIMARY KEY (`ShipperID`)
);

CREATE TABLE IF NOT EXISTS `Suppliers` (
  `SupplierID` INT NOT NULL AUTO_INCREMENT,
  `CompanyName` VARCHAR(40) NOT NULL,
  `ContactName` VARCHAR(30) NULL,
  `ContactTitle` VARCHAR(30) NULL,
  `Address` VARCHAR(60) NULL,
  `City` VARCHAR(15) NULL,
  `Region` VARCHAR(15) NULL,
  `PostalCode` VARCHAR(10) NULL,
  `Country` VARCHAR(15) NULL,
  `Phone` VARCHAR(24) NULL,
  `Fax` VARCHAR(24) NULL,
  `HomePage` MEDIUMTEXT NULL,
  PRIMARY KEY (`SupplierID`)
);

CREATE TABLE IF NOT EXISTS `Products` (
  `ProductID` INT NOT NULL AUTO_INCREMENT,
  `ProductName` VARCHAR(40) NOT NULL,
  `SupplierID` INT NULL,
  `CategoryID` INT NULL,
  `QuantityPerUnit` VARCHAR(20) NULL,
  `UnitPrice` DECIMAL(10,4) NULL DEFAULT 0,
  `UnitsInStock` SMALLINT NULL DEFAULT 0,
  `UnitsOnOrder` SMALLINT NULL DEFAULT 0,
  `ReorderLevel` SMALLINT NULL DEFAULT 0,
  `Discontinued` BIT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ProductID`)
);

CREATE TABLE IF NOT EXISTS `Orders` (
  `OrderID` INT NOT NULL AUTO_INCREMENT,
  `CustomerID` VARCHAR(5) NULL,
  `EmployeeID` INT NULL,
  `OrderDate` DATETIME NULL,
  `RequiredDate` DATETIME NULL,
  `ShippedDate` DATETIME NULL,
  `ShipVia` INT NULL,
  `Freight` DECIMAL(10,4) NULL DEFAULT 0,
  `ShipName` VARCHAR(40) NULL,
  `ShipAddress` VARCHAR(60) NULL,
  `ShipCity` VARCHAR(15) NULL,
  `ShipRegion` VARCHAR(15) NULL,
  `ShipPostalCode` VARCHAR(10) NULL,
  `ShipCountry` VARCHAR(15) NULL,
  PRIMARY KEY (`OrderID`)
);

CREATE TABLE IF NOT EXISTS `Order Details` (
  `OrderID` INT NOT NULL,
  `ProductID` INT NOT NULL,
  `UnitPrice` DECIMAL(10,4) NOT NULL DEFAULT 0,
  `Quantity` SMALLINT NOT NULL DEFAULT 1,
  `Discount` REAL NOT NULL DEFAULT 0,
  PRIMARY KEY (`OrderID`, `ProductID`)
);

CREATE TABLE IF NOT EXISTS `Times` (
  `Date` DATETIME NOT NULL,
  `Week` INT NULL,
  `Month` INT NULL,
  `Quarter` INT NULL,
  `Year` INT NULL,
  PRIMARY KEY (`Date`)
);
