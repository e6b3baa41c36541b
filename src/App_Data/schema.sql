CREATE TABLE VisitReasons (id INTEGER PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE PetTypes (id INTEGER PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE Breeds (id INTEGER PRIMARY KEY, name TEXT NOT NULL);
CREATE TABLE Accounts (id INTEGER PRIMARY KEY, name TEXT, firstname TEXT, lastname TEXT, email TEXT, phone TEXT,
  password TEXT, address1 TEXT, address2 TEXT, notifyemail BIT);
CREATE TABLE Pets (id INTEGER PRIMARY KEY, userid INTEGER NOT NULL REFERENCES Accounts(id), petname TEXT,
  pettypeid INTEGER NOT NULL REFERENCES PetTypes(id), gender TEXT, breedid INTEGER NOT NULL REFERENCES Breeds(id),
  weight DECIMAL NOT NULL, dob DATETIME);
CREATE TABLE Professionals (id INTEGER PRIMARY KEY, accountid INTEGER NOT NULL REFERENCES Accounts(id),
  firstname TEXT, lastname TEXT, notifyemail BIT, image BLOB);
CREATE TABLE AvailableTimes (id INTEGER PRIMARY KEY, professionalid INTEGER NOT NULL REFERENCES Professionals(id),
  start DATETIME NOT NULL, finish DATETIME NOT NULL);
CREATE TABLE Appointments (id INTEGER PRIMARY KEY, professionalid INTEGER NOT NULL REFERENCES Professionals(id),
  availabletimeid INTEGER NOT NULL REFERENCES AvailableTimes(id), userid INTEGER NOT NULL REFERENCES Accounts(id),
  reasonids TEXT, pettype TEXT, specialinstructions TEXT, petname TEXT, petweight TEXT, petgender TEXT, breed TEXT,
  temperament TEXT, dob DATETIME, newclient BIT NOT NULL);
CREATE TABLE ProfessionalReviews (id INTEGER PRIMARY KEY, appointmentid INTEGER NOT NULL REFERENCES Appointments(id),
  RatingRecommend INTEGER, RatingWaitTime INTEGER);

INSERT INTO VisitReasons (id, name) VALUES (1, 'Check-up'), (2, 'Vaccination'), (3, 'Grooming');
INSERT INTO PetTypes (id, name) VALUES (1, 'Dog'), (2, 'Cat');
INSERT INTO Breeds (id, name) VALUES (1, 'Mixed'), (2, 'Labrador'), (3, 'Poodle'), (4, 'Siamese');
