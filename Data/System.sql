CREATE TABLE BullionCoins (ID INTEGER PRIMARY KEY, Name TEXT, Metal TEXT, Content REAL);
CREATE TABLE MetalPrice (Date TEXT, Gold REAL, Silver REAL, Platinum REAL, Palladium REAL);

INSERT INTO BullionCoins (ID, Name, Metal, Content) VALUES
    (1, 'American Gold Eagle 1 oz', 'Gold', 1.0),
    (2, 'Krugerrand 1/2 oz', 'Gold', 0.5),
    (3, 'Canadian Silver Maple Leaf 1 oz', 'Silver', 1.0),
    (4, 'Vienna Philharmonic Silver 1 oz', 'Silver', 1.0),
    (5, 'American Platinum Eagle 1 oz', 'Platinum', 1.0),
    (6, 'Canadian Palladium Maple Leaf 1 oz', 'Palladium', 1.0);
