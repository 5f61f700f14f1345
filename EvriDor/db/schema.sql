-- Panel database: the tables and stored procedures that EvriDor calls.
-- Plain T-SQL for SQL Server; stubs/SqlServer loads the same file.

CREATE TABLE tblServers (
    ServerID INT IDENTITY(1,1) PRIMARY KEY,
    ServerName NVARCHAR(255) NOT NULL,
    ServerIP NVARCHAR(64) NULL,
    isdeleted BIT NULL
);
GO

CREATE TABLE tblRoles (
    RoleID INT IDENTITY(1,1) PRIMARY KEY,
    Role NVARCHAR(64) NOT NULL
);
GO

CREATE TABLE tblServerRoles (
    ServerID INT NOT NULL,
    RoleID INT NOT NULL
);
GO

CREATE TABLE tblHost (
    HostID INT NOT NULL
);
GO

CREATE TABLE tblUserProps (
    UserID INT NOT NULL,
    PropName VARCHAR(200) NOT NULL,
    PropValue NVARCHAR(MAX) NULL
);
GO

CREATE TABLE tblMailTemplates (
    MailTemplateID INT IDENTITY(1,1) PRIMARY KEY,
    LangName NVARCHAR(64) NOT NULL,
    MailName NVARCHAR(128) NOT NULL,
    UserID INT NOT NULL
);
GO

CREATE TABLE tblEmails (
    EmailID INT IDENTITY(1,1) PRIMARY KEY,
    ToAdd NVARCHAR(MAX) NULL,
    FromAdd NVARCHAR(MAX) NULL,
    CCAdd NVARCHAR(MAX) NULL,
    BCCAdd NVARCHAR(MAX) NULL,
    Subject NVARCHAR(MAX) NULL,
    Body NTEXT NULL,
    Type INT NOT NULL,
    UserID INT NOT NULL
);
GO

CREATE TABLE tblEmailAttachments (
    AttachmentID INT IDENTITY(1,1) PRIMARY KEY,
    EmailID INT NOT NULL,
    AName NVARCHAR(255) NOT NULL,
    AData VARBINARY(MAX) NULL
);
GO

CREATE PROCEDURE cmGetUserProp
    @UserID INT,
    @PropName VARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT PropValue FROM tblUserProps WHERE UserID = @UserID AND PropName = @PropName;
END
GO

CREATE PROCEDURE cmDeleteUserProp
    @UserID INT,
    @PropName VARCHAR(200)
AS
BEGIN
    DELETE FROM tblUserProps WHERE UserID = @UserID AND PropName = @PropName;
END
GO

CREATE PROCEDURE amGetHostId
AS
BEGIN
    RETURN (SELECT MIN(HostID) FROM tblHost);
END
GO

CREATE PROCEDURE smGetRolesbyServerId
    @ServerId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT r.RoleID, r.Role FROM tblRoles r INNER JOIN tblServerRoles sr ON sr.RoleID = r.RoleID WHERE sr.ServerID = @ServerId ORDER BY r.RoleID;
END
GO

CREATE PROCEDURE ctGetMailInfobyName
    @LangName NVARCHAR(64),
    @MailName NVARCHAR(128),
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MailTemplateID FROM tblMailTemplates WHERE LangName = @LangName AND MailName = @MailName AND UserID = @UserId;
END
GO

CREATE PROCEDURE mmAddEmail
    @ToAdd NVARCHAR(MAX),
    @FromAdd NVARCHAR(MAX),
    @CCAdd NVARCHAR(MAX),
    @BCCAdd NVARCHAR(MAX),
    @Subject NVARCHAR(MAX),
    @Body NTEXT,
    @Type INT,
    @UserId INT,
    @EmailID INT OUTPUT
AS
BEGIN
    INSERT INTO tblEmails (ToAdd, FromAdd, CCAdd, BCCAdd, Subject, Body, Type, UserID)
        VALUES (@ToAdd, @FromAdd, @CCAdd, @BCCAdd, @Subject, @Body, @Type, @UserId);
    SET @EmailID = SCOPE_IDENTITY();
END
GO

CREATE PROCEDURE mmAddEmailAttachments
    @EID INT,
    @AName NVARCHAR(255),
    @AData VARBINARY(MAX)
AS
BEGIN
    INSERT INTO tblEmailAttachments (EmailID, AName, AData) VALUES (@EID, @AName, @AData);
END
GO
