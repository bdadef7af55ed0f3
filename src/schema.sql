-- Tables of the Step database (SQLite). The EF6 SQLite provider cannot create tables, so StepDbContext runs
-- this file once per database file. Column types are the ones System.Data.SQLite reads back as the entity's
-- CLR type: SMALLINT = short, INT = int, TINYINT = byte, BIT = bool, DOUBLE = double, DATETIME = DateTime.

CREATE TABLE IF NOT EXISTS NcFamilies (
    FamilyId SMALLINT NOT NULL PRIMARY KEY,
    Name TEXT NULL,
    LeftSize DOUBLE NOT NULL DEFAULT 0,
    RightSize DOUBLE NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS NcShanks (
    ShankId SMALLINT NOT NULL PRIMARY KEY,
    MagazineId INT NULL,
    PositionId INT NULL
);

CREATE TABLE IF NOT EXISTS NcTools (
    ToolId SMALLINT NOT NULL PRIMARY KEY,
    Name TEXT NULL,
    FamilyId SMALLINT NULL,
    ShankId SMALLINT NULL,
    OffsetId1 SMALLINT NULL,
    OffsetId2 SMALLINT NULL,
    OffsetId3 SMALLINT NULL
);

CREATE TABLE IF NOT EXISTS NcMagazinePositions (
    MagazineId INT NOT NULL,
    PositionId INT NOT NULL,
    Disabled BIT NOT NULL DEFAULT 0,
    Type TINYINT NOT NULL DEFAULT 0,
    PRIMARY KEY (MagazineId, PositionId)
);

CREATE TABLE IF NOT EXISTS Users (
    UserId INT NOT NULL PRIMARY KEY,
    Name TEXT NULL
);

CREATE TABLE IF NOT EXISTS Roles (
    RoleId INT NOT NULL PRIMARY KEY,
    Name TEXT NULL,
    Rank INT NOT NULL DEFAULT 0,
    IsCmsAdmin BIT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS MachinesUsers (
    UserId INT NOT NULL,
    MachineId INT NOT NULL,
    RoleId INT NOT NULL,
    PRIMARY KEY (UserId, MachineId)
);

CREATE TABLE IF NOT EXISTS Maintenances (
    MaintenanceId INT NOT NULL PRIMARY KEY,
    Type INT NOT NULL,
    CounterId INT NOT NULL DEFAULT 0,
    UnitOfMeasure INT NULL,
    Interval INT NULL,
    CreationDate DATETIME NOT NULL,
    Deadline DATETIME NOT NULL,
    LastExpirationDate DATETIME NULL,
    UserId INT NULL,
    Title TEXT NULL,
    Description TEXT NULL
);

CREATE TABLE IF NOT EXISTS PerformedMaintenances (
    PerformedMaintenanceId INT NOT NULL PRIMARY KEY,
    MaintenanceId INT NOT NULL,
    CounterValue INT NOT NULL DEFAULT 0,
    Date DATETIME NOT NULL,
    ControlWord INT NOT NULL DEFAULT 0,
    MaintainerId INT NULL
);

CREATE TABLE IF NOT EXISTS Functionalities (
    FunctionalityId INT NOT NULL PRIMARY KEY,
    Name TEXT NULL,
    PlcFunctionId INT NULL
);

CREATE TABLE IF NOT EXISTS QueueItems (
    ProcessId INT NOT NULL,
    ItemOrder INT NOT NULL,
    Id INT NOT NULL,
    PartProgramName TEXT NULL,
    Reps INT NOT NULL,
    RemainingReps INT NOT NULL,
    AbsolutePath TEXT NULL,
    Status INT NOT NULL,
    PRIMARY KEY (ProcessId, ItemOrder)
);
