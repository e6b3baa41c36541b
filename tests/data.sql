-- Test data: three practices (one with no free times), a customer (password secret) with two pets, and free times from tomorrow on.
INSERT INTO Accounts (id, name, firstname, lastname, email, phone, password, address1, address2, notifyemail) VALUES
  (1, 'Happy Paws', 'Anna', 'Smith', 'anna@happypaws.example', '555-0101', NULL, '1 Main Street', 'Springfield', 1),
  (2, 'Vet Corner', 'Tom', 'Lee', 'tom@vetcorner.example', '555-0102', NULL, '2 Side Road', 'Shelbyville', 0),
  (3, 'Quiet Clinic', 'Ann', 'Other', 'ann@quiet.example', '555-0103', NULL, '3 Low Lane', 'Ogdenville', 1),
  (4, NULL, 'Bob', 'Brown', 'bob@example.com', '555-0104', 'DGfeUA1W0/X8qGxHfHEu6Q==:tGa/z2RCVNMkOQx/8Vhfpz+kBkvDk+yKUyGar06jefg=', NULL, NULL, 1);
INSERT INTO Professionals (id, accountid, firstname, lastname, notifyemail, image) VALUES
  (1, 1, 'Anna', 'Smith', 1, X'89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c633890a000000324014149d4c9250000000049454e44ae426082'),
  (2, 2, 'Tom', 'Lee', 0, NULL),
  (3, 3, 'Ann', 'Other', 1, NULL);
INSERT INTO Pets (id, userid, petname, pettypeid, gender, breedid, weight, dob) VALUES
  (1, 4, 'Tom', 2, 'F', 4, 4.5, '2020-05-01 00:00:00'),
  (2, 4, 'Rex', 1, 'M', 2, 30, '2018-03-02 00:00:00');
INSERT INTO AvailableTimes (id, professionalid, start, finish) VALUES
  (1, 1, date('now', 'localtime', '+1 day') || ' 09:00:00', date('now', 'localtime', '+1 day') || ' 09:30:00'),
  (2, 1, date('now', 'localtime', '+1 day') || ' 10:00:00', date('now', 'localtime', '+1 day') || ' 11:00:00'),
  (3, 1, date('now', 'localtime', '+1 day') || ' 13:00:00', date('now', 'localtime', '+1 day') || ' 14:30:00'),
  (4, 1, date('now', 'localtime', '+2 day') || ' 08:00:00', date('now', 'localtime', '+2 day') || ' 09:00:00'),
  (5, 1, date('now', 'localtime', '+2 day') || ' 15:00:00', date('now', 'localtime', '+2 day') || ' 16:00:00'),
  (6, 1, date('now', 'localtime', '+3 day') || ' 09:00:00', date('now', 'localtime', '+3 day') || ' 10:00:00'),
  (11, 1, date('now', 'localtime', '+4 day') || ' 09:00:00', date('now', 'localtime', '+4 day') || ' 10:00:00'),
  (7, 1, date('now', 'localtime', '+7 day') || ' 09:00:00', date('now', 'localtime', '+7 day') || ' 10:00:00'),
  (8, 2, date('now', 'localtime', '+1 day') || ' 11:00:00', date('now', 'localtime', '+1 day') || ' 12:00:00'),
  (10, 2, date('now', 'localtime', '+2 day') || ' 11:00:00', date('now', 'localtime', '+2 day') || ' 12:00:00'),
  (9, 1, date('now', 'localtime', '-9 day') || ' 09:00:00', date('now', 'localtime', '-9 day') || ' 10:00:00');
INSERT INTO Appointments (id, professionalid, availabletimeid, userid, reasonids, newclient) VALUES (1, 1, 9, 4, '1', 0);
INSERT INTO ProfessionalReviews (id, appointmentid, RatingRecommend, RatingWaitTime) VALUES (1, 1, 5, 4), (2, 1, 3, 4);
