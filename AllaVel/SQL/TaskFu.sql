-- Creates the tables of the data model in ScriptFooey. The Settings pages run this file as one
-- command on their connection to master, right after CREATE database ScriptFooey, so it has no GO.
USE ScriptFooey;

CREATE TABLE [dbo].[Users] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [UserName] NVARCHAR(100) NOT NULL,
    [Password] NVARCHAR(100) NOT NULL,
    [DisplayName] NVARCHAR(100) NULL
);

CREATE TABLE [dbo].[Metas] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [MetaKey] NVARCHAR(100) NOT NULL,
    [MetaVAlue] NVARCHAR(MAX) NULL
);

CREATE TABLE [dbo].[Tutorials] (
    [ID] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Text] NVARCHAR(MAX) NULL,
    [ActionText] NVARCHAR(100) NULL,
    [IsCompleted] BIT NULL
);

CREATE TABLE [dbo].[Projects] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL
);

CREATE TABLE [dbo].[Categories] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Name] NVARCHAR(255) NOT NULL
);

CREATE TABLE [dbo].[Tasks] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Title] NVARCHAR(MAX) NULL,
    [Description] NVARCHAR(MAX) NULL,
    [ProjectID] INT NULL CONSTRAINT [FK_Tasks_Projects] REFERENCES [dbo].[Projects] ([Id]),
    [CategoryID] INT NOT NULL CONSTRAINT [FK_Tasks_Categories] REFERENCES [dbo].[Categories] ([Id]),
    [IsComplete] BIT NOT NULL,
    [LastAlerted] DATETIME NULL,
    [userID] INT NOT NULL,
    [ParentTask] INT NULL,
    [WaitingOnTask] INT NULL
);

CREATE TABLE [dbo].[TaskTimes] (
    [Id] INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [TaskID] INT NOT NULL CONSTRAINT [FK_TaskTimes_Tasks] REFERENCES [dbo].[Tasks] ([Id]),
    [StartTime] DATETIME NULL,
    [EndTime] DATETIME NULL
);

-- The default categories, in the order of Constants.CategoryTemplates.Default: Inbox gets Id 1.
INSERT INTO [dbo].[Categories] ([Name]) VALUES
    (N'Inbox'), (N'Immediate'), (N'Five Minute'), (N'Short'),
    (N'Medium'), (N'Long'), (N'Outbox'), (N'Deferred');
