CREATE TABLE IF NOT EXISTS work (id uuid PRIMARY KEY, token uuid NOT NULL, status int);
