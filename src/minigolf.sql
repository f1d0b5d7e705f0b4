-- The master's tables (EloDbMySQL, FriendsDbMySQL). Friends are kept as two rows, one for each side.
CREATE TABLE IF NOT EXISTS accounts (
  username VARCHAR(64) PRIMARY KEY,
  total_games INT NOT NULL,
  won_games INT NOT NULL,
  elo1 INT NOT NULL,
  elo9 INT NOT NULL,
  elo18 INT NOT NULL
);
CREATE TABLE IF NOT EXISTS friends (
  user1 VARCHAR(64),
  user2 VARCHAR(64),
  PRIMARY KEY (user1, user2)
);
CREATE TABLE IF NOT EXISTS friend_requests (
  sender VARCHAR(64),
  receiver VARCHAR(64),
  PRIMARY KEY (sender, receiver)
);
