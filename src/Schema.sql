-- The brideVo database: each channel's default template and the message log.
CREATE TABLE IF NOT EXISTS ChannelDefaultTemplate (
    ChannelId INTEGER PRIMARY KEY,
    Template BLOB
);

CREATE TABLE IF NOT EXISTS MessageLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    MessageType TEXT NOT NULL,
    MessageCatCode TEXT,
    GroupId TEXT,
    MessageContent TEXT,
    Remarks TEXT,
    LogDateTime TEXT NOT NULL,
    Status INTEGER NOT NULL
);
