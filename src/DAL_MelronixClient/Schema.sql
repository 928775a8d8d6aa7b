CREATE TABLE SyncDetails (SyncProcess VARCHAR(100), LastUpdateAt DATETIME);
CREATE TABLE FileDetails (DownloadFiles VARCHAR(255), UpdatedDate DATETIME);
