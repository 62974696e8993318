-- Tables that the repositories read and write (project_operations: 036 ProjectOperationRepository;
-- minecraft_servers, minecraft_custom_skins: 029 MinecraftServerRepository, MinecraftCustomSkinRepository).

CREATE TABLE IF NOT EXISTS project_operations (
    OperationId TEXT NOT NULL PRIMARY KEY,
    GameId INTEGER NOT NULL,
    ProjectId INTEGER NOT NULL,
    FileId INTEGER NOT NULL,
    Title TEXT,
    Status INTEGER NOT NULL,
    Author TEXT,
    ThumbnailUrl TEXT,
    InstanceId TEXT,
    FileName TEXT,
    ProjectType INTEGER NOT NULL,
    CreationDate TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CanRetry INTEGER NOT NULL DEFAULT 0,
    OperationType INTEGER NOT NULL DEFAULT 0
);

CREATE INDEX IF NOT EXISTS IX_project_operations_Status ON project_operations (Status);

CREATE TABLE IF NOT EXISTS minecraft_servers (
    Id TEXT NOT NULL PRIMARY KEY,
    Name TEXT,
    Address TEXT,
    ModpackProjectId INTEGER,
    ModpackFileId INTEGER,
    ThumbnailUrl TEXT,
    Owned INTEGER NOT NULL DEFAULT 0,
    Categories TEXT
);

CREATE TABLE IF NOT EXISTS minecraft_custom_skins (
    Id TEXT NOT NULL,
    Uuid TEXT NOT NULL,
    Data BLOB,
    Name TEXT,
    Url TEXT,
    AddedAt INTEGER NOT NULL,
    Variant TEXT,
    PRIMARY KEY (Uuid, Id)
);
