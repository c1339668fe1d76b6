/*
 * Tests code that needs no server. XGConnectionStringBuilder parses keys, matches aliases and
 * rejects values containing a semicolon. The provider factory creates each ADO.NET object, and
 * localhost in a connection string becomes 127.0.0.1. The geometric types write their text forms,
 * and XGConnectionPool checks the range of its size settings.
 */
using System;
using System.Data.Common;
using DalviZo;
using Xunit;

namespace DalviZo.Tests
{
    /// <summary>What needs no server: the pool's argument checks, the connection string builder, the factory and the geometric values.</summary>
    public class OfflineTests
    {
        [Fact]
        public void ConnectionStringBuilder_ParsesAddsFindsByAliasRemovesAndComposes()
        {
            // The password value keeps its own = signs, so a pair splits only at its first =.
            var b = new XGConnectionStringBuilder("IP=127.0.0.1;DB=SYSTEM;User=Admin;PWD=Se=cr=et;");
            Assert.Equal(4, b.Count);
            // Aliases reach the same entry: User is found as USER ID, and PWD is found as
            // password.
            Assert.Equal("Admin", b["USER ID"]);
            Assert.Equal("Se=cr=et", b["password"]);
            b["password"] = "Secret";
            b.Add("Server", "10.0.0.1");
            // Server sets the same entry as IP, so the count stays at 4.
            Assert.Equal(4, b.Count);
            b.Add("port", 5138);
            Assert.True(b.Remove("database"));
            Assert.False(b.ContainsKey("db"));
            Assert.False(b.Remove("database"));
            // Keys are written in their short lower-case form, in the order they were first added,
            // each pair ending in a semicolon. ip keeps its first place after being replaced.
            Assert.Equal("ip=10.0.0.1;user=Admin;pwd=Secret;port=5138;", b.ConnectionString);
            Assert.True(b.TryGetValue("uid", out object user));
            Assert.Equal("Admin", user);
            // A value containing a semicolon throws ArgumentException and leaves the old value in
            // place.
            Assert.Throws<ArgumentException>(() => b["pwd"] = "Se;cret");
            Assert.Throws<ArgumentException>(() => b.Add("db", "a;b"));
            Assert.Equal("Secret", b["pwd"]);
        }

        [Fact]
        public void ProviderFactory_CreatesEachObject()
        {
            DbProviderFactory f = XGProviderFactory.Instance;
            Assert.IsType<XGConnection>(f.CreateConnection());
            Assert.IsType<XGCommand>(f.CreateCommand());
            // CreateParameter returns an XGParameters object.
            Assert.IsType<XGParameters>(f.CreateParameter());
            Assert.IsType<XGDataAdapter>(f.CreateDataAdapter());
            Assert.IsType<XGCommandBuilder>(f.CreateCommandBuilder());
            Assert.IsType<XGConnectionStringBuilder>(f.CreateConnectionStringBuilder());
            var conn = new XGConnection("IP=localhost;DB=SYSTEM");
            // localhost is written back as 127.0.0.1.
            Assert.Equal("IP=127.0.0.1;DB=SYSTEM", conn.ConnectionString);
            Assert.IsType<XGCommand>(conn.CreateCommand());
        }

        [Fact]
        public void GeometricTypes_WriteTheirTextForms()
        {
            var p = new XGPoint(1.5, -2);
            Assert.Equal("(1.5,-2)", p.ToString());
            Assert.Equal("[(0,0),(1,1)]", new XGLseg(0, 0, 1, 1).ToString());
            Assert.Equal("{1,-1,0.5}", new XGLine(1, -1, 0.5).ToString());
            Assert.Equal("(2,2),(0,0)", new XGBox(new XGPoint(2, 2), new XGPoint(0, 0)).ToString());
            Assert.Equal("((0,0),(1,0),(1,1))", new XGPolygon(new[] { new XGPoint(0, 0), new XGPoint(1, 0), new XGPoint(1, 1) }).ToString());
            Assert.Equal("<(1.5,-2),3>", new XGCircle(p, 3).ToString());
            // With true, the path is written in square brackets. A path built from a single point
            // is written in parentheses.
            Assert.Equal("[(0,0),(1,1)]", new XGPath(new[] { new XGPoint(0, 0), new XGPoint(1, 1) }, true).ToString());
            Assert.Equal("((0,0))", new XGPath(new XGPoint(0, 0)).ToString());
        }

        [Fact]
        public void Pool_ChecksItsArguments()
        {
            var pool = new XGConnectionPool();
            pool.SetConnAttribute_MinPoolconns(999);
            pool.SetConnAttribute_MaxPoolconns(999);
            // 999 is accepted for both settings, while 0 and 1000 are refused, with E34311 for the
            // minimum and E34312 for the maximum.
            Assert.Contains("E34311", Assert.Throws<Exception>(() => pool.SetConnAttribute_MinPoolconns(0)).Message);
            Assert.Contains("E34311", Assert.Throws<Exception>(() => pool.SetConnAttribute_MinPoolconns(1000)).Message);
            Assert.Contains("E34312", Assert.Throws<Exception>(() => pool.SetConnAttribute_MaxPoolconns(1000)).Message);
            // GetConnection on a pool given no connection settings throws with E34313.
            Assert.Contains("E34313", Assert.Throws<Exception>(() => pool.GetConnection()).Message);
        }
    }
}
