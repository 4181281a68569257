// DBConnection's own row calls against the SQL Server stand-in, and its password hash.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using intelliPaper.DB.Util;
using Xunit;

public class DBConnectionTests
{
    /// <summary>
    /// This builds a knowledgepoint row keyed by column name. Only the body varies between calls,
    /// so the tests find their own rows by body.
    /// </summary>
    static Dictionary<string, object> Point(string body) => new Dictionary<string, object>
        { { "body", body }, { "importance", 1.0 }, { "difficulty", 0.1 }, { "isopenxmlenabled", false } };

    /// <summary>
    /// This reads every knowledgepoint row on a DBConnection of its own and returns the one with
    /// this body, or null when there is none. SingleOrDefault throws if two rows share the body.
    /// </summary>
    static Dictionary<string, object> Row(string body) =>
        new DBConnection().SelectToList("select * from knowledgepoint").SingleOrDefault(r => (string)r["body"] == body);

    // Sockets to the stand-in on 127.0.0.1:1433 that are still in use: the pool closes its idle
    // ones, and those whose owner the garbage collector took (GC.Collect first, for a count to
    // start from).
    internal static int ConnectionsToServer()
    {
        SqlConnection.ClearAllPools();
        return File.ReadLines("/proc/net/tcp")
            .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            .Count(f => f[2] == "0100007F:0599" && f[3] == "01");
    }

    [Fact]
    public void WritingRows_InsertUpdateAndDeleteAreReadBack()
    {
        string one = DaoTests.Unique("一"), two = DaoTests.Unique("二"), three = DaoTests.Unique("三");
        var db = new DBConnection();
        Assert.True(db.Insert(Point(one), "knowledgepoint"));
        // The id is read on the same DBConnection right after its insert and before any commit.
        int id = db.GetIdentity();
        Assert.NotNull(db.SelectToList("select id from knowledgepoint"));
        Assert.True(db.Insert(new List<Dictionary<string, object>> { Point(two), Point(three) }, "knowledgepoint"));
        // Row reads on a separate DBConnection, so the writes are committed before the ids are
        // looked up by body.
        db.CommitTransaction();
        int idTwo = (int)Row(two)["id"], idThree = (int)Row(three)["id"];

        db = new DBConnection();
        // The id entry picks the row and the other entries are set, as the importance of 4.0 read
        // back for row one shows.
        Assert.True(db.Update(new Dictionary<string, object> { { "id", id }, { "importance", 4.0 } }, "knowledgepoint"));
        Assert.True(db.Update(new List<Dictionary<string, object>> {
            new Dictionary<string, object> { { "id", idTwo }, { "importance", 5.0 } },
            new Dictionary<string, object> { { "id", idThree }, { "importance", 6.0 } } }, "knowledgepoint"));
        // The three-argument form sets the first dictionary's columns on the rows that match the
        // second one.
        Assert.True(db.Update(new Dictionary<string, object> { { "difficulty", 0.9 } }, new Dictionary<string, object> { { "body", one } }, "knowledgepoint"));
        db.CommitTransaction();
        Assert.Equal(4.0, Row(one)["importance"]);
        Assert.Equal(0.9, Row(one)["difficulty"]);
        Assert.Equal(5.0, Row(two)["importance"]);
        Assert.Equal(6.0, Row(three)["importance"]);

        db = new DBConnection();
        Assert.True(db.Delete(new Dictionary<string, object> { { "body", one } }, "knowledgepoint"));
        // Each dictionary in the list is its own condition, one matching by body and one by id.
        Assert.True(db.Delete(new List<Dictionary<string, object>> {
            new Dictionary<string, object> { { "body", two } }, new Dictionary<string, object> { { "id", idThree } } }, "knowledgepoint"));
        db.CommitTransaction();
        Assert.Null(Row(one));
        Assert.Null(Row(two));
        Assert.Null(Row(three));
    }

    [Fact]
    public void Update_ByConditions_SetsTheColumnItMatchesOn()
    {
        string old = DaoTests.Unique("旧"), renamed = DaoTests.Unique("新");
        var db = new DBConnection();
        db.Insert(Point(old), "knowledgepoint");
        db.CommitTransaction();

        db = new DBConnection();
        Assert.True(db.Update(new Dictionary<string, object> { { "body", renamed } }, new Dictionary<string, object> { { "body", old } }, "knowledgepoint"));
        db.CommitTransaction();
        Assert.Null(Row(old));
        Assert.NotNull(Row(renamed));
    }

    [Fact]
    public void Update_WhenThePrimaryKeyLookupFails_ReturnsFalse()
    {
        var db = new DBConnection();
        // With the schema-qualified table name the primary-key lookup yields no key, and Update
        // reports false instead of throwing.
        Assert.False(db.Update(new Dictionary<string, object> { { "id", 1 }, { "importance", 1.0 } }, "dbo.knowledgepoint"));
        db.CommitTransaction();
    }

    [Fact]
    public void ReadingRows_EveryReadCallFindsTheRow()
    {
        string body = DaoTests.Unique("读");
        var db = new DBConnection();
        db.Insert(Point(body), "knowledgepoint");
        db.CommitTransaction();
        const string sql = "select id, body from knowledgepoint";

        // Each read call is checked on a fresh DBConnection: Select gives a DataTable,
        // SelectToList dictionaries, GetDataSet a DataSet with a table named ds, and getRow a
        // reader.
        Assert.Single(new DBConnection().Select(sql).Rows.Cast<DataRow>(), r => (string)r["body"] == body);
        Assert.Single(new DBConnection().SelectToList(sql), r => (string)r["body"] == body);
        Assert.Single(new DBConnection().GetDataSet(sql).Tables["ds"].Rows.Cast<DataRow>(), r => (string)r["body"] == body);
        int found = 0;
        using (var reader = new DBConnection().getRow(sql))
            while (reader.Read())
                found += reader.GetString(1) == body ? 1 : 0;
        Assert.Equal(1, found);

        GC.Collect();
        int open = ConnectionsToServer();
        // GetDataSet and a closed getRow reader must leave no connection in use, so the count
        // afterwards may not exceed the count before.
        new DBConnection().GetDataSet(sql);
        new DBConnection().getRow(sql).Close();
        Assert.InRange(ConnectionsToServer(), 0, open);
    }

    [Fact]
    public void ExecuteSql_TellsWhetherTheStatementChangedRows()
    {
        var db = new DBConnection();
        db.Insert(Point(DaoTests.Unique("执行")), "knowledgepoint");
        db.CommitTransaction();

        // Setting a column to itself still counts every row as changed, and the insert above makes
        // sure there is at least one row, so the result is true.
        Assert.True(db.ExecuteSql("update knowledgepoint set usefrequency = usefrequency"));
        // The condition 1 = 0 matches nothing, so zero rows change and the result is false.
        Assert.False(db.ExecuteSql("delete from knowledgepoint where 1 = 0"));
    }

    [Fact]
    public void Encrypt_IsTheSha1OfThePasswordInHex()
    {
        // This is the SHA-1 of "abc" written as lowercase hex.
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new DBConnection().Encrypt("abc"));
    }
}
