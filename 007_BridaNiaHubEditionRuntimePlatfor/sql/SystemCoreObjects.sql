SET sql_mode=ORACLE;

-- eSpaces, tenants, users and permissions
CREATE TABLE ossys_Espace (Id INT AUTO_INCREMENT PRIMARY KEY, Name VARCHAR(50), SS_Key VARCHAR(50), User_Provider_Key VARCHAR(50), Is_Multitenant TINYINT(1) DEFAULT 0, Is_User_Provider TINYINT(1) DEFAULT 0, Version_Id INT);
CREATE TABLE ossys_Espace_Reference (Consumer_Version_Id INT, Producer_SS_Key VARCHAR(50), Published_Prod_Version_Id INT, Kind VARCHAR(50));
CREATE TABLE ossys_Espace_Configuration (Espace_Id INT, Name VARCHAR(50), Val VARCHAR(2000));
CREATE TABLE ossys_Tenant (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, Name VARCHAR(50), Is_Active TINYINT(1) DEFAULT 1);
CREATE TABLE ossys_User (Id INT AUTO_INCREMENT PRIMARY KEY, Tenant_Id INT, Username VARCHAR(50), Password VARCHAR(50), Is_Active TINYINT(1) DEFAULT 1);
CREATE TABLE ossys_Permission_Area (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, SS_Key VARCHAR(50));
CREATE TABLE ossys_User_Permission (User_Id INT, Tenant_Id INT, Permission_Area_Id INT);

-- Parameters, activation, site properties, callbacks, billing
CREATE TABLE ossys_Parameter (Name VARCHAR(100), Val VARCHAR(2000));
CREATE TABLE ossys_Activation (Info VARCHAR(50), Text VARCHAR(2000));
CREATE TABLE ossys_Site_Property_Definition (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, SS_Key VARCHAR(50), Name VARCHAR(50), Data_Type VARCHAR(50), Default_Value VARCHAR(2000), Is_Active TINYINT(1) DEFAULT 1);
CREATE TABLE ossys_Site_Property (Id INT AUTO_INCREMENT PRIMARY KEY, Site_Property_Definition_Id INT, Tenant_Id INT, Property_Value VARCHAR(2000));
CREATE TABLE ossys_Callback_URL (CallbackName VARCHAR(50), MethodName VARCHAR(100), URL VARCHAR(1000), ServiceName VARCHAR(100), ProviderName VARCHAR(100), TenantId INT);
CREATE TABLE ossys_Billing (Instant DATETIME, Session_Id VARCHAR(50), User_Id INT, Tenant_Id INT, Espace_Id INT, Node_Key VARCHAR(50), Msisdn VARCHAR(50), Event VARCHAR(50), Account VARCHAR(50), Description VARCHAR(200), Amount DECIMAL(37,8), Argument_1 VARCHAR(200), Argument_2 VARCHAR(200), Argument_3 VARCHAR(200), Argument_4 VARCHAR(200), Argument_5 VARCHAR(200), Argument_6 VARCHAR(200), Argument_7 VARCHAR(200), Argument_8 VARCHAR(200), Argument_9 VARCHAR(200));

-- SMS entries and phone numbers
CREATE TABLE ossys_SMS_Entry (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, SS_Key VARCHAR(50), Name VARCHAR(50), Is_Active TINYINT(1) DEFAULT 1);
CREATE TABLE ossys_Physical_Number (Id INT AUTO_INCREMENT PRIMARY KEY, Phone_Number VARCHAR(50), Is_Active TINYINT(1) DEFAULT 1);
CREATE TABLE ossys_Virtual_Number (Smsentry_Id INT, Tenant_Id INT, Physical_Number_Id INT, Is_Active TINYINT(1) DEFAULT 1);

-- Timers
CREATE TABLE ossys_Meta_Cyclic_Job (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, SS_Key VARCHAR(50));
CREATE TABLE ossys_Cyclic_Job (Id INT AUTO_INCREMENT PRIMARY KEY, Meta_Cyclic_Job_Id INT, Tenant_Id INT, Schedule VARCHAR(200), Next_Run DATETIME, Last_Run DATETIME, Last_Duration INT, Is_Running_Since DATETIME, Is_Running_By VARCHAR(50));

-- Debugger registration: areas, assemblies, entry points
CREATE TABLE ossys_Area (Id INT AUTO_INCREMENT PRIMARY KEY, Espace_Id INT, User_Id INT);
CREATE TABLE ossys_Assembly (Id INT AUTO_INCREMENT PRIMARY KEY, Area_Id INT, Espace_Id INT, Hash VARCHAR(100), Signature VARCHAR(100), In_Debug TINYINT(1), Debugger_Version VARCHAR(50));
CREATE TABLE ossys_Assembly_Dependency (Assembly_Id INT, Espace_Id INT, Signature_In_Use VARCHAR(100));
CREATE TABLE ossys_Area_Entry_Point (Area_Id INT, Name VARCHAR(100), Is_Default TINYINT(1));

-- Session variables per module
CREATE TABLE ASPStateTempSessionsExtVars (SessionId VARCHAR(50), Variable VARCHAR(100), DataShort VARBINARY(7000), DataLong LONGBLOB);

-- Logs
CREATE TABLE oslog_Error (Id VARCHAR(50), Instant DATETIME, Session_Id VARCHAR(24), User_Id INT, Espace_Id INT, Tenant_Id INT, Message VARCHAR(2000), Stack VARCHAR(2000), Module_Name VARCHAR(15), Server VARCHAR(50), Cycle INT);
CREATE TABLE oslog_General (Instant DATETIME, Session_Id VARCHAR(24), User_Id INT, Espace_Id INT, Tenant_Id INT, Message VARCHAR(200), Message_Type VARCHAR(10), Module_Name VARCHAR(15), Error_Id VARCHAR(50), Cycle INT);
CREATE TABLE oslog_Screen (Instant DATETIME, Session_Id VARCHAR(24), User_Id INT, Espace_Id INT, Tenant_Id INT, Screen VARCHAR(50), Duration INT, Msisdn VARCHAR(20), Screen_Type VARCHAR(10), Executed_By VARCHAR(50), Session_Bytes INT, Session_Requests INT, Viewstate_Bytes INT, Cycle INT);
CREATE TABLE oslog_Cyclic_Job (Instant DATETIME, Espace_Id INT, Tenant_Id INT, Duration INT, Executed_By VARCHAR(50), Cyclic_Job_Key VARCHAR(20), Error_Id VARCHAR(50), Should_Have_Run_At DATETIME, Next_Run DATETIME, Cycle INT);
CREATE TABLE oslog_Sms (Instant DATETIME, Espace_Id INT, Tenant_Id INT, Error_Id VARCHAR(50), User_Id INT, Tenant_Path VARCHAR(56), Screen_Name VARCHAR(50), DLR_Status INT, Large_Account VARCHAR(50), Message VARCHAR(480), Message_Id VARCHAR(50), Connection VARCHAR(50), Custom_1 VARCHAR(50), Custom_2 VARCHAR(50), Custom_3 VARCHAR(50), "TYPE" VARCHAR(2), Custom_Id INT, Original_Message_Id VARCHAR(50), Billing_Description VARCHAR(80), Billing_Code VARCHAR(20), Operator_Code VARCHAR(20), Msisdn VARCHAR(50), Cycle INT);
CREATE TABLE oslog_Web_Service (Instant DATETIME, Duration INT, Name VARCHAR(100), Method VARCHAR(100), Espace_Id INT, Tenant_Id INT, Client_Ip VARCHAR(15), Executed_By VARCHAR(50), Error_Id VARCHAR(50), Cycle INT);
CREATE TABLE oslog_Web_Reference (Instant DATETIME, Espace_Id INT, Tenant_Id INT, Duration INT, Executed_By VARCHAR(50), URL VARCHAR(1000), Error_Id VARCHAR(50), Method VARCHAR(100), Cycle INT);

-- Functions, package and views standing in for Oracle's
DELIMITER $$
CREATE FUNCTION getdate RETURN DATETIME AS BEGIN RETURN NOW(); END;
$$
CREATE PACKAGE oshe_globals AS FUNCTION getidentity RETURN INT; END;
$$
CREATE PACKAGE BODY oshe_globals AS FUNCTION getidentity RETURN INT AS BEGIN RETURN LAST_INSERT_ID(); END; END;
$$
DELIMITER ;
CREATE VIEW user_sequences AS SELECT table_name AS sequence_name FROM information_schema.tables WHERE table_schema = DATABASE() AND table_type = 'SEQUENCE';
