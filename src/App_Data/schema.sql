-- The database, standing in for the SQL Server one: start.sh creates App_Data/Database1.sqlite from this file.
CREATE TABLE users (Id INTEGER PRIMARY KEY AUTOINCREMENT, name nvarchar(50), username nvarchar(50), password nvarchar(100), fav_color nvarchar(50));
CREATE TABLE test_table (test_id int PRIMARY KEY NOT NULL, test_name nvarchar(50), test_rate int, isAvailable nvarchar(1));
CREATE TABLE patient (patient_Id INTEGER PRIMARY KEY AUTOINCREMENT, patient_name nvarchar(50), patient_gender nvarchar(10), patient_age int, patient_phone nvarchar(11), date nvarchar(10), addedby int NOT NULL);
CREATE TABLE "Table" (patient_test_id INTEGER PRIMARY KEY AUTOINCREMENT, patient_id int NOT NULL, test_id int NOT NULL, test_name nvarchar(50), test_rate int);
