-- Schema and first rows of a new TeaShop.db.

-- Sign-in. A role holds the password; a user signs in with the password of one of the user's roles.
-- FailedCount counts wrong passwords in a row; at MaxFailedCount the user is locked out until
-- LockoutEnd. Claims rows belong to the role whose Id is in Name (the Timer's PasswordEffect and
-- PasswordExpire).
CREATE TABLE IF NOT EXISTS 'User' (Id INTEGER PRIMARY KEY, UserID TEXT NOT NULL UNIQUE, Name TEXT, Email TEXT,
    FailedCount INTEGER NOT NULL DEFAULT 0, MaxFailedCount INTEGER NOT NULL DEFAULT 5, LockoutEnd TEXT);
CREATE TABLE IF NOT EXISTS 'Role' (Id INTEGER PRIMARY KEY, Name TEXT NOT NULL UNIQUE, Password TEXT);
CREATE TABLE IF NOT EXISTS 'UserRole' (UserId INTEGER NOT NULL, RoleId INTEGER NOT NULL, PRIMARY KEY (UserId, RoleId));
CREATE TABLE IF NOT EXISTS 'Claims' (Name TEXT,Type TEXT,Value TEXT);
INSERT OR IGNORE INTO Role (Id, Name, Password) VALUES (1, 'Developer', 'dev1234'), (2, 'Admin', 'admin1234'), (3, 'User', 'user1234');
INSERT OR IGNORE INTO User (Id, UserID, Name) VALUES (1, 'developer', 'Developer'), (2, 'admin', 'Administrator'), (3, 'user', 'User');
INSERT OR IGNORE INTO UserRole (UserId, RoleId) VALUES (1, 1), (2, 2), (3, 3);
