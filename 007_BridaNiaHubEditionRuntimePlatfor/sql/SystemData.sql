SET sql_mode=ORACLE;

-- eSpaces and tenants
INSERT INTO ossys_Espace (Id, Name, SS_Key, User_Provider_Key, Is_Multitenant, Is_User_Provider, Version_Id) VALUES (1, 'ServiceCenter', 'b9c806e7-5b5e-4ae9-ad74-1d8486ef1f20', 'b9c806e7-5b5e-4ae9-ad74-1d8486ef1f20', 0, 1, 1);
INSERT INTO ossys_Espace (Id, Name, SS_Key, User_Provider_Key, Is_Multitenant, Is_User_Provider, Version_Id) VALUES (2, 'Example', 'd4aa4ed8-1974-4d85-ac55-436c63226957', 'd4aa4ed8-1974-4d85-ac55-436c63226957', 0, 1, 2);
INSERT INTO ossys_Tenant (Id, Espace_Id, Name, Is_Active) VALUES (1, 1, 'ServiceCenter', 1);
INSERT INTO ossys_Tenant (Id, Espace_Id, Name, Is_Active) VALUES (2, 2, 'Example', 1);

-- Platform user (password: admin)
INSERT INTO ossys_User (Id, Tenant_Id, Username, Password, Is_Active) VALUES (1, 1, 'admin', '06697388F0062907D6465E86D916BEAE', 1);

-- Parameters
INSERT INTO ossys_Parameter (Name, Val) VALUES ('Cache.ControlPath', '/tmp/backend-cache');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('LogServer.Db.CycleSize', '9');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('BridaNia.HubEdition.Log.Asynchronous', 'False');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('CompilerService.HostName', '127.0.0.1');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('CompilerService.Port', '8050');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('CompilerService.Uri', 'CompilerService');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('ApplicationServerPort', '8080');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('BridaNia.HubEdition.InternalNetwork.IPAdresses', '127.0.0.1');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('BridaNia.HubEdition.WAPHistorySize', '10');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('ServerKind', 'IIS');
INSERT INTO ossys_Parameter (Name, Val) VALUES ('Service.WaitForDebugger', 'False');
COMMIT;
