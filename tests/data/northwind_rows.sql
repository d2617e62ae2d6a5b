-- A handful of Northwind rows for the tests (load after Jalrelix/DemoData/sql/northwind_schema.sql).
-- Every order reaches a customer, an employee, a shipper and products with a category and a
-- supplier, so no inner join of NWindsSetup's join set drops it.
--
-- Revenue per order line is ROUND(UnitPrice * Quantity) (NWindsSetup's "Revenue"):
--   Germany: 10248 Chai 18.00 x 10 = 180, Queso Cabrales 21.00 x 5 = 105 (ALFKI, Berlin)
--            10249 Chang 19.00 x 20 = 380                              (BLAUS, Mannheim)   -> 665
--   France:  10250 Chef Anton's 22.00 x 10 = 220, Chai 14.40 x 7 = 100.80 -> 101 (BONAP) -> 321
--   USA:     10251 Chang 19.00 x 12 = 228                              (GREAL, Eugene OR)
--            10252 Queso Cabrales 21.00 x 40 = 840, Chef Anton's 22.00 x 5 = 110 (GREAL) -> 1178
--   Total 2164. Orders per country: Germany 2, France 1, USA 2.

USE `Northwind`;

DELETE FROM `Order Details`;
DELETE FROM `Orders`;
DELETE FROM `Products`;
DELETE FROM `Categories`;
DELETE FROM `Suppliers`;
DELETE FROM `Shippers`;
DELETE FROM `EmployeeTerritories`;
DELETE FROM `Territories`;
DELETE FROM `Region`;
DELETE FROM `Employees`;
DELETE FROM `Customers`;
DELETE FROM `Times`;

INSERT INTO `Categories` (`CategoryID`, `CategoryName`, `Description`) VALUES
  (1, 'Beverages', 'Soft drinks, coffees, teas, beers, and ales'),
  (2, 'Condiments', 'Sweet and savory sauces, relishes, spreads, and seasonings'),
  (4, 'Dairy Products', 'Cheeses');

INSERT INTO `Suppliers` (`SupplierID`, `CompanyName`, `ContactName`, `City`, `Country`) VALUES
  (1, 'Exotic Liquids', 'Charlotte Cooper', 'London', 'UK'),
  (2, 'New Orleans Cajun Delights', 'Shelley Burke', 'New Orleans', 'USA'),
  (5, 'Cooperativa de Quesos ''Las Cabras''', 'Antonio del Valle Saavedra', 'Oviedo', 'Spain');

INSERT INTO `Products` (`ProductID`, `ProductName`, `SupplierID`, `CategoryID`, `QuantityPerUnit`, `UnitPrice`, `UnitsInStock`, `UnitsOnOrder`, `ReorderLevel`, `Discontinued`) VALUES
  (1, 'Chai', 1, 1, '10 boxes x 20 bags', 18.00, 39, 0, 10, 0),
  (2, 'Chang', 1, 1, '24 - 12 oz bottles', 19.00, 17, 40, 25, 0),
  (4, 'Chef Anton''s Cajun Seasoning', 2, 2, '48 - 6 oz jars', 22.00, 53, 0, 0, 0),
  (11, 'Queso Cabrales', 5, 4, '1 kg pkg.', 21.00, 22, 30, 30, 0);

INSERT INTO `Shippers` (`ShipperID`, `CompanyName`, `Phone`) VALUES
  (1, 'Speedy Express', '(503) 555-9831'),
  (2, 'United Package', '(503) 555-3199');

INSERT INTO `Employees` (`EmployeeID`, `FirstName`, `LastName`, `Title`, `TitleOfCourtesy`, `City`, `Region`, `Country`, `ReportsTo`) VALUES
  (1, 'Nancy', 'Davolio', 'Sales Representative', 'Ms.', 'Seattle', 'WA', 'USA', 2),
  (2, 'Andrew', 'Fuller', 'Vice President, Sales', 'Dr.', 'Tacoma', 'WA', 'USA', NULL);

INSERT INTO `Region` (`RegionID`, `RegionDescription`) VALUES
  (1, 'Eastern'),
  (2, 'Western');

INSERT INTO `Territories` (`TerritoryID`, `TerritoryDescription`, `RegionID`) VALUES
  ('98004', 'Bellevue', 2),
  ('01581', 'Westboro', 1);

INSERT INTO `EmployeeTerritories` (`EmployeeID`, `TerritoryID`) VALUES
  (1, '98004'),
  (2, '01581');

INSERT INTO `Customers` (`CustomerID`, `CompanyName`, `ContactName`, `ContactTitle`, `Address`, `City`, `Region`, `PostalCode`, `Country`, `Phone`) VALUES
  ('ALFKI', 'Alfreds Futterkiste', 'Maria Anders', 'Sales Representative', 'Obere Str. 57', 'Berlin', NULL, '12209', 'Germany', '030-0074321'),
  ('BLAUS', 'Blauer See Delikatessen', 'Hanna Moos', 'Sales Representative', 'Forsterstr. 57', 'Mannheim', NULL, '68306', 'Germany', '0621-08460'),
  ('BONAP', 'Bon app''', 'Laurence Lebihan', 'Owner', '12, rue des Bouchers', 'Marseille', NULL, '13008', 'France', '91.24.45.40'),
  ('GREAL', 'Great Lakes Food Market', 'Howard Snyder', 'Marketing Manager', '2732 Baker Blvd.', 'Eugene', 'OR', '97403', 'USA', '(503) 555-7555');

INSERT INTO `Orders` (`OrderID`, `CustomerID`, `EmployeeID`, `OrderDate`, `RequiredDate`, `ShippedDate`, `ShipVia`, `Freight`, `ShipName`, `ShipCity`, `ShipCountry`) VALUES
  (10248, 'ALFKI', 1, '1997-01-15', '1997-02-12', '1997-01-20', 1, 32.38, 'Alfreds Futterkiste', 'Berlin', 'Germany'),
  (10249, 'BLAUS', 2, '1997-02-10', '1997-03-10', '1997-02-14', 2, 11.61, 'Blauer See Delikatessen', 'Mannheim', 'Germany'),
  (10250, 'BONAP', 1, '1997-03-05', '1997-04-02', '1997-03-11', 1, 65.83, 'Bon app''', 'Marseille', 'France'),
  (10251, 'GREAL', 2, '1997-04-20', '1997-05-18', '1997-04-25', 2, 41.34, 'Great Lakes Food Market', 'Eugene', 'USA'),
  (10252, 'GREAL', 1, '1998-01-12', '1998-02-09', '1998-01-16', 1, 51.30, 'Great Lakes Food Market', 'Eugene', 'USA');

INSERT INTO `Order Details` (`OrderID`, `ProductID`, `UnitPrice`, `Quantity`, `Discount`) VALUES
  (10248, 1, 18.00, 10, 0),
  (10248, 11, 21.00, 5, 0),
  (10249, 2, 19.00, 20, 0),
  (10250, 4, 22.00, 10, 0),
  (10250, 1, 14.40, 7, 0),
  (10251, 2, 19.00, 12, 0),
  (10252, 11, 21.00, 40, 0),
  (10252, 4, 22.00, 5, 0);

INSERT INTO `Times` (`Date`, `Week`, `Month`, `Quarter`, `Year`) VALUES
  ('1997-01-15', 3, 1, 1, 1997),
  ('1997-02-10', 7, 2, 1, 1997),
  ('1997-03-05', 10, 3, 1, 1997),
  ('1997-04-20', 17, 4, 2, 1997),
  ('1998-01-12', 3, 1, 1, 1998);
