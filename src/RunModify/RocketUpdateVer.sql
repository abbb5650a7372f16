CREATE TABLE [dbo].[RocketUpdateVer] (
    [Id] INT NOT NULL PRIMARY KEY,
    [UpdateFile] IMAGE NULL,
    [UpdateLink] NVARCHAR(500) NULL,
    [Updatetype] INT NOT NULL
);
