CREATE TABLE Managers (Region TEXT PRIMARY KEY, Manager TEXT NOT NULL, Population REAL);
INSERT INTO Managers VALUES ('Italy', 'Giulia', 59.0);
INSERT INTO Managers VALUES ('Norway', 'Ola', 5.5);
INSERT INTO Managers VALUES ('Spain', 'Lucia', 48.0);
INSERT INTO Managers VALUES ('Sweden', 'Anna', 10.5);
