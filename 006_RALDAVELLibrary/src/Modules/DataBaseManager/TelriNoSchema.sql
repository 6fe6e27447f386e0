-- telriNo database: every table and view the program reads or writes, and the rows it expects to find.
-- Run by DBManager.CreateDBTables batch by batch (split on GO lines). Existing tables, views' data and rows are kept.

-- Master data
IF OBJECT_ID(N'dbo.tbl_clients', N'U') IS NULL
CREATE TABLE dbo.tbl_clients (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	ClientIdentifier nvarchar(255) NULL,
	Name1 nvarchar(255) NULL,
	Name2 nvarchar(255) NULL,
	Name3 nvarchar(255) NULL,
	AdditionalAddressInformation nvarchar(255) NULL,
	Adress nvarchar(255) NULL,
	ZIP_Code nvarchar(20) NULL,
	Location nvarchar(255) NULL,
	Country nvarchar(255) NULL,
	UStID nvarchar(50) NULL,
	TelephoneNumber nvarchar(50) NULL,
	FaxNumber nvarchar(50) NULL,
	EMailAdress nvarchar(255) NULL,
	Color nvarchar(16) NOT NULL DEFAULT '#FF808080',
	IsVisible bit NOT NULL DEFAULT 1)
GO
IF OBJECT_ID(N'dbo.tbl_category', N'U') IS NULL
CREATE TABLE dbo.tbl_category (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(32) NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_projects', N'U') IS NULL
CREATE TABLE dbo.tbl_projects (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Client_ID bigint NOT NULL,
	Category_ID bigint NOT NULL,
	Reference nvarchar(255) NOT NULL DEFAULT '',
	Caption nvarchar(255) NOT NULL,
	Description nvarchar(max) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_internalProjectStatus', N'U') IS NULL
CREATE TABLE dbo.tbl_internalProjectStatus (
	ID bigint NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_projectStatus', N'U') IS NULL
CREATE TABLE dbo.tbl_projectStatus (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Description nvarchar(max) NULL,
	InternalStatus_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_projectsExtension', N'U') IS NULL
CREATE TABLE dbo.tbl_projectsExtension (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Project_ID bigint NOT NULL,
	Value float NOT NULL DEFAULT 0,
	Status_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_status', N'U') IS NULL
CREATE TABLE dbo.tbl_status (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Description nvarchar(max) NULL,
	IsUnchanged bit NULL,
	IsRelevantToPayroll bit NULL,
	IsPayrolled bit NULL,
	IsPrinted bit NULL)
GO

-- Users, groups and rights
IF OBJECT_ID(N'dbo.tbl_user', N'U') IS NULL
CREATE TABLE dbo.tbl_user (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(50) NOT NULL,
	Title nvarchar(50) NULL,
	Forename nvarchar(100) NOT NULL,
	Surname nvarchar(100) NOT NULL,
	GenderIsFemale bit NOT NULL DEFAULT 0,
	Salt nvarchar(100) NULL,
	IsGodModeEnabled bit NOT NULL DEFAULT 0)
GO
IF OBJECT_ID(N'dbo.tbl_userGroups', N'U') IS NULL
CREATE TABLE dbo.tbl_userGroups (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Description nvarchar(max) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_module', N'U') IS NULL
CREATE TABLE dbo.tbl_module (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL,
	Description nvarchar(max) NULL,
	InternalName nvarchar(100) NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_groupAccess', N'U') IS NULL
CREATE TABLE dbo.tbl_groupAccess (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Group_ID bigint NOT NULL,
	Module_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_userAccess', N'U') IS NULL
CREATE TABLE dbo.tbl_userAccess (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Group_ID bigint NOT NULL,
	User_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_userWorktime', N'U') IS NULL
CREATE TABLE dbo.tbl_userWorktime (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	UserID bigint NOT NULL,
	Year int NOT NULL DEFAULT 0,
	Month int NOT NULL DEFAULT 0,
	MaxWorkHours int NOT NULL DEFAULT 0)
GO
IF OBJECT_ID(N'dbo.tbl_password_security', N'U') IS NULL
CREATE TABLE dbo.tbl_password_security (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	LowerChars int NOT NULL,
	UpperChars int NOT NULL,
	Digits int NOT NULL,
	SpecialChars int NOT NULL,
	MinChars int NOT NULL,
	MaxChars int NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_user_clients', N'U') IS NULL
CREATE TABLE dbo.tbl_user_clients (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	User_ID bigint NOT NULL,
	Client_ID bigint NOT NULL,
	ClientUserCaption nvarchar(255) NOT NULL,
	Color nvarchar(16) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_user_projects', N'U') IS NULL
CREATE TABLE dbo.tbl_user_projects (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	User_ID bigint NOT NULL,
	Project_ID bigint NOT NULL,
	ProjectUserCaption nvarchar(255) NOT NULL)
GO

-- Time records
IF OBJECT_ID(N'dbo.tbl_timerecords', N'U') IS NULL
CREATE TABLE dbo.tbl_timerecords (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Project_ID bigint NOT NULL,
	User_ID bigint NOT NULL,
	StartTime datetime NOT NULL,
	EndTime datetime NULL,
	Comment nvarchar(max) NULL,
	TravelCosts decimal(18,2) NULL,
	TravelDisctance float NULL,
	Status_ID bigint NULL)
GO

-- Settings
IF OBJECT_ID(N'dbo.tbl_settings', N'U') IS NULL
CREATE TABLE dbo.tbl_settings (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Content nvarchar(max) NULL)
GO

-- Billing
IF OBJECT_ID(N'dbo.tbl_currency', N'U') IS NULL
CREATE TABLE dbo.tbl_currency (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL,
	Symbol nvarchar(10) NULL,
	IsActive bit NOT NULL DEFAULT 0)
GO
IF OBJECT_ID(N'dbo.tbl_vat', N'U') IS NULL
CREATE TABLE dbo.tbl_vat (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL,
	Value float NOT NULL DEFAULT 0)
GO
IF OBJECT_ID(N'dbo.tbl_productPackage', N'U') IS NULL
CREATE TABLE dbo.tbl_productPackage (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL,
	Description nvarchar(255) NULL,
	SingularQuantity nvarchar(255) NULL,
	PluralQuantity nvarchar(255) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_product', N'U') IS NULL
CREATE TABLE dbo.tbl_product (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Description nvarchar(255) NULL,
	ProductPackage_ID bigint NULL,
	VAT_ID bigint NULL)
GO
IF OBJECT_ID(N'dbo.tbl_referenceTyp', N'U') IS NULL
CREATE TABLE dbo.tbl_referenceTyp (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_documentTypes', N'U') IS NULL
CREATE TABLE dbo.tbl_documentTypes (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL)
GO
IF OBJECT_ID(N'dbo.tbl_contract', N'U') IS NULL
CREATE TABLE dbo.tbl_contract (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NULL,
	Description nvarchar(max) NULL,
	Client_ID bigint NULL,
	Project_ID bigint NULL,
	Rounding int NULL,
	ValidFrom datetime NULL,
	ValidTo datetime NULL,
	CashDiscountValue float NULL,
	CashDiscountInDays int NULL,
	TermOfCreditInDays int NULL)
GO
IF OBJECT_ID(N'dbo.tbl_contractDetail', N'U') IS NULL
CREATE TABLE dbo.tbl_contractDetail (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Contract_ID bigint NOT NULL,
	ReferenceType_ID bigint NULL,
	Reference_ID bigint NULL,
	Currency_ID bigint NOT NULL,
	IsCumulative bit NOT NULL DEFAULT 0,
	Product_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_contractDetailScale', N'U') IS NULL
CREATE TABLE dbo.tbl_contractDetailScale (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ContractDetail_ID bigint NOT NULL,
	QuantityTo bigint NULL,
	Amount bigint NOT NULL DEFAULT 0)
GO
IF OBJECT_ID(N'dbo.tbl_sentence', N'U') IS NULL
CREATE TABLE dbo.tbl_sentence (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Caption nvarchar(255) NOT NULL,
	Sentence nvarchar(max) NULL,
	DocumentTyp_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_billNumberSettings', N'U') IS NULL
CREATE TABLE dbo.tbl_billNumberSettings (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DocumentTyp_ID bigint NOT NULL,
	ValidFrom datetime NOT NULL,
	ValidTo datetime NOT NULL,
	Praefix nvarchar(50) NULL,
	Suffix nvarchar(50) NULL,
	CharCount int NULL,
	StartValue bigint NULL,
	EndValue bigint NULL)
GO
IF OBJECT_ID(N'dbo.tbl_bill', N'U') IS NULL
CREATE TABLE dbo.tbl_bill (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	BillNr nvarchar(50) NULL,
	Data nvarchar(max) NULL,
	DateCreated datetime NULL,
	DateBill datetime NULL,
	DateCashDiscount datetime NULL,
	CashDiscountValue float NULL,
	TermOfCredit datetime NULL,
	IsCanceled bit NOT NULL DEFAULT 0,
	Sentences_ID bigint NULL,
	Client_ID bigint NOT NULL,
	Currency_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_billPosition', N'U') IS NULL
CREATE TABLE dbo.tbl_billPosition (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Bill_ID bigint NOT NULL,
	Amount bigint NOT NULL,
	Quantity float NOT NULL,
	VAT_ID bigint NOT NULL,
	Product_ID bigint NOT NULL,
	Project_ID bigint NULL)
GO
IF OBJECT_ID(N'dbo.tbl_recordTable', N'U') IS NULL
CREATE TABLE dbo.tbl_recordTable (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	Bill_ID bigint NOT NULL,
	Record_ID bigint NOT NULL)
GO
IF OBJECT_ID(N'dbo.tbl_document', N'U') IS NULL
CREATE TABLE dbo.tbl_document (
	ID bigint IDENTITY(1,1) NOT NULL PRIMARY KEY,
	DocNr nvarchar(50) NULL,
	Type int NOT NULL,
	IsCanceled bit NOT NULL DEFAULT 0)
GO

-- Views of the client and project lists
IF OBJECT_ID(N'dbo.vw_ui_client_all', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_client_all
GO
CREATE VIEW dbo.vw_ui_client_all AS
SELECT ID, Caption, ClientIdentifier, Name1, Name2, Name3, AdditionalAddressInformation, Adress, ZIP_Code, Location,
	Country, UStID, TelephoneNumber, FaxNumber, EMailAdress, Color, IsVisible
FROM dbo.tbl_clients WHERE IsVisible = 1
GO
IF OBJECT_ID(N'dbo.vw_ui_client_hidden', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_client_hidden
GO
CREATE VIEW dbo.vw_ui_client_hidden AS
SELECT ID, Caption, ClientIdentifier, Name1, Name2, Name3, AdditionalAddressInformation, Adress, ZIP_Code, Location,
	Country, UStID, TelephoneNumber, FaxNumber, EMailAdress, Color, IsVisible
FROM dbo.tbl_clients WHERE IsVisible = 0
GO
-- A user's bookmarked clients, and the clients of the user's bookmarked projects.
IF OBJECT_ID(N'dbo.vw_ui_client_bookmarks', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_client_bookmarks
GO
CREATE VIEW dbo.vw_ui_client_bookmarks AS
SELECT c.ID, ISNULL(uc.ClientUserCaption, c.Caption) AS Caption, ISNULL(uc.Color, c.Color) AS Color, uc.User_ID
FROM dbo.tbl_user_clients uc INNER JOIN dbo.tbl_clients c ON c.ID = uc.Client_ID
UNION
SELECT c.ID, c.Caption, c.Color, up.User_ID
FROM dbo.tbl_user_projects up INNER JOIN dbo.tbl_projects p ON p.ID = up.Project_ID INNER JOIN dbo.tbl_clients c ON c.ID = p.Client_ID
WHERE NOT EXISTS (SELECT * FROM dbo.tbl_user_clients uc WHERE uc.Client_ID = c.ID AND uc.User_ID = up.User_ID)
GO
IF OBJECT_ID(N'dbo.vw_ui_project_all', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_project_all
GO
CREATE VIEW dbo.vw_ui_project_all AS
SELECT p.ID, p.Client_ID, p.Category_ID, p.Caption, LTRIM(p.Reference + ' ' + p.Caption) AS ListCaption, p.Reference,
	p.Description, c.Color
FROM dbo.tbl_projects p INNER JOIN dbo.tbl_clients c ON c.ID = p.Client_ID WHERE c.IsVisible = 1
GO
IF OBJECT_ID(N'dbo.vw_ui_project_hidden', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_project_hidden
GO
CREATE VIEW dbo.vw_ui_project_hidden AS
SELECT p.ID, p.Client_ID, p.Category_ID, p.Caption, LTRIM(p.Reference + ' ' + p.Caption) AS ListCaption, p.Reference,
	p.Description, c.Color
FROM dbo.tbl_projects p INNER JOIN dbo.tbl_clients c ON c.ID = p.Client_ID WHERE c.IsVisible = 0
GO
-- ProjectUserCaption holds the list caption the project had when it was bookmarked.
IF OBJECT_ID(N'dbo.vw_ui_project_bookmarks', N'V') IS NOT NULL DROP VIEW dbo.vw_ui_project_bookmarks
GO
CREATE VIEW dbo.vw_ui_project_bookmarks AS
SELECT p.ID, p.Client_ID, up.ProjectUserCaption AS Caption, up.ProjectUserCaption AS ListCaption, p.Reference, c.Color, up.User_ID
FROM dbo.tbl_user_projects up INNER JOIN dbo.tbl_projects p ON p.ID = up.Project_ID INNER JOIN dbo.tbl_clients c ON c.ID = p.Client_ID
GO

-- Rows the program expects: status 1 (new records), one category, the password rules and the IDs it names in code.
IF NOT EXISTS (SELECT * FROM dbo.tbl_status)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_status ON
	INSERT INTO dbo.tbl_status (ID, Caption, Description, IsUnchanged, IsRelevantToPayroll, IsPayrolled, IsPrinted) VALUES
		(1, N'Erfasst', N'Neu erfasste Zeit', 1, 1, 0, 0),
		(2, N'Informativ', N'Nicht abrechnungsrelevante Zeit', 0, 0, 0, 0),
		(3, N'Gedruckt', N'Im Bericht gedruckte Zeit', 0, 1, 0, 1)
	SET IDENTITY_INSERT dbo.tbl_status OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_category)
	INSERT INTO dbo.tbl_category (Caption) VALUES (N'Allgemein')
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_password_security)
	INSERT INTO dbo.tbl_password_security (LowerChars, UpperChars, Digits, SpecialChars, MinChars, MaxChars) VALUES (0, 0, 0, 0, 3, 128)
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_internalProjectStatus)
	INSERT INTO dbo.tbl_internalProjectStatus (ID, Caption) VALUES (1, N'Aktiv'), (2, N'Pausiert'), (3, N'Abgeschlossen')
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_projectStatus)
	INSERT INTO dbo.tbl_projectStatus (Caption, Description, InternalStatus_ID)
	VALUES (N'Aktiv', N'Dieses Projekt wird von telriNo mit den internen Projektstatus "Aktiv" behandelt.', 1)
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_documentTypes)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_documentTypes ON
	INSERT INTO dbo.tbl_documentTypes (ID, Caption) VALUES (1, N'Rechnung'), (2, N'Gutschrift'), (3, N'Angebot')
	SET IDENTITY_INSERT dbo.tbl_documentTypes OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_referenceTyp)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_referenceTyp ON
	INSERT INTO dbo.tbl_referenceTyp (ID, Caption) VALUES (1, N'product'), (2, N'user')
	SET IDENTITY_INSERT dbo.tbl_referenceTyp OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_currency)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_currency ON
	INSERT INTO dbo.tbl_currency (ID, Caption, Symbol, IsActive) VALUES (1, N'Euro', N'€', 1)
	SET IDENTITY_INSERT dbo.tbl_currency OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_vat)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_vat ON
	INSERT INTO dbo.tbl_vat (ID, Caption, Value) VALUES (1, N'Keine USt.', 0)
	SET IDENTITY_INSERT dbo.tbl_vat OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_productPackage)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_productPackage ON
	INSERT INTO dbo.tbl_productPackage (ID, Caption, Description, SingularQuantity, PluralQuantity) VALUES
		(1, N'h', N'Standard-Zeitangabe', N'Stunde', N'Stunden'),
		(2, N'km', N'Standard-Entfernungsangabe', N'Kilometer', N'Kilometer'),
		(3, N'Stk', N'Standard-Anzahlangabe', N'Stück', N'Stücke')
	SET IDENTITY_INSERT dbo.tbl_productPackage OFF
END
GO
IF NOT EXISTS (SELECT * FROM dbo.tbl_product)
BEGIN
	SET IDENTITY_INSERT dbo.tbl_product ON
	INSERT INTO dbo.tbl_product (ID, Caption, Description, ProductPackage_ID, VAT_ID) VALUES
		(1, N'Dienstleistung nach Zeit', N'Abrechnung erfasster Zeiten', 1, 1),
		(2, N'Reisedistanz', N'Abrechnung erfasster Reisekilometer', 2, 1),
		(3, N'Reisekosten', N'Abrechnung protokollierer Reisekosten', 3, 1)
	SET IDENTITY_INSERT dbo.tbl_product OFF
END
GO
