-- The tables that the library's own code reads: settings for ConfigReader, and the message
-- texts for LookupKey and Localizer.
CREATE TABLE settings (
    name VARCHAR(100) PRIMARY KEY,
    value TEXT
);

CREATE TABLE messages (
    language VARCHAR(20),
    name VARCHAR(100),
    text TEXT,
    PRIMARY KEY (language, name)
);
