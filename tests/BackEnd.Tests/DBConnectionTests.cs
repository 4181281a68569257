// DBConnection's own row calls against the SQL Server stand-in, and its password hash.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using intelliPaper.DB.Util;
using Xunit;

public class DBConnectionTests
{
    static Dictionary<string, object> Point(string body) => new Dictionary<string, object>
        { { "body", body }, { "importance", 1.0 }, { "difficulty", 0.1 }, { "isopenxmlenabled", false } };

    static Dictionary<string, object> Row(string body) =>
        new DBConnection().SelectToList("select * from knowledgepoint").SingleOrDefault(r => (string)r["body"] == body);

    [Fact]
    public void WritingRows_InsertUpdateAndDeleteAreReadBack()
    {
        string one = DaoTests.Unique("一"), two = DaoTests.Unique("二"), three = DaoTests.Unique("三");
        var db = new DBConnection();
        Assert.True(db.Insert(Point(one), "knowledgepoint"));
        int id = db.GetIdentity();
        Assert.True(db.Insert(new List<Dictionary<string, object>> { Point(two), Point(three) }, "knowledgepoint"));
        db.CommitTransaction();
        int idTwo = (int)Row(two)["id"], idThree = (int)Row(three)["id"];

        db = new DBConnection();
        Assert.True(db.Update(new Dictionary<string, object> { { "id", id }, { "importance", 4.0 } }, "knowledgepoint"));
        Assert.True(db.Update(new List<Dictionary<string, object>> {
            new Dictionary<string, object> { { "id", idTwo }, { "importance", 5.0 } },
            new Dictionary<string, object> { { "id", idThree }, { "importance", 6.0 } } }, "knowledgepoint"));
        Assert.True(db.Update(new Dictionary<string, object> { { "difficulty", 0.9 } }, new Dictionary<string, object> { { "body", one } }, "knowledgepoint"));
        db.CommitTransaction();
        Assert.Equal(4.0, Row(one)["importance"]);
        Assert.Equal(0.9, Row(one)["difficulty"]);
        Assert.Equal(5.0, Row(two)["importance"]);
        Assert.Equal(6.0, Row(three)["importance"]);

        db = new DBConnection();
        Assert.True(db.Delete(new Dictionary<string, object> { { "body", one } }, "knowledgepoint"));
        Assert.True(db.Delete(new List<Dictionary<string, object>> {
            new Dictionary<string, object> { { "body", two } }, new Dictionary<string, object> { { "id", idThree } } }, "knowledgepoint"));
        db.CommitTransaction();
        Assert.Null(Row(one));
        Assert.Null(Row(two));
        Assert.Null(Row(three));
    }

    [Fact]
    public void ReadingRows_EveryReadCallFindsTheRow()
    {
        string body = DaoTests.Unique("读");
        var db = new DBConnection();
        db.Insert(Point(body), "knowledgepoint");
        db.CommitTransaction();
        const string sql = "select id, body from knowledgepoint";

        Assert.Single(new DBConnection().Select(sql).Rows.Cast<DataRow>(), r => (string)r["body"] == body);
        Assert.Single(new DBConnection().SelectToList(sql), r => (string)r["body"] == body);
        Assert.Single(new DBConnection().GetDataSet(sql).Tables["ds"].Rows.Cast<DataRow>(), r => (string)r["body"] == body);
        int found = 0;
        using (var reader = new DBConnection().getRow(sql))
            while (reader.Read())
                found += reader.GetString(1) == body ? 1 : 0;
        Assert.Equal(1, found);
    }

    [Fact]
    public void ExecuteSql_TellsWhetherTheStatementChangedRows()
    {
        var db = new DBConnection();
        db.Insert(Point(DaoTests.Unique("执行")), "knowledgepoint");
        db.CommitTransaction();

        Assert.True(db.ExecuteSql("update knowledgepoint set usefrequency = usefrequency"));
        Assert.False(db.ExecuteSql("delete from knowledgepoint where 1 = 0"));
    }

    [Fact]
    public void Encrypt_IsTheSha1OfThePasswordInHex()
    {
        Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", new DBConnection().Encrypt("abc"));
    }
}
