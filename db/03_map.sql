-- The world map, read at start-up by MapManager.Init (src/FengShenServer/MapManager.cs).
--   mapdata0  one row per map tile: terrain, level, area, geography   (xsp_LoadMap0, by ranges of PosX)
--   mapdata1  the areas and the tile ranges they cover                 (xsp_LoadMap1 -> FieldAreaInfo)
--   mapdata2  elfland tiles: tile -> ElflandID (an elflandinfo row)    (xsp_LoadMap2)
--   mapdata3  strong-point tiles: tile -> PointID (a strongpointinfo row) (xsp_LoadMap3)
--   mapdata4  mountain tiles (MapFieldInfo.bMountain)                   (xsp_LoadMap4)
--   MapData5  view: who stands on a tile, taken from the saved cities (cityinfo) and the fields
--             they hold (cityfieldinfo), so ownership is kept in one place only (xsp_LoadMap5)
-- Loaded after db/01_*.sql (config) and db/02_*.sql (player and world state: cityinfo, cityfieldinfo).

DROP TABLE IF EXISTS mapdata0;
CREATE TABLE mapdata0 (
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    Area VARCHAR(32) NOT NULL DEFAULT '',
    FieldType INT NOT NULL DEFAULT 0,          -- EnumMapFieldType: 0 Flat, 1 Grassland, 2 Forest, 3 Hungriness, 4 Country, 5 Bog, 6 Lake, 7 WonderLand
    Level INT NOT NULL DEFAULT 0,
    Geography VARCHAR(64) NOT NULL DEFAULT '',
    PRIMARY KEY (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS mapdata1;
CREATE TABLE mapdata1 (
    Area VARCHAR(32) NOT NULL,
    MinX INT NOT NULL,
    MaxX INT NOT NULL,
    MinY INT NOT NULL,
    MaxY INT NOT NULL,
    PRIMARY KEY (Area)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS mapdata2;
CREATE TABLE mapdata2 (
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    ElflandID INT NOT NULL,
    PRIMARY KEY (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS mapdata3;
CREATE TABLE mapdata3 (
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    PointID INT NOT NULL,
    PRIMARY KEY (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

DROP TABLE IF EXISTS mapdata4;
CREATE TABLE mapdata4 (
    PosX INT NOT NULL,
    PosY INT NOT NULL,
    PRIMARY KEY (PosX, PosY)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4;

-- A city stands on its own tile; a field a city holds is owned by that city's emperor.
CREATE OR REPLACE VIEW mapdata5 AS
    SELECT c.PosX, c.PosY, c.UserID AS OwnerID, c.CityID, 1 AS HasBuildCity,
           c.CityType, c.IsMainCity, c.TakeTime
    FROM cityinfo AS c
    UNION ALL
    SELECT f.PosX, f.PosY, c.UserID, f.CityID, 0, 0, 0, f.TakeTime
    FROM cityfieldinfo AS f INNER JOIN cityinfo AS c ON c.CityID = f.CityID;

DELIMITER $$

DROP PROCEDURE IF EXISTS xsp_LoadMap0 $$
CREATE PROCEDURE xsp_LoadMap0(p_startPosX SMALLINT, p_endPosX SMALLINT)
BEGIN
    -- Both bounds are inclusive.
    SELECT PosX, PosY, Area, FieldType, Level, Geography
    FROM mapdata0
    WHERE PosX BETWEEN p_startPosX AND p_endPosX
    ORDER BY PosX, PosY;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadMap1 $$
CREATE PROCEDURE xsp_LoadMap1()
BEGIN
    SELECT Area, MinX, MaxX, MinY, MaxY FROM mapdata1 ORDER BY Area;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadMap2 $$
CREATE PROCEDURE xsp_LoadMap2()
BEGIN
    SELECT PosX, PosY, ElflandID FROM mapdata2;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadMap3 $$
CREATE PROCEDURE xsp_LoadMap3()
BEGIN
    SELECT PosX, PosY, PointID FROM mapdata3;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadMap4 $$
CREATE PROCEDURE xsp_LoadMap4()
BEGIN
    SELECT PosX, PosY FROM mapdata4;
END $$

DROP PROCEDURE IF EXISTS xsp_LoadMap5 $$
CREATE PROCEDURE xsp_LoadMap5()
BEGIN
    SELECT PosX, PosY, OwnerID, CityID, HasBuildCity, CityType, IsMainCity, TakeTime FROM mapdata5;
END $$

-- DbAccess.SaveFieldLevel: the level of one tile.
DROP PROCEDURE IF EXISTS xsp_SaveFieldLevel $$
CREATE PROCEDURE xsp_SaveFieldLevel(p_posX SMALLINT, p_posY SMALLINT, p_level TINYINT)
BEGIN
    UPDATE mapdata0 SET Level = p_level WHERE PosX = p_posX AND PosY = p_posY;
END $$

DELIMITER ;

-- Seed: a 40 x 40 map (tiles 1..40; 0,0 stays off the map, it is the "no position" value),
-- area '1' on X 1..20 and area '2' on X 21..40. Every tile whose X + Y is even is flat (room for
-- new cities); the others cycle through the seven other terrains. Levels run 1..3.
INSERT INTO mapdata1 (Area, MinX, MaxX, MinY, MaxY) VALUES
    ('1', 1, 20, 1, 40),
    ('2', 21, 40, 1, 40);

INSERT INTO mapdata0 (PosX, PosY, Area, FieldType, Level, Geography)
WITH RECURSIVE n (v) AS (SELECT 1 UNION ALL SELECT v + 1 FROM n WHERE v < 40)
SELECT x.v, y.v,
       IF(x.v <= 20, '1', '2'),
       IF((x.v + y.v) % 2 = 0, 0, 1 + ((x.v DIV 2) + y.v) % 7),
       1 + (x.v * 7 + y.v * 3) % 3,
       ''
FROM n AS x CROSS JOIN n AS y;

-- Special tiles: elfland 1 on its main tile (10,31), strong point 1 on its main tile (30,11),
-- a mountain at (20,21). They are given a non-flat terrain so they never count as free flat tiles.
UPDATE mapdata0 SET FieldType = 7 WHERE PosX = 10 AND PosY = 31;
UPDATE mapdata0 SET FieldType = 1 WHERE PosX = 30 AND PosY = 11;
UPDATE mapdata0 SET FieldType = 4 WHERE PosX = 20 AND PosY = 21;
INSERT INTO mapdata2 (PosX, PosY, ElflandID) VALUES (10, 31, 1);
INSERT INTO mapdata3 (PosX, PosY, PointID) VALUES (30, 11, 1);
INSERT INTO mapdata4 (PosX, PosY) VALUES (20, 21);
