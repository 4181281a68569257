// Dao's jobs against the SQL Server stand-in that App.config names (test.sh starts it); each test
// reads back what it wrote.
using System;
using System.Collections.Generic;
using System.Linq;
using intelliPaper.DB;
using intelliPaper.DB.Util;
using intelliPaper.Model;
using Xunit;

// The tests share one database and one console; they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DaoTests
{
    /// <summary>
    /// Appends a space and a 32-digit hex GUID (the "N" format has no hyphens), so rows written by
    /// different tests or runs never share a body in the shared database, and each test can find
    /// its own rows by body.
    /// </summary>
    internal static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N");

    /// <summary>
    /// Saves a new knowledge point and stores the id that AddKnowledgePoint returns on the object,
    /// so later links, history entries and deletes refer to the saved row.
    /// </summary>
    static KnowledgePoint NewPoint()
    {
        var point = new KnowledgePoint { KnowledgePointBody = Unique("知识点"), Importance = 2.5, KnowledgeDifficulty = 0.5 };
        point.SetID(Dao.AddKnowledgePoint(point));
        return point;
    }

    /// <summary>
    /// Saves a question with one true answer and two error answers, linked to the given points, and
    /// stores the returned id on it; with no points the question has no links.
    /// </summary>
    static Question NewQuestion(params KnowledgePoint[] points)
    {
        var question = new Question { QuestionType = "选择题", QuestionBody = Unique("题干"), Summary = "摘要", StartDifficulty = 0.3 };
        question.TrueAnswers.Add("对");
        question.ErrorAnswers.AddRange(new[] { "错一", "错二" });
        question.KnowledgePoints.AddRange(points);
        question.SetID(Dao.AddQuestion(question));
        return question;
    }

    [Fact]
    public void AddKnowledgePoint_IsLoadedWithItsDefaults()
    {
        KnowledgePoint point = NewPoint();

        Assert.True(point.ID > 0);
        // The dictionary is keyed by id, so this indexer throws if the row was not saved, and the
        // lookup itself checks the insert.
        KnowledgePoint loaded = Dao.GetAllKnowledgePointsDictionary()[point.ID];
        Assert.Equal(point.KnowledgePointBody, loaded.KnowledgePointBody);
        Assert.Equal(2.5, loaded.Importance);
        Assert.Equal(0.5, loaded.KnowledgeDifficulty);
        // IsEnabled and UseFrequency were never set on the object, so these two asserts check what
        // a saved row gets by default.
        Assert.True(loaded.IsEnabled);
        Assert.Equal(0, loaded.UseFrequency);
        // Assert.Single with a predicate fails on zero or on several matches, so the list loader
        // must hold exactly one copy of this point.
        Assert.Single(Dao.GetAllKnowledgePoints(), k => k.ID == point.ID);
    }

    [Fact]
    public void AddQuestion_EveryQuestionIsLoadedWithItsAnswersAndLinks()
    {
        KnowledgePoint point = NewPoint();
        // Three questions share one point, so the loader has to attach the same link to each of
        // them.
        Question[] questions = { NewQuestion(point), NewQuestion(point), NewQuestion(point) };

        var loaded = Dao.GetAllQuestionsDictionary();
        // Both loaders have to agree on how many questions there are.
        Assert.Equal(loaded.Count, Dao.GetAllQuestions().Count);
        // Garbage is collected before the baseline count is taken; the range then requires that
        // one more GetAllQuestions leaves no more server connections open than there were before
        // it ran.
        GC.Collect();
        int open = DBConnectionTests.ConnectionsToServer();
        Dao.GetAllQuestions();
        Assert.InRange(DBConnectionTests.ConnectionsToServer(), 0, open);
        foreach (Question question in questions)
        {
            Question q = loaded[question.ID];
            Assert.Equal(question.QuestionBody, q.QuestionBody);
            Assert.Equal("摘要", q.Summary);
            Assert.Equal(new[] { "对" }, q.TrueAnswers);
            Assert.Equal(new[] { "错一", "错二" }, q.ErrorAnswers);
            // The ids are compared as a sequence, so each question must load exactly one link, to
            // this point.
            Assert.Equal(new[] { point.ID }, q.KnowledgePoints.Select(k => k.ID));
            Assert.True(q.IsEnabled);
        }
    }

    [Fact]
    public void AddQuestion_WithoutSummary_ReturnsMinusOneAndSavesNothing()
    {
        // Summary is never set, and that alone is what makes AddQuestion refuse the question here.
        var question = new Question { QuestionType = "填空题", QuestionBody = Unique("无摘要") };
        question.TrueAnswers.Add("答案");

        Assert.Equal(-1, Dao.AddQuestion(question));
        Assert.DoesNotContain(Dao.GetAllQuestions(), q => q.QuestionBody == question.QuestionBody);
        // The answer table is read directly with DBConnection, so an answer row written before the
        // refusal would show up even without its question.
        Assert.DoesNotContain(new DBConnection().SelectToList("select * from answer"), a => (string)a["body"] == "答案");
    }

    [Fact]
    public void History_IsRecordedForAQuestionAndForAKnowledgePoint()
    {
        Question question = NewQuestion();
        KnowledgePoint point = NewPoint();
        var recorded = new DateTime(2026, 5, 1, 8, 30, 0);

        Assert.True(Dao.AddQuestionHistroyMessage(question, new HistoryMessage { ErrorRate = 12, RecordDate = recorded }));
        Assert.True(Dao.AddKnowledgePointHistoryMessage(point, new HistoryMessage { ErrorRate = 30, RecordDate = recorded }));

        // The question's history is read through the loader; Assert.Single returns its only entry.
        HistoryMessage history = Assert.Single(Dao.GetAllQuestionsDictionary()[question.ID].HistoryMessages);
        Assert.Equal(12, history.ErrorRate);
        Assert.Equal(recorded, history.RecordDate);
        // The point's history is checked on the raw table, where belongsto holds the owner kind
        // and belongstoid its id; the casts throw if the columns come back as other types.
        var row = Assert.Single(new DBConnection().SelectToList("select * from historymessage"),
            h => (string)h["belongsto"] == "知识点" && (int)h["belongstoid"] == point.ID);
        // The value is compared as an object, so the column has to come back as a boxed int equal
        // to 30.
        Assert.Equal(30, row["errorrate"]);
    }

    [Fact]
    public void UseQuestion_SetsLastUseAndBumpsTheQuestionAndItsPoints()
    {
        KnowledgePoint point = NewPoint();
        Question question = NewQuestion(point);
        // The last-use date is set far in the past straight in the questionbody table and
        // committed, so the LastUsed check below passes only if UseQuestion writes a new date.
        var old = new DBConnection();
        old.Update(new Dictionary<string, object> { { "lastusedate", new DateTime(2000, 1, 1) } },
            new Dictionary<string, object> { { "id", question.ID } }, "questionbody");
        old.CommitTransaction();

        Assert.True(Dao.UseQuestion(question));

        Question loaded = Dao.GetAllQuestionsDictionary()[question.ID];
        // The question's count goes from 0 to 1, and so does the count of the point it links.
        Assert.Equal(1, loaded.UseFrequency);
        Assert.True(loaded.LastUsed > DateTime.Now.AddMinutes(-1));
        Assert.Equal(1, Dao.GetAllKnowledgePointsDictionary()[point.ID].UseFrequency);
    }

    [Fact]
    public void AddPaper_IsLoadedWithItsQuestionsWhoseCountsAreBumped()
    {
        KnowledgePoint point = NewPoint();
        Question first = NewQuestion(point), second = NewQuestion();
        var paper = new Paper { Introduction = Unique("试卷"), TestDate = new DateTime(2026, 6, 1), Difficulty = 0.4, IsEnabled = true };
        paper.Questions.AddRange(new[] { first, second });

        // AddPaper's result is not stored on the paper object, so every lookup below uses id.
        int id = Dao.AddPaper(paper);

        Paper loaded = Dao.GetAllPapersDictionary()[id];
        Assert.Equal(paper.Introduction, loaded.Introduction);
        Assert.Equal(paper.TestDate, loaded.TestDate);
        // The questions must come back in the order they were added.
        Assert.Equal(new[] { first.ID, second.ID }, loaded.Questions.Select(q => q.ID));
        Assert.Single(Dao.GetAllPapers(), p => p.ID == id);
        // Adding a paper counts as one use of each of its questions and of their points: the
        // second question goes from 0 to 1, and the point goes from 0 to 1 through the first.
        Assert.Equal(1, Dao.GetAllQuestionsDictionary()[second.ID].UseFrequency);
        Assert.Equal(1, Dao.GetAllKnowledgePointsDictionary()[point.ID].UseFrequency);
    }

    [Fact]
    public void DeleteAndRecover_SwitchTheEnabledFlag()
    {
        KnowledgePoint point = NewPoint();
        Question question = NewQuestion();
        var paper = new Paper { Introduction = Unique("试卷"), TestDate = new DateTime(2026, 6, 1), IsEnabled = true };
        paper.SetID(Dao.AddPaper(paper));

        // && stops at the first false, so a failing delete skips the ones after it, and the assert
        // fails either way.
        Assert.True(Dao.DeleteKnowledgePoint(point) && Dao.DeleteQuestion(question) && Dao.DeletePaper(paper));
        // Deleted rows still load, with IsEnabled false, which is what the recover calls below
        // switch back.
        Assert.False(Dao.GetAllKnowledgePointsDictionary()[point.ID].IsEnabled);
        Assert.False(Dao.GetAllQuestionsDictionary()[question.ID].IsEnabled);
        Assert.False(Dao.GetAllPapersDictionary()[paper.ID].IsEnabled);

        Assert.True(Dao.RecoverKnowledgePoint(point) && Dao.RecoverQuestion(question) && Dao.RecoverPaper(paper));
        Assert.True(Dao.GetAllKnowledgePointsDictionary()[point.ID].IsEnabled);
        Assert.True(Dao.GetAllQuestionsDictionary()[question.ID].IsEnabled);
        Assert.True(Dao.GetAllPapersDictionary()[paper.ID].IsEnabled);
    }
}
