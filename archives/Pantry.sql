-- Schema of the Access database of the "AccessData" connection (Data\Pantry.mdb), taken from the
-- program's SQL (004 CSRuleEx). The build creates the database from it.
CREATE TABLE IF NOT EXISTS Pantry (PANTRYID varchar(50), XML text);
