-- Tables the master server's MySQL classes read and write (EloDbMySQL, FriendDbMySQL, StatusDbMySQL).
CREATE TABLE IF NOT EXISTS users (
    id INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    username VARCHAR(64) NOT NULL UNIQUE,
    elo1 INT NOT NULL DEFAULT 1000,
    elo9 INT NOT NULL DEFAULT 1000,
    elo18 INT NOT NULL DEFAULT 1000,
    total_games INT NOT NULL DEFAULT 0,
    won_games INT NOT NULL DEFAULT 0,
    is_admin BOOLEAN NOT NULL DEFAULT FALSE
);

CREATE TABLE IF NOT EXISTS friends (
    friend1 INT NOT NULL,
    friend2 INT NOT NULL,
    UNIQUE KEY friend_pair (friend1, friend2),
    FOREIGN KEY (friend1) REFERENCES users (id) ON DELETE CASCADE,
    FOREIGN KEY (friend2) REFERENCES users (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS requests (
    userfrom INT NOT NULL,
    userto INT NOT NULL,
    UNIQUE KEY request_pair (userfrom, userto),
    FOREIGN KEY (userfrom) REFERENCES users (id) ON DELETE CASCADE,
    FOREIGN KEY (userto) REFERENCES users (id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS status (
    status INT NOT NULL
);

INSERT INTO status (status) SELECT 0 FROM DUAL WHERE NOT EXISTS (SELECT * FROM status);
