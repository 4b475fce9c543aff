-- The SharePoint Objects index database (version 1).
CREATE TABLE ObjectReferences (
    SiteID uniqueidentifier NOT NULL,
    WebID uniqueidentifier NOT NULL,
    ReferenceID nvarchar(512) NOT NULL,
    ObjectID nvarchar(512) NOT NULL,
    Name nvarchar(255) NULL,
    ReferenceType tinyint NOT NULL,
    Url nvarchar(255) NULL,
    SiteTitle nvarchar(255) NULL,
    SiteUrl nvarchar(255) NULL,
    ListTitle nvarchar(255) NULL,
    ListUrl nvarchar(255) NULL
)
GO
CREATE TABLE SiteObjects (
    FarmID uniqueidentifier NOT NULL,
    WebApplicationID uniqueidentifier NOT NULL,
    SiteID uniqueidentifier NOT NULL,
    WebID uniqueidentifier NOT NULL,
    ObjectID nvarchar(512) NOT NULL,
    Name nvarchar(255) NOT NULL,
    ObjectType tinyint NOT NULL,
    Url nvarchar(255) NULL,
    [Index] bit NOT NULL,
    IndexScope tinyint NOT NULL,
    IndexByProperty tinyint NOT NULL,
    IndexItems bit NOT NULL,
    IndexId nvarchar(512) NOT NULL
)
GO
CREATE TABLE SiteInfo (
    FarmID uniqueidentifier NOT NULL,
    WebApplicationID uniqueidentifier NOT NULL,
    SiteID uniqueidentifier NOT NULL,
    WebID uniqueidentifier NOT NULL,
    Title nvarchar(255) NULL,
    Url nvarchar(255) NULL,
    SiteCollectionTitle nvarchar(255) NULL,
    SiteCollectionUrl nvarchar(255) NULL,
    IndexDate datetime NULL
)
GO
CREATE TABLE VersionInfo (
    FarmID uniqueidentifier NOT NULL,
    Version tinyint NOT NULL,
    CreatedBy nvarchar(50) NULL,
    Created datetime NOT NULL,
    LicenseKey nvarchar(200) NULL
)
GO
CREATE PROCEDURE GetVersionInfo @FarmID uniqueidentifier
AS
BEGIN
    SELECT Version, CreatedBy, Created, LicenseKey FROM VersionInfo WHERE FarmID = @FarmID;
END
GO
-- One row per farm: the first call records who created the database and when; later calls
-- record the new version and licence key.
CREATE PROCEDURE SetVersionInfo @FarmID uniqueidentifier, @CreatedBy nvarchar(50), @Version tinyint, @LicenseKey nvarchar(200)
AS
BEGIN
    UPDATE VersionInfo SET Version = @Version, LicenseKey = @LicenseKey WHERE FarmID = @FarmID;
    INSERT INTO VersionInfo (FarmID, Version, CreatedBy, Created, LicenseKey)
        SELECT @FarmID, @Version, @CreatedBy, GETDATE(), @LicenseKey
        WHERE NOT EXISTS (SELECT 1 FROM VersionInfo WHERE FarmID = @FarmID);
END
GO
CREATE PROCEDURE GetSiteObjects @FarmID uniqueidentifier, @SiteID uniqueidentifier, @WebID uniqueidentifier, @ObjectType tinyint
AS
BEGIN
    SELECT ObjectID, FarmID, WebApplicationID, SiteID, WebID, Name, ObjectType, Url, [Index], IndexItems, IndexScope, IndexByProperty, IndexId
    FROM SiteObjects
    WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID AND ObjectType = @ObjectType;
END
GO
CREATE PROCEDURE GetIndexObjects @FarmID uniqueidentifier
AS
BEGIN
    SELECT ObjectID, FarmID, WebApplicationID, SiteID, WebID, Name, ObjectType, Url, [Index], IndexItems, IndexScope, IndexByProperty, IndexId
    FROM SiteObjects
    WHERE FarmID = @FarmID AND [Index] = 1;
END
GO
CREATE PROCEDURE UpdateSiteObjects @FarmID uniqueidentifier, @WebApplicationID uniqueidentifier, @SiteID uniqueidentifier, @WebID uniqueidentifier,
    @Name nvarchar(255), @ObjectID nvarchar(512), @ObjectType tinyint, @Url nvarchar(255), @Index bit, @IndexScope tinyint,
    @IndexByProperty tinyint, @IndexItems bit, @IndexId nvarchar(512)
AS
BEGIN
    UPDATE SiteObjects
    SET WebApplicationID = @WebApplicationID, Name = @Name, Url = @Url, [Index] = @Index, IndexScope = @IndexScope,
        IndexByProperty = @IndexByProperty, IndexItems = @IndexItems, IndexId = @IndexId
    WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID AND ObjectType = @ObjectType AND ObjectID = @ObjectID;
    INSERT INTO SiteObjects (FarmID, WebApplicationID, SiteID, WebID, ObjectID, Name, ObjectType, Url, [Index], IndexScope, IndexByProperty, IndexItems, IndexId)
        SELECT @FarmID, @WebApplicationID, @SiteID, @WebID, @ObjectID, @Name, @ObjectType, @Url, @Index, @IndexScope, @IndexByProperty, @IndexItems, @IndexId
        WHERE NOT EXISTS (SELECT 1 FROM SiteObjects
                          WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID AND ObjectType = @ObjectType AND ObjectID = @ObjectID);
END
GO
-- Always one result set, empty when the web has no row yet.
CREATE PROCEDURE GetSiteInfo @WebApplicationID uniqueidentifier, @FarmID uniqueidentifier, @SiteID uniqueidentifier, @WebID uniqueidentifier
AS
BEGIN
    SELECT Title, Url, SiteCollectionTitle, SiteCollectionUrl, IndexDate
    FROM SiteInfo
    WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID;
END
GO
-- A NULL @IndexDate keeps the stored index date, so saving options does not erase it.
CREATE PROCEDURE UpdateSiteInfo @WebApplicationID uniqueidentifier, @FarmID uniqueidentifier, @SiteID uniqueidentifier, @WebID uniqueidentifier,
    @Title nvarchar(255), @Url nvarchar(255), @SiteCollectionTitle nvarchar(255), @SiteCollectionUrl nvarchar(255), @IndexDate datetime
AS
BEGIN
    UPDATE SiteInfo
    SET WebApplicationID = @WebApplicationID, Title = @Title, Url = @Url, SiteCollectionTitle = @SiteCollectionTitle,
        SiteCollectionUrl = @SiteCollectionUrl, IndexDate = COALESCE(@IndexDate, IndexDate)
    WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID;
    INSERT INTO SiteInfo (FarmID, WebApplicationID, SiteID, WebID, Title, Url, SiteCollectionTitle, SiteCollectionUrl, IndexDate)
        SELECT @FarmID, @WebApplicationID, @SiteID, @WebID, @Title, @Url, @SiteCollectionTitle, @SiteCollectionUrl, @IndexDate
        WHERE NOT EXISTS (SELECT 1 FROM SiteInfo WHERE FarmID = @FarmID AND SiteID = @SiteID AND WebID = @WebID);
END
GO
CREATE PROCEDURE DeleteObjectReferences @SiteID uniqueidentifier, @WebID uniqueidentifier
AS
BEGIN
    DELETE FROM ObjectReferences WHERE SiteID = @SiteID AND WebID = @WebID;
END
GO
-- Farm and web application references hold the farm or web application id in ObjectID.
CREATE PROCEDURE DeleteObjectReferencesById @ReferenceID nvarchar(512)
AS
BEGIN
    DELETE FROM ObjectReferences WHERE ObjectID = @ReferenceID;
END
GO
