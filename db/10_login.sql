-- The login group (src/FengShenServer/FengShenNetwork.Login.cs): the procedures its jobs reach that
-- db/01..03 lack. Registration, login, logout, the first emperor and his city, the per-user loads
-- use the procedures of db/02_state.sql. Return codes through SET @ret = <code> (0 = success).

DELIMITER $$

-- DbAccessItemGenCity.GenSaveEmperorDisInductItem (OnDisableInduct): the guide flag of the emperor.
DROP PROCEDURE IF EXISTS xsp_SaveEmperorDisInduct $$
CREATE PROCEDURE xsp_SaveEmperorDisInduct(p_userid INT, p_NewInduct INT)
BEGIN
    UPDATE emperorinfo SET NewInduct = IFNULL(p_NewInduct, 0) WHERE UserID = p_userid;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM emperorinfo WHERE UserID = p_userid) THEN
        SET @ret = 1;
    END IF;
END $$

-- DbAccessItemGenCity.GenSaveEmperorInductItem (OnReportInductStep): the guide step the emperor reached.
DROP PROCEDURE IF EXISTS xsp_SaveEmperorInductStep $$
CREATE PROCEDURE xsp_SaveEmperorInductStep(p_userid INT, p_InductStep VARCHAR(255))
BEGIN
    UPDATE emperorinfo SET InductStep = IFNULL(p_InductStep, '') WHERE UserID = p_userid;
    IF ROW_COUNT() = 0 AND NOT EXISTS (SELECT 1 FROM emperorinfo WHERE UserID = p_userid) THEN
        SET @ret = 1;
    END IF;
END $$

DELIMITER ;
