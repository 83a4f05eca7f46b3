-- Data of the stand-ins sqlserver.py and tsepublic.py: two instruments of the market database.
CREATE TABLE infonamad (inscode TEXT, LVal18AFC TEXT, lval30 TEXT, BaseVol INTEGER, PSaiSMinOkValMdv INTEGER, PSaiSMaxOkValMdv INTEGER);
INSERT INTO infonamad VALUES ('46348559193224090', 'فولاد', 'فولاد مباركه اصفهان', 2000000, 5130, 5670);
INSERT INTO infonamad VALUES ('35425587644337450', 'خودرو', 'ايران خودرو', 5000000, 2280, 2520);

CREATE TABLE tradelastday (Inscode TEXT, LVal18AFC TEXT, PClosing REAL, QTotTran5J INTEGER, PriceYesterday INTEGER, PDrCotVal INTEGER, DEven INTEGER, HEven INTEGER, PriceMin INTEGER, PriceMax INTEGER);
INSERT INTO tradelastday VALUES ('46348559193224090', 'فولاد', 5432.6, 12500000, 5400, 5450, 20240315, 122959, 5300, 5500);
INSERT INTO tradelastday VALUES ('35425587644337450', 'خودرو', 2391.2, 80000000, 2400, 2380, 20231121, 91500, 2350, 2420);

CREATE TABLE buysellnamad (inscode TEXT, buy_counti INTEGER, buy_countn INTEGER, buy_i_volume INTEGER, buy_n_volume INTEGER, sell_counti INTEGER, sell_countn INTEGER, sell_i_volume INTEGER, sell_n_volume INTEGER);
INSERT INTO buysellnamad VALUES ('46348559193224090', 120, 3, 9000000, 3500000, 140, 2, 10500000, 2000000);
