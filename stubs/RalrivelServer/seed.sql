-- Seed of the Ralrivel server stand-in: loaded into a fresh in-memory database at each start.
-- Column types are the SQL Server type names the app's MobileDBSchemaColumn rows carry; dates are
-- FENREBEX date text (yyyy-MM-ddTHH:mm:ss.fff, UTC).

-- ---------------------------------------------------------------- server and users
CREATE TABLE ServerSetting (SettingKey NVARCHAR PRIMARY KEY, Value NVARCHAR NOT NULL);
INSERT INTO ServerSetting VALUES ('MobileProVersion', '25'), ('RalrivelVersion', '2026.1 (stand-in)');

CREATE TABLE RalrivelUser (
    UserID NVARCHAR PRIMARY KEY COLLATE NOCASE, Password NVARCHAR NOT NULL, KBAccess NVARCHAR NOT NULL DEFAULT 'Internal',
    UserType NVARCHAR NOT NULL DEFAULT 'Employee', FPMobileGPSTracking NVARCHAR NOT NULL DEFAULT 'Default Off',
    WipeMobileDataOnNextLogin INT NOT NULL DEFAULT 0, LockOutUser INT NOT NULL DEFAULT 0, EmployeeCode NVARCHAR NOT NULL);
INSERT INTO RalrivelUser (UserID, Password, EmployeeCode) VALUES ('tech', 'tech123', 'EMP001');
INSERT INTO RalrivelUser (UserID, Password, EmployeeCode, LockOutUser) VALUES ('locked', 'locked123', 'EMP002', 1);
INSERT INTO RalrivelUser (UserID, Password, EmployeeCode) VALUES ('tech2', 'tech2123', 'EMP003');

CREATE TABLE UserSession (SessionInfoToken NVARCHAR PRIMARY KEY, UserID NVARCHAR NOT NULL, CreateDate DATETIME NOT NULL);
CREATE TABLE UserProfileMobileDevice (ID INTEGER PRIMARY KEY AUTOINCREMENT, UserID NVARCHAR NOT NULL, AppInstallDate NVARCHAR NOT NULL,
    OS NVARCHAR, OSVersion NVARCHAR, AppVersion NVARCHAR, DeviceModel NVARCHAR, LastLoginDate DATETIME, LastSequence INT, UNIQUE (UserID, AppInstallDate));
CREATE TABLE UserTermsAndConditionsAgreement (ID INTEGER PRIMARY KEY AUTOINCREMENT, UserID NVARCHAR NOT NULL, AcceptanceDateTime DATETIME NOT NULL);
CREATE TABLE AttachmentDocument (DocumentIndex INT PRIMARY KEY, Content BLOB NOT NULL, Thumbnail BLOB);
CREATE TABLE ItemLocationQuantity (BCItemNumber NVARCHAR NOT NULL, Location NVARCHAR NOT NULL, Quantity INT NOT NULL, PRIMARY KEY (BCItemNumber, Location));
INSERT INTO ItemLocationQuantity VALUES ('PUMP-100', 'MAIN', 12), ('PUMP-100', 'VAN-01', 1), ('FILTER-20', 'MAIN', 40);

-- ---------------------------------------------------------------- application settings (MobilePro.*)
CREATE TABLE MobileProApplicationSetting (SettingKey NVARCHAR PRIMARY KEY, Value NVARCHAR NOT NULL, DataType NVARCHAR NOT NULL,
    Comments NVARCHAR NOT NULL DEFAULT '', SelectList NVARCHAR NOT NULL DEFAULT '', IsLocked INT NOT NULL DEFAULT 1,
    DisplayOrder INT NOT NULL DEFAULT 0, TextValue NVARCHAR, Label NVARCHAR, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO MobileProApplicationSetting (SettingKey, Value, DataType, SelectList, IsLocked, DisplayOrder, TextValue, Label) VALUES
 ('MobilePro.ErrorLoggingErrorSeverity', 'Info', 'Select', 'Error;Warning;Info;Verbose', 0, 1, NULL, 'Error logging level'),
 ('MobilePro.NotificationErrorSeverity', 'Error', 'Select', 'Error;Warning;Info;Verbose', 0, 2, NULL, 'Notify errors at level'),
 ('MobilePro.ProjectSyncLevel', 'My Projects', 'Select', 'My Projects;All Projects', 0, 3, NULL, 'Project sync level'),
 ('MobilePro.EnableCalendar', 'No', 'Select', 'Yes;No', 0, 4, NULL, 'Copy appointments to the calendar'),
 ('MobilePro.CalendarName', 'Ralrivel MobilePro', 'String', '', 0, 5, NULL, 'Calendar name'),
 ('MobilePro.CalendarReminderOffsetInMins', '15', 'Integer', '', 0, 6, NULL, 'Calendar reminder (minutes)'),
 ('MobilePro.BackgroundSyncFrequencyMinutes', '15', 'Integer', '', 1, 10, NULL, 'Background sync every (minutes)'),
 ('MobilePro.KeepHistoryInDays', '30', 'Integer', '', 1, 11, NULL, 'Keep history (days)'),
 ('MobilePro.SyncAheadInDays', '14', 'Integer', '', 1, 12, NULL, 'Sync ahead (days)'),
 ('MobilePro.HistoryRecordCount', '5', 'Integer', '', 1, 13, NULL, 'History records per item'),
 ('MobilePro.AutomaticHistorySync', 'Yes', 'Select', 'Yes;No', 1, 14, NULL, 'Automatic history sync'),
 ('MobilePro.AttachmentSyncLevel', 'Always', 'Select', 'Always;Wifi Only;On Demand', 1, 15, NULL, 'Attachment sync'),
 ('MobilePro.MaxAttachmentSize', '10485760', 'Integer', '', 1, 16, NULL, 'Largest attachment (bytes)'),
 ('MobilePro.ImageScalingResolution', '1024x768@1', 'String', '', 1, 17, NULL, 'Image scaling'),
 ('MobilePro.SaveToPhotoAlbum', 'No', 'Select', 'Yes;No', 1, 18, NULL, 'Save photos to the album'),
 ('MobilePro.StartServerSyncOnSave', 'Yes', 'Select', 'Yes;No', 1, 19, NULL, 'Sync on save'),
 ('MobilePro.EnableTableRowWorkFlowButtons', 'Yes', 'Select', 'Yes;No', 1, 20, NULL, 'Workflow buttons in table rows'),
 ('MobilePro.GPSTrackingEnabled', 'Yes', 'Select', 'Yes;No', 1, 21, NULL, 'GPS tracking'),
 ('MobilePro.EnableAnalytics', 'Yes', 'Select', 'Yes;No', 1, 22, NULL, 'Analytics'),
 ('MobilePro.LongPressEffect', 'Yes', 'Select', 'Yes;No', 1, 23, NULL, 'Long press menus'),
 ('MobilePro.SupportEmailAddress', 'support@ralrivel.example', 'String', '', 1, 24, NULL, 'Support e-mail'),
 ('MobilePro.MobileDBZipPassword', 'RalrivelSupport', 'String', '', 1, 25, NULL, 'Database export password'),
 ('MobilePro.MinAppVersion', '', 'String', '', 1, 26, NULL, 'Minimum app version'),
 ('MobilePro.MinAppVersionDeadline', '2027-12-31', 'Date', '', 1, 27, NULL, 'Minimum app version deadline'),
 ('MobilePro.TermsAndConditions', '', 'Text', '', 1, 28,
  'Ralrivel MobilePro terms and conditions. By tapping Agree you accept that the records you enter on this device are sent to your company''s Ralrivel server, and that the app may record your location while GPS tracking is on during your shift.',
  'Terms and Conditions');

-- ---------------------------------------------------------------- the schema the app syncs
CREATE TABLE MobileDBSchema (
    Name NVARCHAR PRIMARY KEY, Type NVARCHAR NOT NULL DEFAULT 'TABLE', Application NVARCHAR NOT NULL, Entity NVARCHAR NOT NULL,
    EntityAlias NVARCHAR NOT NULL DEFAULT '', DependencyOrder INT NOT NULL, SQLTableName NVARCHAR NOT NULL, SQLStatement NVARCHAR NOT NULL DEFAULT '',
    IDFieldName NVARCHAR NOT NULL DEFAULT 'ID', IDFieldDataType NVARCHAR NOT NULL DEFAULT 'UNIQUEIDENTIFIER',
    ExportFENREBEXTransferName NVARCHAR NOT NULL, ImportFENREBEXTransferName NVARCHAR NOT NULL DEFAULT '', ExportHistoryFENREBEXTransferName NVARCHAR NOT NULL DEFAULT '',
    IsLookupTable INT NOT NULL DEFAULT 0, IsMetadataTable INT NOT NULL DEFAULT 0, IsEditableTable INT NOT NULL DEFAULT 0,
    MenuEntryId NVARCHAR NOT NULL DEFAULT '', MenuEntrySQLiteRecordCountQuery NVARCHAR NOT NULL DEFAULT '', SQLMobileDBSchemaTableName NVARCHAR NOT NULL DEFAULT '',
    SQLiteRecordDeleteStatement NVARCHAR NOT NULL DEFAULT '', RecordDescriptionTextSqlStatement NVARCHAR NOT NULL DEFAULT '',
    IsActive INT NOT NULL DEFAULT 1, IsReferenced INT NOT NULL DEFAULT 1, IsRequired INT NOT NULL DEFAULT 1,
    SyncDateFieldName NVARCHAR NOT NULL DEFAULT '', LastSyncDate DATETIME NOT NULL DEFAULT '1900-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');

INSERT INTO MobileDBSchema (Name, Application, Entity, DependencyOrder, SQLTableName, IDFieldName, IDFieldDataType, ExportFENREBEXTransferName, IsMetadataTable) VALUES
 ('MenuEntry', 'RalrivelSys', 'Menu Entry', 1, 'MenuEntry', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-MenuEntry-InExport', 1),
 ('Form', 'RalrivelSys', 'Form', 2, 'Form', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-Form-InExport', 1),
 ('FormTab', 'RalrivelSys', 'Form Tab', 3, 'FormTab', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-FormTab-InExport', 1),
 ('FormSection', 'RalrivelSys', 'Form Section', 4, 'FormSection', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-FormSection-InExport', 1),
 ('FormField', 'RalrivelSys', 'Form Field', 5, 'FormField', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-FormField-InExport', 1),
 ('TableDef', 'RalrivelSys', 'Table', 6, 'TableDef', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-TableDef-InExport', 1),
 ('TableField', 'RalrivelSys', 'Table Field', 7, 'TableField', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-TableField-InExport', 1),
 ('Tab', 'RalrivelSys', 'Table Tab', 8, 'Tab', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-Tab-InExport', 1),
 ('WorkflowProcess', 'RalrivelSys', 'Workflow Process', 9, 'WorkflowProcess', 'WorkFlowProcessCode', 'NVARCHAR', 'RalrivelMobileProReadRalrivelSys-WorkflowProcess-InExport', 1),
 ('WorkFlowActions', 'RalrivelSys', 'Workflow Action', 10, 'WorkFlowActions', 'WorkFlowActionID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-WorkFlowActions-InExport', 1),
 ('WorkflowStatus', 'RalrivelSys', 'Workflow Status', 11, 'WorkflowStatus', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-WorkflowStatus-InExport', 1),
 ('WorkflowActionSourceStatus', 'RalrivelSys', 'Workflow Action Source Status', 12, 'WorkflowActionSourceStatus', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-WorkflowActionSourceStatus-InExport', 1),
 ('MobileDBSchemaHierarchy', 'RalrivelSys', 'Mobile DB Schema Hierarchy', 13, 'MobileDBSchemaHierarchy', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-MobileDBSchemaHierarchy-InExport', 1),
 ('MobileDBSchemaColumnFKReference', 'RalrivelSys', 'Mobile DB Schema Column FK Reference', 14, 'MobileDBSchemaColumnFKReference', 'ID', 'UNIQUEIDENTIFIER', 'RalrivelMobileProReadRalrivelSys-MobileDBSchemaColumnFKReference-InExport', 1),
 ('EmailTemplate', 'RalrivelSys', 'Email Template', 15, 'EmailTemplate', 'ID', 'INT', 'RalrivelMobileProReadRalrivelSys-EmailTemplate-InExport', 1);

INSERT INTO MobileDBSchema (Name, Application, Entity, DependencyOrder, SQLTableName, IDFieldName, IDFieldDataType, ExportFENREBEXTransferName, ImportFENREBEXTransferName, ExportHistoryFENREBEXTransferName,
    IsLookupTable, IsEditableTable, MenuEntryId, MenuEntrySQLiteRecordCountQuery, RecordDescriptionTextSqlStatement, SyncDateFieldName) VALUES
 ('Address', 'RalrivelApp', 'Address', 20, 'Address', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-Address-InExport', '', '', 1, 0, '', '', '', ''),
 ('NotificationRecipient', 'RalrivelApp', 'Notification Recipient', 20, 'NotificationRecipient', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-NotificationRecipient-InExport', '', '', 1, 0, '', '', '', ''),
 ('ShiftHours', 'RalrivelApp', 'Shift Hours', 20, 'ShiftHours', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-ShiftHours-InExport', '', '', 1, 0, '', '', '', ''),
 ('CompanyEquipment', 'RalrivelApp', 'Customer Equipment', 20, 'CompanyEquipment', 'LineID', 'NVARCHAR', 'RalrivelMobileProReadRalrivelApp-CompanyEquipment-InExport', '', '', 0, 0, '', '', '', ''),
 ('UserProfile', 'RalrivelSys', 'User Profile', 20, 'UserProfile', 'UserID', 'NVARCHAR', 'RalrivelMobileProReadRalrivelSys-UserProfile-InExport', 'RalrivelMobileProUpdateRalrivelSys-UserProfile-InImport', '', 0, 1, '', '', '', ''),
 ('Incident', 'RalrivelApp', 'Incident', 21, 'Incident', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-Incident-InExport', 'RalrivelMobileProUpdateRalrivelApp-Incident-InImport', 'RalrivelMobileProReadRalrivelApp-IncidentHistory-InExport',
  0, 1, '6c1d8a20-0000-4000-8000-000000000002', 'SELECT COUNT(*) FROM Incident WHERE MOBILEPROISHISTORY = 0', 'SELECT IncidentNumber FROM Incident WHERE ID = @ID', ''),
 ('IncidentTask', 'RalrivelApp', 'Incident Task', 22, 'IncidentTask', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-IncidentTask-InExport', 'RalrivelMobileProUpdateRalrivelApp-IncidentTask-InImport', '',
  0, 1, '6c1d8a20-0000-4000-8000-000000000005', 'SELECT COUNT(*) FROM IncidentTask WHERE MOBILEPROISHISTORY = 0', 'SELECT Description FROM IncidentTask WHERE ID = @ID', ''),
 ('ChecklistPage', 'RalrivelApp', 'Checklist Page', 23, 'ChecklistPage', 'ID', 'NVARCHAR', 'RalrivelMobileProReadRalrivelApp-ChecklistPage-InExport', '', '', 0, 0, '', '', '', ''),
 ('ChecklistItem', 'RalrivelApp', 'Checklist Item', 24, 'ChecklistItem', 'ID', 'NVARCHAR', 'RalrivelMobileProReadRalrivelApp-ChecklistItem-InExport', 'RalrivelMobileProUpdateRalrivelApp-ChecklistItem-InImport', '', 0, 1, '', '', '', ''),
 ('Timesheetdetail', 'RalrivelApp', 'Appointment', 25, 'Timesheetdetail', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-Timesheetdetail-InExport', 'RalrivelMobileProUpdateRalrivelApp-Timesheetdetail-InImport', '',
  0, 1, '6c1d8a20-0000-4000-8000-000000000001', 'SELECT COUNT(*) FROM Timesheetdetail WHERE MOBILEPROISHISTORY = 0', 'SELECT Subject FROM Timesheetdetail WHERE ID = @ID', 'StartDateTime'),
 ('Attachment', 'RalrivelApp', 'Attachment', 26, 'Attachment', 'DocumentIndex', 'INT', 'RalrivelMobileProReadRalrivelApp-Attachment-InExport', 'RalrivelMobileProUpdateRalrivelApp-Attachment-InImport', '', 0, 1, '', '', 'SELECT DocumentName FROM Attachment WHERE DocumentIndex = @ID', ''),
 ('MobileGPSActivity', 'RalrivelApp', 'Mobile GPS Activity', 27, 'MobileGPSActivity', 'record', 'INT', 'RalrivelMobileProReadRalrivelApp-MobileGPSActivity-InExport', 'RalrivelMobileProUpdateRalrivelApp-MobileGPSActivity-InImport', '', 0, 1, '', '', '', 'ActivityDate');
-- Business Central stock: the stock locations and the parts each van holds, read by the app for the stock transfer form.
INSERT INTO MobileDBSchema (Name, Application, Entity, DependencyOrder, SQLTableName, IDFieldName, IDFieldDataType, ExportFENREBEXTransferName, IsEditableTable) VALUES
 ('StockLocation', 'RalrivelApp', 'Stock Location', 20, 'StockLocation', 'ID', 'NVARCHAR', 'RalrivelMobileProReadRalrivelApp-StockLocation-InExport', 1),
 ('VanStock', 'RalrivelApp', 'Van Stock', 20, 'VanStock', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-VanStock-InExport', 1);

-- ---------------------------------------------------------------- metadata tables
CREATE TABLE MenuEntry (ID UNIQUEIDENTIFIER PRIMARY KEY, RootMenuGroup NVARCHAR NOT NULL DEFAULT 'Main', MenuGroup NVARCHAR NOT NULL, Description NVARCHAR NOT NULL DEFAULT '',
    Type NVARCHAR NOT NULL, Target NVARCHAR NOT NULL, Image NVARCHAR NOT NULL DEFAULT 'menu_document.png', DisplayName NVARCHAR NOT NULL, DisplayOrder INT NOT NULL,
    Visible INT NOT NULL DEFAULT 1, Entity NVARCHAR NOT NULL DEFAULT '', CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO MenuEntry (ID, MenuGroup, Description, Type, Target, Image, DisplayName, DisplayOrder, Entity) VALUES
 ('6c1d8a20-0000-4000-8000-000000000001', 'Main', 'My appointments', 'table', 'MPRO_APPOINTMENTS', 'menu_agenda.png', 'Appointments', 1, 'Appointment'),
 ('6c1d8a20-0000-4000-8000-000000000002', 'Main', 'Open incidents', 'table', 'MPRO_INCIDENTS', 'menu_clipboard.png', 'Incidents', 2, 'Incident'),
 ('6c1d8a20-0000-4000-8000-000000000003', 'Main', 'Today''s appointments on the map', 'map', 'Timesheetdetail', 'menu_map.png', 'Map', 3, 'Appointment'),
 ('6c1d8a20-0000-4000-8000-000000000004', 'Main', 'Tasks and new appointments', 'submenu', 'FieldService', 'menu_submenu.png', 'Field Service', 4, ''),
 ('6c1d8a20-0000-4000-8000-000000000005', 'FieldService', 'Incident tasks and checklists', 'table', 'MPRO_INCIDENTTASKS', 'menu_assign.png', 'Incident Tasks', 1, 'Incident Task'),
 ('6c1d8a20-0000-4000-8000-000000000008', 'FieldService', 'Parts and prices, live from the server', 'table', 'MPRO_PARTSCATALOG', 'menu_expenses.png', 'Parts Catalog', 3, 'Parts Catalog'),
 ('6c1d8a20-0000-4000-8000-000000000007', 'Main', 'Ralrivel support pages', 'webpage', 'https://support.ralrivel.example/mobilepro', 'menu_external.png', 'Support Website', 5, '');

CREATE TABLE Form (ID UNIQUEIDENTIFIER PRIMARY KEY, FormName NVARCHAR NOT NULL, Application NVARCHAR NOT NULL DEFAULT 'RalrivelApp', Width INT NOT NULL DEFAULT 0,
    Title NVARCHAR NOT NULL, BaseTable NVARCHAR NOT NULL, UpdateTable NVARCHAR NOT NULL, IDField NVARCHAR NOT NULL DEFAULT 'ID', LinkField NVARCHAR NOT NULL DEFAULT '',
    Rows INT NOT NULL DEFAULT 0, Align NVARCHAR NOT NULL DEFAULT 'Left', UpdateExpression NVARCHAR NOT NULL DEFAULT '', DeleteProcedure NVARCHAR NOT NULL DEFAULT '',
    InitialMode NVARCHAR NOT NULL DEFAULT 'MODIFY', WorkFlowProcessCode NVARCHAR, AllowAdd INT NOT NULL DEFAULT 1, AllowModify INT NOT NULL DEFAULT 1, AllowDelete INT NOT NULL DEFAULT 0,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', TitleField NVARCHAR NOT NULL DEFAULT '',
    ReportName NVARCHAR NOT NULL DEFAULT '', MobileObjectType INT NOT NULL DEFAULT 0, TimeZoneField NVARCHAR NOT NULL DEFAULT '', DefaultFirstRecord INT NOT NULL DEFAULT 0,
    HelpURL NVARCHAR NOT NULL DEFAULT '', FormFieldLayoutMode INT NOT NULL DEFAULT 1, WebResourceUri NVARCHAR NOT NULL DEFAULT '', Entity NVARCHAR NOT NULL,
    CodeBehindAssembly NVARCHAR NOT NULL DEFAULT '', DesignNotes NVARCHAR NOT NULL DEFAULT '', ApplicationFeatureActiveMode NVARCHAR NOT NULL DEFAULT '',
    AllowReminders INT NOT NULL DEFAULT 0, ClientType NVARCHAR NOT NULL DEFAULT 'Mobile', FormFeatureIsActive INT NOT NULL DEFAULT 1, IsCore INT NOT NULL DEFAULT 1,
    IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0, WorkFlowStatusField NVARCHAR NOT NULL DEFAULT '', SecurityAllowAdd INT NOT NULL DEFAULT 1,
    SecurityAllowDelete INT NOT NULL DEFAULT 1, SecurityAllowModify INT NOT NULL DEFAULT 1, SecurityAllowRead INT NOT NULL DEFAULT 1, SecurityAllowTabs INT NOT NULL DEFAULT 1,
    SecurityApplySessionFilter INT NOT NULL DEFAULT 0, WorkflowExpression NVARCHAR NOT NULL DEFAULT '', DependentEntities NVARCHAR NOT NULL DEFAULT '');
INSERT INTO Form (ID, FormName, Title, BaseTable, UpdateTable, TitleField, WorkFlowProcessCode, WorkFlowStatusField, Entity, CodeBehindAssembly) VALUES
 ('0f0a0000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENT', 'Appointment', 'Timesheetdetail', 'Timesheetdetail', 'Subject', 'APPOINTMENT', 'Status', 'Appointment', ''),
 ('0f0a0000-0000-4000-8000-000000000002', 'MPRO_INCIDENT', 'Incident', 'Incident', 'Incident', 'IncidentNumber', NULL, '', 'Incident', ''),
 ('0f0a0000-0000-4000-8000-000000000003', 'MPRO_INCIDENTTASK', 'Incident Task', 'IncidentTask', 'IncidentTask', 'Description', NULL, '', 'Incident Task', 'Ralrivel.MobilePro.UI.SystemPages.IncidentTaskPage.IncidentTaskPageV15');

CREATE TABLE FormTab (ID UNIQUEIDENTIFIER PRIMARY KEY, FormName NVARCHAR NOT NULL, TabName NVARCHAR NOT NULL, TabOrder INT NOT NULL DEFAULT 1, DisplayLabel NVARCHAR NOT NULL,
    Hidden INT NOT NULL DEFAULT 0, NumberOfColumns INT NOT NULL DEFAULT 1, Column1Width INT NOT NULL DEFAULT 100, Column2Width INT NOT NULL DEFAULT 0, Column3Width INT NOT NULL DEFAULT 0,
    Column4Width INT NOT NULL DEFAULT 0, Column5Width INT NOT NULL DEFAULT 0, Column1Columns INT NOT NULL DEFAULT 1, Column2Columns INT NOT NULL DEFAULT 0, Column3Columns INT NOT NULL DEFAULT 0,
    Column4Columns INT NOT NULL DEFAULT 0, Column5Columns INT NOT NULL DEFAULT 0, InitialState NVARCHAR NOT NULL DEFAULT 'EXPANDED',
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', TabFeatureIsActive INT NOT NULL DEFAULT 1,
    IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0);
INSERT INTO FormTab (ID, FormName, TabName, DisplayLabel) VALUES
 ('0f0b0000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENT', 'General', 'General'),
 ('0f0b0000-0000-4000-8000-000000000002', 'MPRO_INCIDENT', 'General', 'General'),
 ('0f0b0000-0000-4000-8000-000000000003', 'MPRO_INCIDENTTASK', 'General', 'General');

CREATE TABLE FormSection (ID UNIQUEIDENTIFIER PRIMARY KEY, FormName NVARCHAR NOT NULL, FormTabID UNIQUEIDENTIFIER NOT NULL, TabColumn INT NOT NULL DEFAULT 1, DisplayOrder INT NOT NULL DEFAULT 1,
    ShowTitle INT NOT NULL DEFAULT 1, Title NVARCHAR NOT NULL, ColumnSpan INT NOT NULL DEFAULT 1, Hidden INT NOT NULL DEFAULT 0, NumberOfColumns INT NOT NULL DEFAULT 1,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', Collapsible INT NOT NULL DEFAULT 0,
    InitialState NVARCHAR NOT NULL DEFAULT 'EXPANDED', MaximumWidth INT NOT NULL DEFAULT 0, LabelWidth INT NOT NULL DEFAULT 120, SectionFeatureIsActive INT NOT NULL DEFAULT 1,
    IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0);
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES
 ('0f0c0000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENT', '0f0b0000-0000-4000-8000-000000000001', 'Appointment'),
 ('0f0c0000-0000-4000-8000-000000000002', 'MPRO_INCIDENT', '0f0b0000-0000-4000-8000-000000000002', 'Incident'),
 ('0f0c0000-0000-4000-8000-000000000003', 'MPRO_INCIDENTTASK', '0f0b0000-0000-4000-8000-000000000003', 'Task');

CREATE TABLE FormField (ID UNIQUEIDENTIFIER PRIMARY KEY, FormName NVARCHAR NOT NULL, TabName NVARCHAR, FieldName NVARCHAR NOT NULL, ControlType NVARCHAR NOT NULL DEFAULT 'Text',
    BindingType NVARCHAR NOT NULL DEFAULT 'Data', JoinTable NVARCHAR NOT NULL DEFAULT '', JoinAlias NVARCHAR NOT NULL DEFAULT '', JoinFieldName NVARCHAR NOT NULL DEFAULT '',
    DependentOnField NVARCHAR NOT NULL DEFAULT '', TabOrder INT NOT NULL, Row INT NOT NULL, Col INT NOT NULL DEFAULT 1, Width INT NOT NULL DEFAULT 200, Height INT NOT NULL DEFAULT 0,
    Label NVARCHAR NOT NULL, LabelWidth INT NOT NULL DEFAULT 120, DataType NVARCHAR NOT NULL DEFAULT 'String', Alignment NVARCHAR NOT NULL DEFAULT 'Left', DefaultValue NVARCHAR NOT NULL DEFAULT '',
    Hidden INT NOT NULL DEFAULT 0, ReadOnlyAdd INT NOT NULL DEFAULT 0, ReadOnlyModify INT NOT NULL DEFAULT 0, Required INT NOT NULL DEFAULT 0, ProtectExpression NVARCHAR NOT NULL DEFAULT '',
    ValidateExpression NVARCHAR NOT NULL DEFAULT '', LookUpTable NVARCHAR, LookUpLinkField NVARCHAR NOT NULL DEFAULT '', LookupReturnField NVARCHAR NOT NULL DEFAULT '', DetailForm NVARCHAR,
    IDField NVARCHAR NOT NULL DEFAULT '', LinkField NVARCHAR NOT NULL DEFAULT '', SelectList NVARCHAR NOT NULL DEFAULT '', OnChange NVARCHAR NOT NULL DEFAULT '', OnClick NVARCHAR NOT NULL DEFAULT '',
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', MaxLength INT NOT NULL DEFAULT 0,
    AutoPostBack INT NOT NULL DEFAULT 0, HasDependency INT NOT NULL DEFAULT 0, RelativeFormSectionID UNIQUEIDENTIFIER, RelativeRow INT NOT NULL DEFAULT 0, RelativeColumn INT NOT NULL DEFAULT 1,
    RelativeColumnSpan INT NOT NULL DEFAULT 1, VisibleInSummary INT NOT NULL DEFAULT 0, RelativeDisplayRegion INT NOT NULL DEFAULT 0, RelativeHeaderRow INT NOT NULL DEFAULT 0,
    RelativeHeaderColumn INT NOT NULL DEFAULT 0, RelativeHeaderColumnSpan INT NOT NULL DEFAULT 0, FieldFeatureIsActive INT NOT NULL DEFAULT 1, IsCore INT NOT NULL DEFAULT 1,
    IsCustomized INT NOT NULL DEFAULT 0, IsActive INT NOT NULL DEFAULT 1, LookUpFormField NVARCHAR NOT NULL DEFAULT '', RelativeFormTabID UNIQUEIDENTIFIER, Tooltip NVARCHAR NOT NULL DEFAULT '',
    DesignNotes NVARCHAR NOT NULL DEFAULT '', EnableSelectListQuickAdd INT NOT NULL DEFAULT 0, NewRecordForm NVARCHAR NOT NULL DEFAULT '', EnableServerSideFiltering INT NOT NULL DEFAULT 0,
    QuickAddBaseTable NVARCHAR NOT NULL DEFAULT '', AbbreviatedLabel NVARCHAR NOT NULL DEFAULT '', LabelIcon NVARCHAR NOT NULL DEFAULT '', SecurityAllowRead INT NOT NULL DEFAULT 1,
    SecurityAllowModify INT NOT NULL DEFAULT 1, SecurityUserGroup NVARCHAR NOT NULL DEFAULT '', SecurityHasDependencies INT NOT NULL DEFAULT 0, SecurityAllowQuickAdd INT NOT NULL DEFAULT 0);
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID) VALUES
 ('0f0d0000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENT', 'General', 'ID', 'Text', 1, 1, 'ID', 'Integer', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000001', 1, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000002', 'MPRO_APPOINTMENT', 'General', 'Subject', 'Text', 2, 2, 'Subject', 'String', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000001', 2, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000003', 'MPRO_APPOINTMENT', 'General', 'StartDateTime', 'DateTime', 3, 3, 'Start', 'DateTime', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000001', 3, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000004', 'MPRO_APPOINTMENT', 'General', 'EndDateTime', 'DateTime', 4, 4, 'End', 'DateTime', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000001', 4, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000005', 'MPRO_APPOINTMENT', 'General', 'FullAddress', 'Text', 5, 5, 'Address', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000001', 5, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000006', 'MPRO_APPOINTMENT', 'General', 'Status', 'Text', 6, 6, 'Status', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000001', 6, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000007', 'MPRO_APPOINTMENT', 'General', 'EmployeeCode', 'Text', 7, 7, 'Technician', 'String', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000001', 7, '0f0b0000-0000-4000-8000-000000000001'),
 ('0f0d0000-0000-4000-8000-000000000011', 'MPRO_INCIDENT', 'General', 'IncidentNumber', 'Text', 1, 1, 'Incident #', 'String', 1, 1, 0, '', '0f0c0000-0000-4000-8000-000000000002', 1, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-000000000012', 'MPRO_INCIDENT', 'General', 'CompanyName', 'Text', 2, 2, 'Company', 'String', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 2, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-000000000013', 'MPRO_INCIDENT', 'General', 'FullAddress', 'Text', 3, 3, 'Address', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 3, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-000000000014', 'MPRO_INCIDENT', 'General', 'Status', 'Select', 4, 4, 'Status', 'String', 1, 0, 0, 'Open;In Progress;Closed', '0f0c0000-0000-4000-8000-000000000002', 4, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-000000000021', 'MPRO_INCIDENTTASK', 'General', 'Description', 'Text', 1, 1, 'Task', 'String', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000003', 1, '0f0b0000-0000-4000-8000-000000000003'),
 ('0f0d0000-0000-4000-8000-000000000022', 'MPRO_INCIDENTTASK', 'General', 'Status', 'Select', 2, 2, 'Status', 'String', 1, 0, 0, 'Open;Completed', '0f0c0000-0000-4000-8000-000000000003', 2, '0f0b0000-0000-4000-8000-000000000003'),
 ('0f0d0000-0000-4000-8000-000000000023', 'MPRO_INCIDENTTASK', 'General', 'btn_checklist', 'Button', 3, 3, 'Checklist', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000003', 3, '0f0b0000-0000-4000-8000-000000000003'),
 ('0f0d0000-0000-4000-8000-000000000024', 'MPRO_INCIDENTTASK', 'General', 'EmployeeCode', 'Text', 4, 4, 'Technician', 'String', 1, 1, 0, '', '0f0c0000-0000-4000-8000-000000000003', 4, '0f0b0000-0000-4000-8000-000000000003');
UPDATE Form SET AllowDelete = 1 WHERE FormName = 'MPRO_APPOINTMENT';
-- A new appointment is the user's (SessionFilter gives the employee code) and starts at the workflow's first status;
-- a form in ADD mode fills a field's default when its DependentOnField holds '+'.
UPDATE FormField SET DefaultValue = 'SessionFilter', DependentOnField = '+' WHERE ID = '0f0d0000-0000-4000-8000-000000000007';
UPDATE FormField SET DefaultValue = 'Scheduled', DependentOnField = '+' WHERE ID = '0f0d0000-0000-4000-8000-000000000006';
UPDATE FormField SET BindingType = 'Unbound', OnClick = 'LoadPage(Type:CHECKLIST,Document:MPRO_CHECKLIST,ID:[ID],TITLE:[Description])' WHERE FieldName = 'btn_checklist';
-- Buttons that hand the incident's contact and address to the phone's apps.
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID, BindingType, OnClick) VALUES
 ('0f0d0000-0000-4000-8000-000000000015', 'MPRO_INCIDENT', 'General', 'btn_call', 'Button', 5, 5, 'Call', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 5, '0f0b0000-0000-4000-8000-000000000002', 'Unbound', 'LoadPage(Type:EXTERNALAPP,URL:Target=Phone|PhoneNumber=[ContactPhone])'),
 ('0f0d0000-0000-4000-8000-000000000016', 'MPRO_INCIDENT', 'General', 'btn_sms', 'Button', 6, 6, 'Text', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 6, '0f0b0000-0000-4000-8000-000000000002', 'Unbound', 'LoadPage(Type:EXTERNALAPP,URL:Target=SMS|PhoneNumber=[ContactPhone]|Message=Your technician is on the way)'),
 ('0f0d0000-0000-4000-8000-000000000017', 'MPRO_INCIDENT', 'General', 'btn_email', 'Button', 7, 7, 'Email', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 7, '0f0b0000-0000-4000-8000-000000000002', 'Unbound', 'LoadPage(Type:EXTERNALAPP,URL:Target=Email|Addresses=[ContactEmail]|Subject=Incident [IncidentNumber])'),
 ('0f0d0000-0000-4000-8000-000000000018', 'MPRO_INCIDENT', 'General', 'btn_directions', 'Button', 8, 8, 'Directions', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 8, '0f0b0000-0000-4000-8000-000000000002', 'Unbound', 'LoadPage(Type:EXTERNALAPP,URL:Target=Map|NavigationMode=Driving|Location=[FullAddress])');
-- The customer's other work orders, pulled from the server on demand (history table in the incident form, linked by its address).
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID) VALUES
 ('0f0d0000-0000-4000-8000-0000000000a1', 'MPRO_INCIDENT', 'General', 'AddressID', 'Text', 10, 10, 'Address ID', 'String', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000002', 10, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-0000000000a2', 'MPRO_INCIDENT', 'General', 'EquipmentLineID', 'Text', 11, 11, 'Equipment', 'String', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000002', 11, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-0000000000a3', 'MPRO_INCIDENT', 'General', 'IncidentHistory', 'Table', 12, 12, 'Work order history', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 12, '0f0b0000-0000-4000-8000-000000000002');
UPDATE FormField SET BindingType = 'Unbound', LookUpTable = 'MPRO_INCIDENTHISTORY', LookUpLinkField = 'AddressID' WHERE FieldName = 'IncidentHistory';

CREATE TABLE TableDef (TableName NVARCHAR NOT NULL, ID UNIQUEIDENTIFIER PRIMARY KEY, IDField NVARCHAR NOT NULL DEFAULT 'ID', Title NVARCHAR NOT NULL, BaseTable NVARCHAR NOT NULL,
    UpdateTable NVARCHAR NOT NULL, DefaultSortField NVARCHAR NOT NULL DEFAULT '', DefaultSortOrder NVARCHAR NOT NULL DEFAULT 'ASC', Rows INT NOT NULL DEFAULT 25, Align NVARCHAR NOT NULL DEFAULT 'Left',
    LinkField NVARCHAR NOT NULL DEFAULT '', DefaultFilter NVARCHAR NOT NULL DEFAULT '', DefaultTab INT NOT NULL DEFAULT 0, FirstTabLabel NVARCHAR NOT NULL DEFAULT 'All', Searchable INT NOT NULL DEFAULT 1,
    NewRecordForm NVARCHAR NOT NULL DEFAULT '', UpdateExpression NVARCHAR NOT NULL DEFAULT '', DeleteProcedure NVARCHAR NOT NULL DEFAULT '', LabelField NVARCHAR NOT NULL DEFAULT '',
    WorkFlowProcessCode NVARCHAR, AllowAdd INT NOT NULL DEFAULT 1, AllowModify INT NOT NULL DEFAULT 1, AllowDelete INT NOT NULL DEFAULT 0,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', AdvancedSearchForm NVARCHAR NOT NULL DEFAULT '',
    SecondarySortField NVARCHAR NOT NULL DEFAULT '', RefreshInterval INT NOT NULL DEFAULT 0, TimeZoneField INT NOT NULL DEFAULT 0, WebResourceUri NVARCHAR NOT NULL DEFAULT '', Entity NVARCHAR NOT NULL,
    CodeBehindAssembly NVARCHAR NOT NULL DEFAULT '', ClientType NVARCHAR NOT NULL DEFAULT 'Mobile', ApplicationFeatureActiveMode NVARCHAR NOT NULL DEFAULT '', TableFeatureIsActive INT NOT NULL DEFAULT 1,
    IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0, WorkFlowStatusField NVARCHAR, SecurityAllowAdd INT NOT NULL DEFAULT 1,
    SecurityAllowDelete INT NOT NULL DEFAULT 1, SecurityAllowModify INT NOT NULL DEFAULT 1, SecurityAllowRead INT NOT NULL DEFAULT 1, SecurityAllowTabs INT NOT NULL DEFAULT 1,
    SecurityApplySessionFilter INT NOT NULL DEFAULT 0, TransferName NVARCHAR NOT NULL DEFAULT '', GroupByDefaultSortField INT NOT NULL DEFAULT 0, DependentEntities NVARCHAR NOT NULL DEFAULT '');
INSERT INTO TableDef (TableName, ID, Title, BaseTable, UpdateTable, DefaultSortField, NewRecordForm, LabelField, WorkFlowProcessCode, WorkFlowStatusField, Entity) VALUES
 ('MPRO_APPOINTMENTS', '0f0e0000-0000-4000-8000-000000000001', 'Appointments', 'Timesheetdetail', 'Timesheetdetail', 'StartDateTime', 'MPRO_APPOINTMENT', 'Subject', 'APPOINTMENT', 'Status', 'Appointment'),
 ('MPRO_INCIDENTS', '0f0e0000-0000-4000-8000-000000000002', 'Incidents', 'Incident', 'Incident', 'IncidentNumber', 'MPRO_INCIDENT', 'IncidentNumber', NULL, NULL, 'Incident'),
 ('MPRO_INCIDENTTASKS', '0f0e0000-0000-4000-8000-000000000003', 'Incident Tasks', 'IncidentTask', 'IncidentTask', 'Description', 'MPRO_INCIDENTTASK', 'Description', NULL, NULL, 'Incident Task'),
 ('MPRO_NOTIFICATIONRECIPIENT', '0f0e0000-0000-4000-8000-000000000004', 'Notification Recipients', 'NotificationRecipient', 'NotificationRecipient', 'UserName', '', 'UserName', NULL, NULL, 'Notification Recipient'),
 ('MPRO_PARTSCATALOG', '0f0e0000-0000-4000-8000-000000000005', 'Parts Catalog', 'PartsCatalog', 'PartsCatalog', 'Description', '', 'Description', NULL, NULL, 'Parts Catalog');
UPDATE TableDef SET CodeBehindAssembly = 'Ralrivel.MobilePro.UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18', AllowAdd = 0 WHERE TableName = 'MPRO_NOTIFICATIONRECIPIENT';
INSERT INTO TableDef (TableName, ID, Title, BaseTable, UpdateTable, DefaultSortField, DefaultSortOrder, LinkField, LabelField, CodeBehindAssembly, AllowAdd, Entity) VALUES
 ('MPRO_INCIDENTHISTORY', '0f0e0000-0000-4000-8000-0000000000a1', 'Work Order History', 'Incident', 'Incident', 'IncidentNumber', 'DESC', 'AddressID', 'IncidentNumber', 'Ralrivel.MobilePro.UI.SystemTables.IncidentHistoryTable.IncidentHistoryTableViewV15', 0, 'Incident');
-- The incidents list leaves out the history rows, as the menu's count does.
UPDATE TableDef SET DefaultFilter = 'MOBILEPROISHISTORY = 0' WHERE TableName = 'MPRO_INCIDENTS';
UPDATE TableDef SET TransferName = 'RalrivelMobileProReadRalrivelApp-PartsCatalog-LiveExport', AllowAdd = 0, AllowModify = 0, Rows = 2 WHERE TableName = 'MPRO_PARTSCATALOG';

CREATE TABLE TableField (ID UNIQUEIDENTIFIER PRIMARY KEY, TableName NVARCHAR NOT NULL, FieldName NVARCHAR NOT NULL, ColumnHeading NVARCHAR NOT NULL, Col INT NOT NULL, Width INT NOT NULL DEFAULT 150,
    ControlType NVARCHAR NOT NULL DEFAULT 'Text', BindingType NVARCHAR NOT NULL DEFAULT 'Data', DataType NVARCHAR NOT NULL DEFAULT 'String', Alignment NVARCHAR NOT NULL DEFAULT 'Left', DetailForm NVARCHAR,
    LinkField NVARCHAR NOT NULL DEFAULT '', JoinTable NVARCHAR NOT NULL DEFAULT '', JoinAlias NVARCHAR NOT NULL DEFAULT '', JoinFieldName NVARCHAR NOT NULL DEFAULT '', Searchable INT NOT NULL DEFAULT 1,
    CalculateTotal INT NOT NULL DEFAULT 0, DependentOnField NVARCHAR NOT NULL DEFAULT '', DefaultValue NVARCHAR NOT NULL DEFAULT '', ReadOnlyAdd INT NOT NULL DEFAULT 0, ReadOnlyModify INT NOT NULL DEFAULT 0,
    Hidden INT NOT NULL DEFAULT 0, DisplayInNavigationView INT NOT NULL DEFAULT 1, Required INT NOT NULL DEFAULT 0, ProtectExpression NVARCHAR NOT NULL DEFAULT '', ValidateExpression NVARCHAR NOT NULL DEFAULT '',
    LookUpTable NVARCHAR, LookUpLinkField NVARCHAR NOT NULL DEFAULT '', SelectList NVARCHAR NOT NULL DEFAULT '', SearchSelectList NVARCHAR NOT NULL DEFAULT '', OnChange NVARCHAR NOT NULL DEFAULT '',
    OnClick NVARCHAR NOT NULL DEFAULT '', CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', Tooltip NVARCHAR NOT NULL DEFAULT '',
    EnableSelectListQuickAdd INT NOT NULL DEFAULT 0, NewRecordForm NVARCHAR NOT NULL DEFAULT '', HasDependency INT NOT NULL DEFAULT 0, UDFTableColumnField NVARCHAR, FieldFeatureIsActive INT NOT NULL DEFAULT 1,
    IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0, LabelIcon NVARCHAR NOT NULL DEFAULT '', SecurityAllowRead INT NOT NULL DEFAULT 1,
    SecurityAllowModify INT NOT NULL DEFAULT 1, SecurityUserGroup NVARCHAR NOT NULL DEFAULT '');
INSERT INTO TableField (ID, TableName, FieldName, ColumnHeading, Col, DataType, DetailForm, LinkField) VALUES
 ('0f0f0000-0000-4000-8000-0000000000a1', 'MPRO_INCIDENTHISTORY', 'IncidentNumber', 'Work order', 1, 'String', 'MPRO_INCIDENT', 'ID'),
 ('0f0f0000-0000-4000-8000-0000000000a2', 'MPRO_INCIDENTHISTORY', 'Status', 'Status', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENTS', 'Subject', 'Subject', 1, 'String', 'MPRO_APPOINTMENT', 'ID'),
 ('0f0f0000-0000-4000-8000-000000000002', 'MPRO_APPOINTMENTS', 'StartDateTime', 'Start', 2, 'DateTime', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000003', 'MPRO_APPOINTMENTS', 'Status', 'Status', 3, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000011', 'MPRO_INCIDENTS', 'IncidentNumber', 'Incident #', 1, 'String', 'MPRO_INCIDENT', 'ID'),
 ('0f0f0000-0000-4000-8000-000000000012', 'MPRO_INCIDENTS', 'CompanyName', 'Company', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000013', 'MPRO_INCIDENTS', 'Status', 'Status', 3, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000021', 'MPRO_INCIDENTTASKS', 'Description', 'Task', 1, 'String', 'MPRO_INCIDENTTASK', 'ID'),
 ('0f0f0000-0000-4000-8000-000000000022', 'MPRO_INCIDENTTASKS', 'Status', 'Status', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000031', 'MPRO_NOTIFICATIONRECIPIENT', 'UserName', 'Name', 1, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000032', 'MPRO_NOTIFICATIONRECIPIENT', 'UserEmail', 'E-mail', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000041', 'MPRO_PARTSCATALOG', 'BCItemNumber', 'Item', 1, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000042', 'MPRO_PARTSCATALOG', 'Description', 'Description', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000043', 'MPRO_PARTSCATALOG', 'UnitPrice', 'Price', 3, 'Money', NULL, '');
UPDATE TableField SET ControlType = 'DateTime' WHERE DataType = 'DateTime';
UPDATE TableField SET ControlType = 'Barcode' WHERE TableName = 'MPRO_PARTSCATALOG' AND FieldName = 'BCItemNumber';

-- Documents: an incident's attachments in a table on its form, each opened in the attachment form (view, download, share,
-- e-mail to notification recipients); the recipients are picked from the distinct-recipients table.
INSERT INTO Form (ID, FormName, Title, BaseTable, UpdateTable, IDField, TitleField, WorkFlowProcessCode, WorkFlowStatusField, Entity, CodeBehindAssembly) VALUES
 ('0f0a0000-0000-4000-8000-000000000701', 'MPRO_ATTACHMENT', 'Document', 'Attachment', 'Attachment', 'DocumentIndex', 'DocumentName', NULL, '', 'Attachment', 'Ralrivel.MobilePro.UI.SystemPages.AttachmentPage.AttachmentPageV10');
INSERT INTO FormTab (ID, FormName, TabName, DisplayLabel) VALUES ('0f0b0000-0000-4000-8000-000000000701', 'MPRO_ATTACHMENT', 'General', 'General');
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES ('0f0c0000-0000-4000-8000-000000000701', 'MPRO_ATTACHMENT', '0f0b0000-0000-4000-8000-000000000701', 'Document');
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID) VALUES
 ('0f0d0000-0000-4000-8000-000000000701', 'MPRO_ATTACHMENT', 'General', 'DocumentIndex', 'Text', 1, 1, 'Document #', 'Integer', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000701', 1, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000702', 'MPRO_ATTACHMENT', 'General', 'Thumbnail', 'FileUpload', 2, 2, 'Document', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000701', 2, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000703', 'MPRO_ATTACHMENT', 'General', 'DocumentName', 'Field', 3, 3, 'File name', 'String', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000701', 3, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000704', 'MPRO_ATTACHMENT', 'General', 'Description', 'Text', 4, 4, 'Description', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000701', 4, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000705', 'MPRO_ATTACHMENT', 'General', 'KBGroup', 'Field', 5, 5, 'Access', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000701', 5, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000706', 'MPRO_ATTACHMENT', 'General', 'LinkType', 'Field', 6, 6, 'Link type', 'String', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000701', 6, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000707', 'MPRO_ATTACHMENT', 'General', 'LinkValue', 'Field', 7, 7, 'Link value', 'String', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000701', 7, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000708', 'MPRO_ATTACHMENT', 'General', 'Document', 'Field', 8, 8, 'Content', 'String', 0, 0, 1, '', '0f0c0000-0000-4000-8000-000000000701', 8, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000709', 'MPRO_ATTACHMENT', 'General', 'MobileProFilePath', 'Field', 9, 9, 'Local file', 'String', 0, 0, 1, '', '0f0c0000-0000-4000-8000-000000000701', 9, '0f0b0000-0000-4000-8000-000000000701'),
 ('0f0d0000-0000-4000-8000-000000000710', 'MPRO_INCIDENT', 'General', 'Attachments', 'Table', 20, 20, 'Documents', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000002', 20, '0f0b0000-0000-4000-8000-000000000002'),
 ('0f0d0000-0000-4000-8000-000000000711', 'MPRO_INCIDENT', 'General', 'ID', 'Text', 19, 19, 'ID', 'Integer', 0, 1, 1, '', '0f0c0000-0000-4000-8000-000000000002', 19, '0f0b0000-0000-4000-8000-000000000002');
UPDATE FormField SET BindingType = 'Unbound', LookUpTable = 'MPRO_ATTACHMENTS', LookUpLinkField = 'ID' WHERE ID = '0f0d0000-0000-4000-8000-000000000710';
-- A form tab shows one table field (the work order history is on General), so the documents have their own tab.
INSERT INTO FormTab (ID, FormName, TabName, TabOrder, DisplayLabel) VALUES ('0f0b0000-0000-4000-8000-000000000704', 'MPRO_INCIDENT', 'Documents', 2, 'Documents');
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES ('0f0c0000-0000-4000-8000-000000000704', 'MPRO_INCIDENT', '0f0b0000-0000-4000-8000-000000000704', 'Documents');
UPDATE FormField SET TabName = 'Documents', RelativeFormSectionID = '0f0c0000-0000-4000-8000-000000000704', RelativeFormTabID = '0f0b0000-0000-4000-8000-000000000704',
    TabOrder = 1, Row = 1, RelativeRow = 1 WHERE ID = '0f0d0000-0000-4000-8000-000000000710';
INSERT INTO TableDef (TableName, ID, IDField, Title, BaseTable, UpdateTable, DefaultSortField, NewRecordForm, LabelField, WorkFlowProcessCode, WorkFlowStatusField, Entity, CodeBehindAssembly) VALUES
 ('MPRO_ATTACHMENTS', '0f0e0000-0000-4000-8000-000000000701', 'DocumentIndex', 'Documents', 'Attachment', 'Attachment', 'DocumentName', 'MPRO_ATTACHMENT', 'DocumentName', NULL, NULL, 'Attachment',
  'Ralrivel.MobilePro.UI.SystemTables.AttachmentTable.AttachmentTableViewV10'),
 ('MPRO_DISTINCTNOTIFICATIONRECIPIENTS', '0f0e0000-0000-4000-8000-000000000702', 'ID', 'Notification Recipients', 'NotificationRecipient', 'NotificationRecipient', 'UserName', '', 'UserName', NULL, NULL,
  'Notification Recipient', 'Ralrivel.MobilePro.UI.SystemTables.NotificationRecipientsTable.NotificationRecipientsTableV18');
UPDATE TableDef SET LinkField = 'LinkValue' WHERE TableName = 'MPRO_ATTACHMENTS';
UPDATE TableDef SET AllowAdd = 0 WHERE TableName = 'MPRO_DISTINCTNOTIFICATIONRECIPIENTS';
INSERT INTO TableField (ID, TableName, FieldName, ColumnHeading, Col, DataType, DetailForm, LinkField) VALUES
 ('0f0f0000-0000-4000-8000-000000000701', 'MPRO_ATTACHMENTS', 'DocumentName', 'File', 1, 'String', 'MPRO_ATTACHMENT', 'DocumentIndex'),
 ('0f0f0000-0000-4000-8000-000000000702', 'MPRO_ATTACHMENTS', 'Description', 'Description', 2, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000703', 'MPRO_DISTINCTNOTIFICATIONRECIPIENTS', 'UserName', 'Name', 1, 'String', NULL, ''),
 ('0f0f0000-0000-4000-8000-000000000704', 'MPRO_DISTINCTNOTIFICATIONRECIPIENTS', 'UserEmail', 'E-mail', 2, 'String', NULL, '');

-- Stock transfer: a van's part opens the Business Central transfer form (its code-behind calls the server online) for the van's location.
INSERT INTO MenuEntry (ID, MenuGroup, Description, Type, Target, Image, DisplayName, DisplayOrder, Entity) VALUES
 ('6c1d8a20-0000-4000-8000-000000000701', 'FieldService', 'Parts on the van, transfer stock', 'table', 'MPRO_VANSTOCK', 'menu_expenses.png', 'Van Stock', 9, 'Van Stock');
INSERT INTO TableDef (TableName, ID, Title, BaseTable, UpdateTable, DefaultSortField, NewRecordForm, LabelField, WorkFlowProcessCode, WorkFlowStatusField, Entity) VALUES
 ('MPRO_VANSTOCK', '0f0e0000-0000-4000-8000-000000000703', 'Van Stock', 'VanStock', 'VanStock', 'Description', '', 'Description', NULL, NULL, 'Van Stock');
UPDATE TableDef SET AllowAdd = 0 WHERE TableName = 'MPRO_VANSTOCK';
INSERT INTO TableField (ID, TableName, FieldName, ColumnHeading, Col, DataType, DetailForm, LinkField) VALUES
 ('0f0f0000-0000-4000-8000-000000000705', 'MPRO_VANSTOCK', 'Description', 'Part', 1, 'String', 'MPRO_VANSTOCKITEM', 'ID'),
 ('0f0f0000-0000-4000-8000-000000000706', 'MPRO_VANSTOCK', 'Quantity', 'On the van', 2, 'Integer', NULL, '');
INSERT INTO Form (ID, FormName, Title, BaseTable, UpdateTable, IDField, TitleField, WorkFlowProcessCode, WorkFlowStatusField, Entity, CodeBehindAssembly) VALUES
 ('0f0a0000-0000-4000-8000-000000000702', 'MPRO_VANSTOCKITEM', 'Van Part', 'VanStock', 'VanStock', 'ID', 'Description', NULL, '', 'Van Stock', ''),
 ('0f0a0000-0000-4000-8000-000000000703', 'MPRO_BCSTOCKTRANSFER', 'Stock Transfer', 'StockLocation', 'StockLocation', 'ID', 'Name', NULL, '', 'Stock Location',
  'Ralrivel.MobilePro.UI.SystemPages.BCStockLocationTransfer.BCStockLocationTransferPageV19');
UPDATE Form SET AllowModify = 0 WHERE FormName = 'MPRO_VANSTOCKITEM';
INSERT INTO FormTab (ID, FormName, TabName, DisplayLabel) VALUES
 ('0f0b0000-0000-4000-8000-000000000702', 'MPRO_VANSTOCKITEM', 'General', 'General'),
 ('0f0b0000-0000-4000-8000-000000000703', 'MPRO_BCSTOCKTRANSFER', 'General', 'General');
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES
 ('0f0c0000-0000-4000-8000-000000000702', 'MPRO_VANSTOCKITEM', '0f0b0000-0000-4000-8000-000000000702', 'Part'),
 ('0f0c0000-0000-4000-8000-000000000703', 'MPRO_BCSTOCKTRANSFER', '0f0b0000-0000-4000-8000-000000000703', 'Transfer');
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID, BindingType, OnClick) VALUES
 ('0f0d0000-0000-4000-8000-000000000721', 'MPRO_VANSTOCKITEM', 'General', 'ItemERPRecordID', 'Field', 1, 1, 'Item', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000702', 1, '0f0b0000-0000-4000-8000-000000000702', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000722', 'MPRO_VANSTOCKITEM', 'General', 'Description', 'Field', 2, 2, 'Part', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000702', 2, '0f0b0000-0000-4000-8000-000000000702', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000723', 'MPRO_VANSTOCKITEM', 'General', 'StockLocation', 'Field', 3, 3, 'Location', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000702', 3, '0f0b0000-0000-4000-8000-000000000702', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000724', 'MPRO_VANSTOCKITEM', 'General', 'Quantity', 'Field', 4, 4, 'On the van', 'Integer', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000702', 4, '0f0b0000-0000-4000-8000-000000000702', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000725', 'MPRO_VANSTOCKITEM', 'General', 'btn_transfer', 'Button', 5, 5, 'Transfer Stock', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000702', 5, '0f0b0000-0000-4000-8000-000000000702', 'Unbound',
  'LoadPage(Type:FORM,Document:MPRO_BCSTOCKTRANSFER,ID:[StockLocation],LinkValue:[Quantity],TITLE:Stock Transfer)'),
 ('0f0d0000-0000-4000-8000-000000000731', 'MPRO_BCSTOCKTRANSFER', 'General', 'ItemERPRecordID', 'Field', 1, 1, 'Item', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000703', 1, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000732', 'MPRO_BCSTOCKTRANSFER', 'General', 'ItemDescription', 'Field', 2, 2, 'Part', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000703', 2, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000733', 'MPRO_BCSTOCKTRANSFER', 'General', 'SourceStockLocation', 'Select', 3, 3, 'From location', 'String', 1, 0, 0, 'MAIN;VAN-01', '0f0c0000-0000-4000-8000-000000000703', 3, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000734', 'MPRO_BCSTOCKTRANSFER', 'General', 'TargetStockLocation', 'Field', 4, 4, 'To location', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000703', 4, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000735', 'MPRO_BCSTOCKTRANSFER', 'General', 'TargetLocationQuantity', 'Field', 5, 5, 'At that location', 'Integer', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000703', 5, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000736', 'MPRO_BCSTOCKTRANSFER', 'General', 'QuantityToTransfer', 'Field', 6, 6, 'Quantity to transfer', 'Integer', 1, 0, 0, '', '0f0c0000-0000-4000-8000-000000000703', 6, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000737', 'MPRO_BCSTOCKTRANSFER', 'General', 'btn_StockTransfer', 'Button', 7, 7, 'Transfer', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000703', 7, '0f0b0000-0000-4000-8000-000000000703', 'Unbound', '');

-- Invoices: an incident's invoices on their own form tab, each opened in the invoice form (code-behind InvoicePageV10):
-- its balance, the amount to pay (the balance to begin with) and a card payment of that amount through the PaySimple app.
INSERT INTO FormTab (ID, FormName, TabName, TabOrder, DisplayLabel) VALUES ('0f0b0000-0000-4000-8000-000000000801', 'MPRO_INCIDENT', 'Invoices', 3, 'Invoices');
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES ('0f0c0000-0000-4000-8000-000000000801', 'MPRO_INCIDENT', '0f0b0000-0000-4000-8000-000000000801', 'Invoices');
INSERT INTO TableDef (TableName, ID, Title, BaseTable, UpdateTable, DefaultSortField, DefaultSortOrder, LinkField, LabelField, CodeBehindAssembly, AllowAdd, Entity) VALUES
 ('MPRO_INVOICES', '0f0e0000-0000-4000-8000-000000000801', 'Invoices', 'Invoice', 'Invoice', 'InvoiceNumber', 'ASC', 'IncidentNumber', 'InvoiceNumber', '', 0, 'Invoice');
INSERT INTO TableField (ID, TableName, FieldName, ColumnHeading, Col, DataType, DetailForm, LinkField) VALUES
 ('0f0f0000-0000-4000-8000-000000000801', 'MPRO_INVOICES', 'InvoiceNumber', 'Invoice', 1, 'String', 'MPRO_INVOICE', 'ID'),
 ('0f0f0000-0000-4000-8000-000000000802', 'MPRO_INVOICES', 'RemainingBalanceReadOnly', 'Balance', 2, 'Money', NULL, '');
INSERT INTO Form (ID, FormName, Title, BaseTable, UpdateTable, IDField, TitleField, WorkFlowProcessCode, WorkFlowStatusField, Entity, CodeBehindAssembly) VALUES
 ('0f0a0000-0000-4000-8000-000000000801', 'MPRO_INVOICE', 'Invoice', 'Invoice', 'Invoice', 'ID', 'InvoiceNumber', NULL, '', 'Invoice', 'Ralrivel.MobilePro.UI.SystemPages.InvoicePage.InvoicePageV10');
INSERT INTO FormTab (ID, FormName, TabName, DisplayLabel) VALUES ('0f0b0000-0000-4000-8000-000000000802', 'MPRO_INVOICE', 'General', 'General');
INSERT INTO FormSection (ID, FormName, FormTabID, Title) VALUES ('0f0c0000-0000-4000-8000-000000000802', 'MPRO_INVOICE', '0f0b0000-0000-4000-8000-000000000802', 'Invoice');
INSERT INTO FormField (ID, FormName, TabName, FieldName, ControlType, TabOrder, Row, Label, DataType, Required, ReadOnlyModify, Hidden, SelectList, RelativeFormSectionID, RelativeRow, RelativeFormTabID, BindingType, OnClick) VALUES
 ('0f0d0000-0000-4000-8000-000000000801', 'MPRO_INCIDENT', 'Invoices', 'Invoices', 'Table', 1, 1, 'Invoices', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000801', 1, '0f0b0000-0000-4000-8000-000000000801', 'Unbound', ''),
 ('0f0d0000-0000-4000-8000-000000000811', 'MPRO_INVOICE', 'General', 'InvoiceNumber', 'Field', 1, 1, 'Invoice #', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000802', 1, '0f0b0000-0000-4000-8000-000000000802', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000812', 'MPRO_INVOICE', 'General', 'InvoiceDescription', 'Field', 2, 2, 'Description', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000802', 2, '0f0b0000-0000-4000-8000-000000000802', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000813', 'MPRO_INVOICE', 'General', 'BillToCompanyCode', 'Field', 3, 3, 'Customer', 'String', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000802', 3, '0f0b0000-0000-4000-8000-000000000802', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000814', 'MPRO_INVOICE', 'General', 'RemainingBalanceReadOnly', 'Field', 4, 4, 'Balance', 'Money', 0, 1, 0, '', '0f0c0000-0000-4000-8000-000000000802', 4, '0f0b0000-0000-4000-8000-000000000802', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000815', 'MPRO_INVOICE', 'General', 'RemainingBalance', 'Field', 5, 5, 'Amount to pay', 'Money', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000802', 5, '0f0b0000-0000-4000-8000-000000000802', 'Data', ''),
 ('0f0d0000-0000-4000-8000-000000000816', 'MPRO_INVOICE', 'General', 'UnboundPayButton', 'Button', 6, 6, 'Take Payment', 'String', 0, 0, 0, '', '0f0c0000-0000-4000-8000-000000000802', 6, '0f0b0000-0000-4000-8000-000000000802', 'Unbound',
  'LoadPage(Type:EXTERNALAPP,URL:Target=PaySimple|ID=[ID]|Amount=[RemainingBalance]|Description=[InvoiceDescription]|FirstName=[BillToFirstName]|LastName=[BillToLastName]|Email=[BillToEmail])');
UPDATE FormField SET LookUpTable = 'MPRO_INVOICES', LookUpLinkField = 'IncidentNumber' WHERE ID = '0f0d0000-0000-4000-8000-000000000801';

CREATE TABLE Tab (ID UNIQUEIDENTIFIER PRIMARY KEY, ObjectName NVARCHAR NOT NULL, TabName NVARCHAR NOT NULL, Query NVARCHAR NOT NULL, ApplySessionFilter INT NOT NULL DEFAULT 0,
    DisplayLabel NVARCHAR NOT NULL, CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', Hidden INT NOT NULL DEFAULT 0,
    TabOrder INT NOT NULL, CodeBehindAssembly NVARCHAR NOT NULL DEFAULT '', IsActive INT NOT NULL DEFAULT 1, IsCore INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0);
INSERT INTO Tab (ID, ObjectName, TabName, Query, DisplayLabel, TabOrder) VALUES
 ('0f100000-0000-4000-8000-000000000001', 'MPRO_APPOINTMENTS', 'Today', 'date(StartDateTime) = date(''now'')', 'Today', 1),
 ('0f100000-0000-4000-8000-000000000002', 'MPRO_INCIDENTS', 'Open', 'Status <> ''Closed''', 'Open', 1);

CREATE TABLE WorkflowProcess (WorkFlowProcessCode NVARCHAR PRIMARY KEY, Description NVARCHAR NOT NULL, Application NVARCHAR NOT NULL DEFAULT 'RalrivelApp', BaseTable NVARCHAR NOT NULL,
    Entity NVARCHAR NOT NULL, IDField NVARCHAR NOT NULL DEFAULT 'ID', StatusField NVARCHAR NOT NULL, Script NVARCHAR NOT NULL DEFAULT '', MobileScript NVARCHAR NOT NULL DEFAULT '',
    AsyncBusinessObjectCodeBehindAssembly NVARCHAR NOT NULL DEFAULT '', CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000',
    WorkflowProcessFeatureIsActive INT NOT NULL DEFAULT 1, IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0);
INSERT INTO WorkflowProcess (WorkFlowProcessCode, Description, BaseTable, Entity, StatusField) VALUES ('APPOINTMENT', 'Appointment workflow', 'Timesheetdetail', 'Appointment', 'Status');

CREATE TABLE WorkFlowActions (WorkFlowActionID UNIQUEIDENTIFIER PRIMARY KEY, WorkFlowProcessCode NVARCHAR NOT NULL, ActionName NVARCHAR NOT NULL, DisplayText NVARCHAR NOT NULL,
    ActionType NVARCHAR NOT NULL DEFAULT 'Transition', StatusCode NVARCHAR, NextStatusCode NVARCHAR, ValidateFunctionName NVARCHAR, ActionSubName NVARCHAR, Password NVARCHAR,
    RequireCertificate INT NOT NULL DEFAULT 0, TransitionForm NVARCHAR, BatchTable NVARCHAR, CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000',
    ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', AllowTableTransition INT NOT NULL DEFAULT 0, TableTransitionForm NVARCHAR, MobileEnabled INT NOT NULL DEFAULT 1,
    DisplaySequence INT NOT NULL, Description NVARCHAR NOT NULL DEFAULT '', Enabled INT NOT NULL DEFAULT 1, ImageName NVARCHAR NOT NULL DEFAULT '', FPMobileAction NVARCHAR,
    ChecklistEnabled INT NOT NULL DEFAULT 0, WorkflowFENREBEXTransferName NVARCHAR, RevertToPreviousStatus INT NOT NULL DEFAULT 0, MultiSourceWorkflowAction INT NOT NULL DEFAULT 0,
    ProcessMultipleMaxRecords INT NOT NULL DEFAULT 0, ReasonCodeFieldName NVARCHAR NOT NULL DEFAULT '', NotesFieldName NVARCHAR NOT NULL DEFAULT '', SecurityAllowModify INT NOT NULL DEFAULT 1,
    SecurityAllowDelete INT NOT NULL DEFAULT 1, IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1, IsCustomized INT NOT NULL DEFAULT 0,
    WorkflowUpdateExpression NVARCHAR NOT NULL DEFAULT '', ReportName NVARCHAR NOT NULL DEFAULT '', EmailTemplate INT NOT NULL DEFAULT 0, Geocode INT NOT NULL DEFAULT 0);
INSERT INTO WorkFlowActions (WorkFlowActionID, WorkFlowProcessCode, ActionName, DisplayText, StatusCode, NextStatusCode, DisplaySequence, Description, Geocode) VALUES
 ('0f110000-0000-4000-8000-000000000001', 'APPOINTMENT', 'Complete', 'Complete', 'Scheduled', 'Completed', 1, 'Mark the appointment completed', 1);

CREATE TABLE WorkflowStatus (ID UNIQUEIDENTIFIER PRIMARY KEY, WorkFlowProcessCode NVARCHAR NOT NULL, StatusCode NVARCHAR NOT NULL, Description NVARCHAR NOT NULL, DisplaySequence INT NOT NULL,
    IsInitialStatus INT NOT NULL DEFAULT 0, CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO WorkflowStatus (ID, WorkFlowProcessCode, StatusCode, Description, DisplaySequence, IsInitialStatus) VALUES
 ('0f120000-0000-4000-8000-000000000001', 'APPOINTMENT', 'Scheduled', 'Scheduled', 1, 1),
 ('0f120000-0000-4000-8000-000000000002', 'APPOINTMENT', 'Completed', 'Completed', 2, 0);

CREATE TABLE WorkflowActionSourceStatus (ID UNIQUEIDENTIFIER PRIMARY KEY, WorkFlowProcessCode NVARCHAR NOT NULL, ActionName NVARCHAR NOT NULL, StatusCode NVARCHAR NOT NULL,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', IsCore INT NOT NULL DEFAULT 1, IsActive INT NOT NULL DEFAULT 1,
    IsCustomized INT NOT NULL DEFAULT 0, SecurityAllowRead INT NOT NULL DEFAULT 1, SecurityAllowModify INT NOT NULL DEFAULT 1, SecurityAllowDelete INT NOT NULL DEFAULT 1);
INSERT INTO WorkflowActionSourceStatus (ID, WorkFlowProcessCode, ActionName, StatusCode) VALUES ('0f130000-0000-4000-8000-000000000001', 'APPOINTMENT', 'Complete', 'Scheduled');

CREATE TABLE MobileDBSchemaHierarchy (ID UNIQUEIDENTIFIER PRIMARY KEY, ParentMobileDBSchemaName NVARCHAR NOT NULL, ChildMobileDBSchemaName NVARCHAR NOT NULL,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO MobileDBSchemaHierarchy (ID, ParentMobileDBSchemaName, ChildMobileDBSchemaName) VALUES
 ('0f140000-0000-4000-8000-000000000001', 'Incident', 'IncidentTask'),
 ('0f140000-0000-4000-8000-000000000003', 'IncidentTask', 'ChecklistPage'),
 ('0f140000-0000-4000-8000-000000000004', 'ChecklistPage', 'ChecklistItem');

CREATE TABLE EmailTemplate (ID INT PRIMARY KEY, Name NVARCHAR NOT NULL, Subject NVARCHAR NOT NULL, Body NVARCHAR NOT NULL,
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO EmailTemplate (ID, Name, Subject, Body) VALUES (1, 'Appointment report', 'Appointment {Subject}', 'Dear customer, the appointment {Subject} is complete.');

-- ---------------------------------------------------------------- business tables and records
-- Business columns take defaults: what a record must hold is the Required mark of the form fields.
-- MobileProRecordIsDeleted is the server's own deletion flag, answered with each row but no column on the device.
CREATE TABLE Address (ID INT PRIMARY KEY, FullAddress NVARCHAR NOT NULL DEFAULT '', CompanyName NVARCHAR NOT NULL DEFAULT '', Latitude DECIMAL, Longitude DECIMAL,
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO Address (ID, FullAddress, CompanyName, Latitude, Longitude) VALUES
 (1, '12 Harbour Road, Portside', 'Portside Marina', 51.5072, -0.1276),
 (2, '480 Mill Lane, Eastfield', 'Eastfield Dairy', 51.5155, -0.0922);

-- The app's history sync reads the customers' equipment (by LineID) beside the incidents' addresses.
CREATE TABLE CompanyEquipment (LineID NVARCHAR PRIMARY KEY, AddressID INT REFERENCES Address (ID), Description NVARCHAR NOT NULL DEFAULT '', SerialNumber NVARCHAR NOT NULL DEFAULT '',
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO CompanyEquipment (LineID, AddressID, Description, SerialNumber) VALUES ('EQ-1-1', 1, 'Bilge pump', 'BP-4471'), ('EQ-2-1', 2, 'Milk chiller', 'MC-2093');

CREATE TABLE NotificationRecipient (ID INT PRIMARY KEY, UserName NVARCHAR NOT NULL DEFAULT '', UserEmail NVARCHAR NOT NULL DEFAULT '',
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO NotificationRecipient (ID, UserName, UserEmail) VALUES (1, 'Service Desk', 'servicedesk@ralrivel.example'), (2, 'Portside Marina office', 'office@portside.example');

CREATE TABLE ShiftHours (ID INT PRIMARY KEY, EmployeeCode NVARCHAR NOT NULL DEFAULT '', WeekDay NVARCHAR NOT NULL DEFAULT '', StartTimeOfDay INT NOT NULL DEFAULT 480,
    EndTimeOfDay INT NOT NULL DEFAULT 1020, MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO ShiftHours (ID, EmployeeCode, WeekDay) VALUES (1, 'EMP001', 'Monday'), (2, 'EMP001', 'Tuesday'), (3, 'EMP001', 'Wednesday'), (4, 'EMP001', 'Thursday'), (5, 'EMP001', 'Friday');
-- The technician is on call round the clock, every day, so tracking runs whenever the device is used.
INSERT INTO ShiftHours (ID, EmployeeCode, WeekDay) VALUES (6, 'EMP001', 'Saturday'), (7, 'EMP001', 'Sunday');
UPDATE ShiftHours SET StartTimeOfDay = 0, EndTimeOfDay = 1440 WHERE EmployeeCode = 'EMP001';

CREATE TABLE UserProfile (UserID NVARCHAR PRIMARY KEY, UserName NVARCHAR NOT NULL DEFAULT '', EmployeeCode NVARCHAR NOT NULL DEFAULT '', UserEmail NVARCHAR NOT NULL DEFAULT '',
    FPMobileGPSTrackingStatus NVARCHAR NOT NULL DEFAULT '', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO UserProfile (UserID, UserName, EmployeeCode, UserEmail) VALUES ('tech', 'Terry Tech', 'EMP001', 'terry.tech@ralrivel.example');
INSERT INTO UserProfile (UserID, UserName, EmployeeCode, UserEmail) VALUES ('tech2', 'Toni Tech', 'EMP003', 'toni.tech@ralrivel.example');

CREATE TABLE Incident (ID INT PRIMARY KEY, IncidentNumber NVARCHAR NOT NULL DEFAULT '', AddressID NVARCHAR REFERENCES Address (ID), EquipmentLineID NVARCHAR NOT NULL DEFAULT '', CompanyName NVARCHAR NOT NULL DEFAULT '',
    FullAddress NVARCHAR NOT NULL DEFAULT '', Latitude DECIMAL, Longitude DECIMAL, EmployeeCode NVARCHAR NOT NULL DEFAULT '', Status NVARCHAR NOT NULL DEFAULT 'Open',
    StatusInfo NVARCHAR NOT NULL DEFAULT '', CreateDate DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%dT%H:%M:%f', 'now')), MobileProRecordIsDeleted INT NOT NULL DEFAULT 0,
    ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO Incident (ID, IncidentNumber, AddressID, CompanyName, FullAddress, Latitude, Longitude, EmployeeCode, Status, CreateDate) VALUES
 (1001, 'INC-1001', 1, 'Portside Marina', '12 Harbour Road, Portside', 51.5072, -0.1276, 'EMP001', 'Open', '2026-11-30T09:00:00.000'),
 (1002, 'INC-1002', 2, 'Eastfield Dairy', '480 Mill Lane, Eastfield', 51.5155, -0.0922, 'EMP001', 'In Progress', '2026-12-01T10:30:00.000'),
 (901, 'INC-0901', 1, 'Portside Marina', '12 Harbour Road, Portside', 51.5072, -0.1276, 'EMP001', 'Closed', '2026-06-02T08:00:00.000'),
 (902, 'INC-0902', 2, 'Eastfield Dairy', '480 Mill Lane, Eastfield', 51.5155, -0.0922, 'EMP002', 'Closed', '2026-07-15T13:00:00.000');
-- The app reads an incident's number as a whole number, and places it on the map by its customer, request date and assignee.
ALTER TABLE Incident ADD COLUMN CustomerName NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Incident ADD COLUMN RequestDateTime DATETIME;
ALTER TABLE Incident ADD COLUMN AssignedTo NVARCHAR NOT NULL DEFAULT '';
UPDATE Incident SET IncidentNumber = CAST(ID AS TEXT), CustomerName = CompanyName, RequestDateTime = CreateDate, AssignedTo = EmployeeCode;
-- The site contact, called, texted and e-mailed from the incident.
ALTER TABLE Incident ADD COLUMN ContactPhone NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Incident ADD COLUMN ContactEmail NVARCHAR NOT NULL DEFAULT '';
UPDATE Incident SET ContactPhone = '+44 20 7946 0101', ContactEmail = 'office@portside.example' WHERE AddressID = 1;
UPDATE Incident SET ContactPhone = '+44 20 7946 0202', ContactEmail = 'dairy@eastfield.example' WHERE AddressID = 2;

CREATE TABLE IncidentTask (ID INT PRIMARY KEY, IncidentID INT REFERENCES Incident (ID), Description NVARCHAR NOT NULL DEFAULT '', Status NVARCHAR NOT NULL DEFAULT 'Open',
    EmployeeCode NVARCHAR NOT NULL DEFAULT '', ChecklistVersionDate DATETIME, MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000',
    IncidentNumber INT NOT NULL DEFAULT 0, TaskNumber INT NOT NULL DEFAULT 1, ChecklistTemplate NVARCHAR NOT NULL DEFAULT '');
INSERT INTO IncidentTask (ID, IncidentID, Description, EmployeeCode, ChecklistVersionDate, IncidentNumber, TaskNumber, ChecklistTemplate) VALUES (2001, 1001, 'Annual pump inspection', 'EMP001', '2026-11-30T09:05:00.000', 1001, 1, 'Pump inspection');
-- Not yet given a technician by the office: the server refuses a change to it ('Technician' is required).
INSERT INTO IncidentTask (ID, IncidentID, Description, EmployeeCode, IncidentNumber, TaskNumber) VALUES (2002, 1002, 'Compressor replacement', '', 1002, 1);

CREATE TABLE ChecklistPage (ID NVARCHAR PRIMARY KEY, IncidentTaskID INT REFERENCES IncidentTask (ID), PageNumber INT NOT NULL DEFAULT 1, Name NVARCHAR NOT NULL DEFAULT '',
    CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO ChecklistPage (ID, IncidentTaskID, PageNumber, Name) VALUES ('CP-2001-1', 2001, 1, 'Safety'), ('CP-2001-2', 2001, 2, 'Pump');

CREATE TABLE ChecklistItem (ID NVARCHAR PRIMARY KEY, IncidentTaskID INT REFERENCES IncidentTask (ID), ChecklistPageID NVARCHAR REFERENCES ChecklistPage (ID),
    ParentChecklistItemID NVARCHAR NOT NULL DEFAULT '', CategoryCode NVARCHAR NOT NULL DEFAULT '', StepNumber INT NOT NULL DEFAULT 1, TaskDescription NVARCHAR NOT NULL DEFAULT '',
    Notes NVARCHAR NOT NULL DEFAULT '', AnswerFormat NVARCHAR NOT NULL DEFAULT 'Text', AllowedValues NVARCHAR NOT NULL DEFAULT '', IsRequired BIT NOT NULL DEFAULT 0,
    IsDeliverable BIT NOT NULL DEFAULT 0, IsHeader BIT NOT NULL DEFAULT 0, IsRepeatable BIT NOT NULL DEFAULT 0, RepeatLabel NVARCHAR NOT NULL DEFAULT '', SmartAnswer NVARCHAR NOT NULL DEFAULT '',
    IsCustomerRequired BIT NOT NULL DEFAULT 0, ChecklistTemplateItemRecord INT NOT NULL DEFAULT 0, Value NVARCHAR NOT NULL DEFAULT '', DocumentIndex INT NOT NULL DEFAULT 0,
    IsCompleted BIT NOT NULL DEFAULT 0, Status NVARCHAR NOT NULL DEFAULT 'Open', IsReceived BIT NOT NULL DEFAULT 0, CreateDate DATETIME NOT NULL DEFAULT '2026-11-30T09:05:00.000',
    ModifiedByUser NVARCHAR NOT NULL DEFAULT '', IsRejected BIT NOT NULL DEFAULT 0, PerformSync BIT NOT NULL DEFAULT 0, CopiedFromChecklistItemID NVARCHAR NOT NULL DEFAULT '',
    HelpDocumentIndex INT NOT NULL DEFAULT 0, HelpText NVARCHAR NOT NULL DEFAULT '', SortSequence NVARCHAR NOT NULL DEFAULT '', SmartAnswerTemplate INT NOT NULL DEFAULT 0,
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO ChecklistItem (ID, IncidentTaskID, ChecklistPageID, StepNumber, SortSequence, TaskDescription, AnswerFormat, AllowedValues, HelpText, IsRequired, IsRepeatable, RepeatLabel) VALUES
 ('CI-2001-1', 2001, 'CP-2001-1', 1, 'T001-P001-001', 'Pump isolated and locked out?', 'Radio', 'Yes;No', 'Lock the isolator and keep the key.', 1, 0, ''),
 ('CI-2001-2', 2001, 'CP-2001-1', 2, 'T001-P001-002', 'Site notes', 'Notes', '', '', 0, 0, ''),
 ('CI-2001-5', 2001, 'CP-2001-1', 3, 'T001-P001-003', 'Isolator tag number', 'Text', '', '', 0, 0, ''),
 ('CI-2001-6', 2001, 'CP-2001-1', 4, 'T001-P001-004', 'Pump condition', 'SelectList', 'Good;Worn;Replace', '', 1, 0, ''),
 ('CI-2001-7', 2001, 'CP-2001-1', 5, 'T001-P001-005', 'Last service date', 'Date', '', '', 0, 0, ''),
 ('CI-2001-8', 2001, 'CP-2001-1', 6, 'T001-P001-006', 'Inspection started', 'DateTime', '', '', 0, 0, ''),
 ('CI-2001-9', 2001, 'CP-2001-1', 7, 'T001-P001-007', 'Site contact phone', 'Phone', '', '', 0, 0, ''),
 ('CI-2001-10', 2001, 'CP-2001-1', 8, 'T001-P001-008', 'Pump serial number', 'Barcode', '', '', 0, 0, ''),
 ('CI-2001-11', 2001, 'CP-2001-1', 9, 'T001-P001-009', 'Photos and documents', 'Label', '', '', 0, 0, ''),
 ('CI-2001-12', 2001, 'CP-2001-1', 10, 'T001-P001-010', 'Photo of the pump plate', 'Attachment', '', '', 0, 0, ''),
 ('CI-2001-3', 2001, 'CP-2001-2', 1, 'T001-P002-001', 'Discharge pressure (bar)', 'Number', '', 'Read the gauge at full flow.', 1, 1, 'Add another reading'),
 ('CI-2001-4', 2001, 'CP-2001-2', 2, 'T001-P002-002', 'Customer signature', 'Signature', '', '', 1, 0, '');

CREATE TABLE Timesheetdetail (ID INT PRIMARY KEY, IncidentID INT REFERENCES Incident (ID), EmployeeCode NVARCHAR NOT NULL DEFAULT '', Subject NVARCHAR NOT NULL DEFAULT '',
    StartDateTime DATETIME, EndDateTime DATETIME, FullAddress NVARCHAR NOT NULL DEFAULT '', Latitude DECIMAL, Longitude DECIMAL,
    Status NVARCHAR NOT NULL DEFAULT 'Scheduled', StatusInfo NVARCHAR NOT NULL DEFAULT '', MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
-- Today and tomorrow, as of the server's start.
INSERT INTO Timesheetdetail (ID, IncidentID, EmployeeCode, Subject, StartDateTime, EndDateTime, FullAddress, Latitude, Longitude) VALUES
 (3001, 1001, 'EMP001', 'Pump inspection at Portside Marina', strftime('%Y-%m-%dT09:00:00.000', 'now'), strftime('%Y-%m-%dT11:00:00.000', 'now'), '12 Harbour Road, Portside', 51.5072, -0.1276),
 (3002, 1002, 'EMP001', 'Chiller repair at Eastfield Dairy', strftime('%Y-%m-%dT13:00:00.000', 'now'), strftime('%Y-%m-%dT15:30:00.000', 'now'), '480 Mill Lane, Eastfield', 51.5155, -0.0922),
 (3003, 1002, 'EMP001', 'Chiller follow-up at Eastfield Dairy', strftime('%Y-%m-%dT10:00:00.000', 'now', '+1 day'), strftime('%Y-%m-%dT11:00:00.000', 'now', '+1 day'), '480 Mill Lane, Eastfield', 51.5155, -0.0922),
 (3004, NULL, 'EMP002', 'Depot stock count', strftime('%Y-%m-%dT08:00:00.000', 'now'), strftime('%Y-%m-%dT09:00:00.000', 'now'), 'Depot', NULL, NULL);
-- The map labels an appointment with its company.
ALTER TABLE Timesheetdetail ADD COLUMN CompanyName NVARCHAR;
UPDATE Timesheetdetail SET CompanyName = (SELECT CompanyName FROM Incident WHERE Incident.ID = Timesheetdetail.IncidentID);
-- What the device calendar's events are made of: the work order and customer, the work and the place.
ALTER TABLE Timesheetdetail ADD COLUMN IncidentNumber INT;
ALTER TABLE Timesheetdetail ADD COLUMN CustomerName NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Timesheetdetail ADD COLUMN ProjectNumber NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Timesheetdetail ADD COLUMN Description NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Timesheetdetail ADD COLUMN IncidentProblemNotes NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Timesheetdetail ADD COLUMN Location NVARCHAR NOT NULL DEFAULT '';
ALTER TABLE Timesheetdetail ADD COLUMN ScheduledDuration INT NOT NULL DEFAULT 60;
UPDATE Timesheetdetail SET IncidentNumber = IncidentID, CustomerName = coalesce(CompanyName, ''), Description = Subject, Location = FullAddress;

CREATE TABLE Attachment (DocumentIndex INT PRIMARY KEY, LinkType NVARCHAR NOT NULL DEFAULT '', LinkValue NVARCHAR NOT NULL DEFAULT '', DocumentName NVARCHAR NOT NULL DEFAULT '',
    DocumentType NVARCHAR NOT NULL DEFAULT '', Description NVARCHAR NOT NULL DEFAULT '', KBGroup NVARCHAR NOT NULL DEFAULT 'Internal', DocumentTable NVARCHAR NOT NULL DEFAULT '',
    DocumentKey NVARCHAR NOT NULL DEFAULT '', Document TEXT NOT NULL DEFAULT '', Thumbnail TEXT NOT NULL DEFAULT '', MobileProFilePath NVARCHAR NOT NULL DEFAULT '', MobileProIsDownloaded INT NOT NULL DEFAULT 0,
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO Attachment (DocumentIndex, LinkType, LinkValue, DocumentName, DocumentType, Description) VALUES
 (5001, 'Incident', '1001', 'pump-room-notes.txt', 'text/plain', 'Pump room access notes');
INSERT INTO AttachmentDocument (DocumentIndex, Content) VALUES (5001, CAST('Pump room: key at the marina office. Isolator on the north wall.' AS BLOB));
-- The help document of a checklist item (ChecklistItem.HelpDocumentIndex).
INSERT INTO Attachment (DocumentIndex, LinkType, LinkValue, DocumentName, DocumentType, Description) VALUES
 (5004, 'ChecklistItem', 'CI-2001-3', 'gauge-reading-guide.txt', 'text/plain', 'How to read the discharge gauge');
INSERT INTO AttachmentDocument (DocumentIndex, Content) VALUES (5004, CAST('Open the discharge valve fully, wait 30 seconds, read the outer bar scale.' AS BLOB));
UPDATE ChecklistItem SET HelpDocumentIndex = 5004 WHERE ID = 'CI-2001-3';

CREATE TABLE MobileGPSActivity (record INT PRIMARY KEY, ActivityDate DATETIME, EmployeeCode NVARCHAR NOT NULL DEFAULT '', UserID NVARCHAR NOT NULL DEFAULT '',
    DeviceID NVARCHAR NOT NULL DEFAULT '', ActivityType NVARCHAR NOT NULL DEFAULT '', Latitude DECIMAL, Longitude DECIMAL, Accuracy DECIMAL, Speed DECIMAL, Altitude DECIMAL,
    BatteryLevel NVARCHAR NOT NULL DEFAULT '', BatteryIsCharging INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');

-- Projects and their tasks, pulled by the app's project sync level (My Projects: the employee's; All Projects: every one).
INSERT INTO MobileDBSchema (Name, Application, Entity, DependencyOrder, SQLTableName, IDFieldName, IDFieldDataType, ExportFENREBEXTransferName, RecordDescriptionTextSqlStatement) VALUES
 ('Project', 'RalrivelApp', 'Project', 28, 'Project', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-Project-InExport', 'SELECT Description FROM Project WHERE ID = @ID'),
 ('ProjectTask', 'RalrivelApp', 'Project Task', 29, 'ProjectTask', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-ProjectTask-InExport', 'SELECT Description FROM ProjectTask WHERE ID = @ID');
CREATE TABLE Project (ID INT PRIMARY KEY, ProjectNumber NVARCHAR NOT NULL DEFAULT '', Description NVARCHAR NOT NULL DEFAULT '', EmployeeCode NVARCHAR NOT NULL DEFAULT '',
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO Project (ID, ProjectNumber, Description, EmployeeCode) VALUES (7001, 'PRJ-7001', 'Marina pump house refit', 'EMP001'), (7002, 'PRJ-7002', 'Eastfield boiler replacement', 'EMP003');
CREATE TABLE ProjectTask (ID INT PRIMARY KEY, ProjectID INT NOT NULL, Description NVARCHAR NOT NULL DEFAULT '', EmployeeCode NVARCHAR NOT NULL DEFAULT '',
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO ProjectTask (ID, ProjectID, Description, EmployeeCode) VALUES (7101, 7001, 'Strip out old pump', 'EMP001'), (7102, 7002, 'Commission new boiler', 'EMP003');

CREATE TABLE StockLocation (ID NVARCHAR PRIMARY KEY, Name NVARCHAR NOT NULL DEFAULT '', MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO StockLocation (ID, Name) VALUES ('MAIN', 'Main warehouse'), ('VAN-01', 'Van 01');
CREATE TABLE VanStock (ID INT PRIMARY KEY, ItemERPRecordID NVARCHAR NOT NULL DEFAULT '', Description NVARCHAR NOT NULL DEFAULT '', StockLocation NVARCHAR REFERENCES StockLocation (ID),
    Quantity INT NOT NULL DEFAULT 0, EmployeeCode NVARCHAR NOT NULL DEFAULT '', MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO VanStock (ID, ItemERPRecordID, Description, StockLocation, Quantity, EmployeeCode) VALUES (1, 'PUMP-100', 'Centrifugal pump 1.5 kW', 'VAN-01', 1, 'EMP001');

-- A live table, read page by page from the server (TableDef.TransferName) and kept on no device.
CREATE TABLE PartsCatalog (ID INT PRIMARY KEY, BCItemNumber NVARCHAR NOT NULL, Description NVARCHAR NOT NULL, UnitPrice DECIMAL NOT NULL, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO PartsCatalog (ID, BCItemNumber, Description, UnitPrice) VALUES (1, 'PUMP-100', 'Centrifugal pump 1.5 kW', 420.0), (2, 'FILTER-20', 'Inlet filter 20 micron', 18.5), (3, 'SEAL-7', 'Mechanical seal kit', 64.0);

-- An invoice's balance as the server keeps it, and the amount the app offers to pay (the balance); payments taken in the app come back as PaymentTransaction rows.
INSERT INTO MobileDBSchema (Name, Application, Entity, DependencyOrder, SQLTableName, IDFieldName, IDFieldDataType, ExportFENREBEXTransferName, ImportFENREBEXTransferName, IsEditableTable, RecordDescriptionTextSqlStatement) VALUES
 ('Invoice', 'RalrivelApp', 'Invoice', 30, 'Invoice', 'ID', 'INT', 'RalrivelMobileProReadRalrivelApp-Invoice-InExport', 'RalrivelMobileProUpdateRalrivelApp-Invoice-InImport', 1, 'SELECT InvoiceNumber FROM Invoice WHERE ID = @ID'),
 ('PaymentTransaction', 'RalrivelApp', 'Payment Transaction', 31, 'PaymentTransaction', 'record', 'INT', 'RalrivelMobileProReadRalrivelApp-PaymentTransaction-InExport', 'RalrivelMobileProUpdateRalrivelApp-PaymentTransaction-InImport', 1, '');
CREATE TABLE Invoice (ID INT PRIMARY KEY, InvoiceNumber NVARCHAR NOT NULL DEFAULT '', InvoiceDescription NVARCHAR NOT NULL DEFAULT '', BillToCompanyCode NVARCHAR NOT NULL DEFAULT '',
    BillToFirstName NVARCHAR NOT NULL DEFAULT '', BillToLastName NVARCHAR NOT NULL DEFAULT '', BillToEmail NVARCHAR NOT NULL DEFAULT '', IncidentNumber INT NOT NULL DEFAULT 0,
    ProjectNumber NVARCHAR NOT NULL DEFAULT '', RemainingBalanceReadOnly DECIMAL NOT NULL DEFAULT 0, RemainingBalance DECIMAL NOT NULL DEFAULT 0,
    MobileProRecordIsDeleted INT NOT NULL DEFAULT 0, ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO Invoice (ID, InvoiceNumber, InvoiceDescription, BillToCompanyCode, BillToFirstName, BillToLastName, BillToEmail, IncidentNumber, ProjectNumber, RemainingBalanceReadOnly, RemainingBalance) VALUES
 (4001, 'INV-4001', 'Annual pump inspection', 'PORTSIDE', 'Pat', 'Quay', 'office@portside.example', 1001, 'PRJ-7001', 250.0, 250.0),
 (4002, 'INV-4002', 'Compressor replacement deposit', 'EASTFIELD', 'Dana', 'Mills', 'dairy@eastfield.example', 1002, '', 480.0, 480.0);
CREATE TABLE PaymentTransaction (record INT PRIMARY KEY, TransactionId NVARCHAR NOT NULL DEFAULT '', TransactionDate DATETIME, TransactionAmount DECIMAL NOT NULL DEFAULT 0,
    TransactionType NVARCHAR NOT NULL DEFAULT '', TransactionSubType NVARCHAR NOT NULL DEFAULT '', TransactionCard NVARCHAR NOT NULL DEFAULT '', TransactionAccountId NVARCHAR NOT NULL DEFAULT '',
    TransactionStatus NVARCHAR NOT NULL DEFAULT '', TransactionErrorMessage NVARCHAR NOT NULL DEFAULT '', CompanyCode NVARCHAR NOT NULL DEFAULT '', Notes NVARCHAR NOT NULL DEFAULT '',
    InvoiceNumber NVARCHAR NOT NULL DEFAULT '', IncidentNumber INT NOT NULL DEFAULT 0, ProjectNumber NVARCHAR NOT NULL DEFAULT '', PaymentPlatform NVARCHAR NOT NULL DEFAULT '',
    ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');

-- ---------------------------------------------------------------- columns of every schema table, from the tables above
CREATE TABLE MobileDBSchemaColumn (MobileDBSchemaName NVARCHAR NOT NULL, ColumnName NVARCHAR NOT NULL, DataType NVARCHAR NOT NULL, IsIDField INT NOT NULL,
    ReferencedColumn NVARCHAR NOT NULL, ReferencedTable NVARCHAR NOT NULL, Ordinal INT NOT NULL, PRIMARY KEY (MobileDBSchemaName, ColumnName));
-- DependentEntities of Form and TableDef is added by the app itself to the Form and Table entities;
-- MobileProRecordIsDeleted stays on the server.
INSERT INTO MobileDBSchemaColumn
SELECT s.Name, c.name, upper(c.type), c.pk > 0, coalesce(f."to", ''), coalesce(f."table", ''), c.cid
FROM MobileDBSchema s JOIN pragma_table_info(s.SQLTableName) c LEFT JOIN pragma_foreign_key_list(s.SQLTableName) f ON f."from" = c.name
WHERE NOT (s.Entity IN ('Form', 'Table') AND c.name = 'DependentEntities') AND c.name <> 'MobileProRecordIsDeleted';
-- A checklist item's document is an Attachment (0 when it has none, so no enforced foreign key).
UPDATE MobileDBSchemaColumn SET ReferencedColumn = 'DocumentIndex', ReferencedTable = 'Attachment' WHERE MobileDBSchemaName = 'ChecklistItem' AND ColumnName = 'DocumentIndex';

CREATE TABLE MobileDBSchemaColumnFKReference (ID UNIQUEIDENTIFIER PRIMARY KEY, TableName NVARCHAR NOT NULL, ColumnName NVARCHAR NOT NULL, ReferencedTableName NVARCHAR NOT NULL,
    ReferencedColumnName NVARCHAR NOT NULL, CreateDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000', ModifyDate DATETIME NOT NULL DEFAULT '2026-01-01T00:00:00.000');
INSERT INTO MobileDBSchemaColumnFKReference (ID, TableName, ColumnName, ReferencedTableName, ReferencedColumnName)
SELECT printf('0f150000-0000-4000-8000-%012d', row_number() OVER (ORDER BY MobileDBSchemaName, ColumnName)), MobileDBSchemaName, ColumnName, ReferencedTable, ReferencedColumn
FROM MobileDBSchemaColumn WHERE ReferencedTable <> '';
-- The FK reference rows are themselves a schema table, so their columns are listed too.
INSERT INTO MobileDBSchemaColumn
SELECT 'MobileDBSchemaColumnFKReference', c.name, upper(c.type), c.pk > 0, '', '', c.cid FROM pragma_table_info('MobileDBSchemaColumnFKReference') c;
