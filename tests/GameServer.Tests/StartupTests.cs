/*
 * Checks, through the program's own DbAccess on the shared test database, that the start-up loads
 * fill the soldier, map and resource managers, and that a stored procedure's return code comes
 * back as ErrInfo.ErrCode.
 */
using System;
using System.Data;
using FengShenServer;
using Xunit;

namespace GameServer.Tests
{
    /// <summary>
    /// What the start-up loads, and the database helper's result and return-code rules, seen through
    /// the program's own DbAccess against the test database.
    /// </summary>
    [Collection("server")]
    public class StartupTests
    {
        /// <summary>
        /// The constructor does nothing with the fixture; taking it as a parameter makes xUnit
        /// create the "server" collection fixture before any test here runs.
        /// </summary>
        public StartupTests(ServerFixture server)
        {
        }

        [Fact]
        public void ConfigLoadsReachTheirManagers()
        {
            DataSet ds;
            ErrInfo ei = DbAccess.Instance.LoadSoldierInfo(out ds);
            Assert.Equal(0, ei.ErrCode);
            Assert.True(ds.Tables.Count >= 2 && ds.Tables[0].Rows.Count > 0);
            // The first loaded row's SoldierID must also be found in SoldierInfoManager, so the
            // load reached the manager and did not just return data.
            Assert.NotNull(SoldierInfoManager.Instance.GetItem(Convert.ToInt32(ds.Tables[0].Rows[0]["SoldierID"])));
            Assert.NotNull(MapManager.Instance.GetArea("1"));
            Assert.Equal("Join {0}", FengShenServer.Game.ResourceManager.GetString("Join"));
        }

        [Fact]
        public void ProcedureCodesComeBackAsErrCode()
        {
            // A fresh 12-character suffix means repeated runs never find the name already taken.
            string name = "st" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // The name is free (0), registering it succeeds (0), a second register of the same
            // name returns 1, and the name then reads as taken (1).
            Assert.Equal(0, DbAccess.Instance.VerifyLoginName(name).ErrCode);
            Assert.Equal(0, DbAccess.Instance.PlayerRegister(name, "pw").ErrCode);
            Assert.Equal(1, DbAccess.Instance.PlayerRegister(name, "pw").ErrCode);
            Assert.Equal(1, DbAccess.Instance.VerifyLoginName(name).ErrCode);
        }
    }
}
