// Helper's fills and comparisons, and the models' CompareTo and ToString: no database.
using System;
using System.Collections.Generic;
using intelliPaper.DB;
using intelliPaper.Model;
using Xunit;

public class ModelTests
{
    /// <summary>
    /// Builds a point that carries only an id and, optionally, a body, the kind of entry Helper's
    /// fills replace by matching ids.
    /// </summary>
    static KnowledgePoint Point(int id, string body = null)
    {
        var point = new KnowledgePoint { KnowledgePointBody = body };
        point.SetID(id);
        return point;
    }

    /// <summary>
    /// The body is built from the id, so id 7 gives "题7".
    /// </summary>
    static Question Question(int id)
    {
        var question = new Question { QuestionBody = "题" + id };
        question.SetID(id);
        return question;
    }

    [Fact]
    public void InitialKnowledgePointInQuestions_SwapsPlaceholdersAndRejectsDuplicateIds()
    {
        var full = new List<KnowledgePoint> { Point(1, "一"), Point(2, "二") };
        var question = new Question();
        // The placeholders are in the reverse order of full, so the swap must keep the question's
        // own order.
        question.KnowledgePoints.AddRange(new[] { Point(2), Point(1) });
        var questions = new List<Question> { question };

        // Each placeholder is replaced by the object in full with the same id: ids 2 and 1 become
        // full[1] and full[0].
        Helper.InitialKnowledgePointInQuestions(full, ref questions);

        Assert.Same(full[1], question.KnowledgePoints[0]);
        Assert.Same(full[0], question.KnowledgePoints[1]);
        // With id 1 in full twice, the same call throws ArgumentException.
        full.Add(Point(1, "重复"));
        Assert.Throws<ArgumentException>(() => Helper.InitialKnowledgePointInQuestions(full, ref questions));
    }

    [Fact]
    public void FillQuestionsAndKnowledgePoints_TakeTheFullRecordsAndLeaveNullForMissingIds()
    {
        var allQuestions = new List<Question> { Question(1), Question(2) };
        var targetQuestions = new List<Question> { Question(2), Question(9) };
        var allPoints = new List<KnowledgePoint> { Point(1, "一") };
        var targetPoints = new List<KnowledgePoint> { Point(1), Point(9) };

        // The lists are passed by ref and keep their length: a matched entry becomes the full
        // record, and id 9, which has no match, becomes null.
        Helper.FillQuestions(allQuestions, ref targetQuestions);
        Helper.FillKnowledgePoints(allPoints, ref targetPoints);

        Assert.Same(allQuestions[1], targetQuestions[0]);
        Assert.Null(targetQuestions[1]);
        Assert.Same(allPoints[0], targetPoints[0]);
        Assert.Null(targetPoints[1]);
    }

    [Fact]
    public void StringCollectionEqual_ComparesCountsFirstAndIgnoresOrder()
    {
        // The first pair has equal counts and the same strings in another order; the second
        // differs in count (2 against 3); the third has equal counts but "c" where the first has
        // "b".
        Assert.True(Helper.StringCollectionEqual(new[] { "a", "b" }, new[] { "b", "a" }));
        Assert.False(Helper.StringCollectionEqual(new[] { "a", "b" }, new[] { "a", "b", "b" }));
        Assert.False(Helper.StringCollectionEqual(new[] { "a", "b" }, new[] { "a", "c" }));
    }

    [Fact]
    public void CompareTo_IsZeroOnlyWhenTheComparedFieldsMatch()
    {
        var point = new KnowledgePoint { KnowledgePointBody = "点", Importance = 1, KnowledgeDifficulty = 0.5 };
        // The copy differs only in IsEnabled and still compares as 0, so IsEnabled is not among
        // the compared fields; a difficulty of 0.6 against 0.5 then gives -1.
        var samePoint = KnowledgePoint.CreateShallowCopy(point);
        samePoint.IsEnabled = true;
        Assert.Equal(0, point.CompareTo(samePoint));
        samePoint.KnowledgeDifficulty = 0.6;
        Assert.Equal(-1, point.CompareTo(samePoint));

        // Each call builds a separate but equal question around the same point.
        Func<Question> question = () =>
        {
            var q = new Question { QuestionBody = "题", QuestionType = "选择题", StartDifficulty = 0.2 };
            q.TrueAnswers.AddRange(new[] { "甲", "乙" });
            q.KnowledgePoints.Add(point);
            return q;
        };
        Question first = question(), second = question();
        // Reversed true answers and a separate copy of the point still compare as 0, while one
        // extra error answer below gives -1.
        second.TrueAnswers.Reverse();
        second.KnowledgePoints[0] = KnowledgePoint.CreateShallowCopy(point);
        Assert.Equal(0, first.CompareTo(second));
        second.ErrorAnswers.Add("丙");
        Assert.Equal(-1, first.CompareTo(second));

        Func<Paper> paper = () =>
        {
            var p = new Paper { Introduction = "卷", Difficulty = 0.3, TestDate = new DateTime(2026, 6, 1) };
            p.Questions.Add(first);
            return p;
        };
        Paper paperOne = paper(), paperTwo = paper();
        // A separate but equal question still leaves the papers at 0; a test date one day later
        // gives -1.
        paperTwo.Questions[0] = question();
        Assert.Equal(0, paperOne.CompareTo(paperTwo));
        paperTwo.TestDate = paperTwo.TestDate.AddDays(1);
        Assert.Equal(-1, paperOne.CompareTo(paperTwo));
    }

    [Fact]
    public void ToString_DescribesAQuestionWithItsHistoryAndAPaperWithItsQuestionIds()
    {
        var question = Question(7);
        question.Summary = "摘要";
        question.HistoryMessages.Add(new HistoryMessage { ErrorRate = 12, RecordDate = new DateTime(2026, 5, 1) });
        var paper = new Paper { Introduction = "期中" };
        paper.Questions.AddRange(new[] { Question(3), Question(4) });
        paper.KnowledgePoints.Add(Point(5));

        string text = question.ToString();
        // After the header line, the text after "题干:" is the Summary ("摘要"), not the body "题7",
        // and the ID follows on its own line; the history line ends with the error rate and "%错误".
        Assert.StartsWith("问题信息:\n题干:摘要\nID:7\n", text);
        Assert.EndsWith("12%错误\n", text);
        Assert.Contains("期中\n", paper.ToString());
        // Each id is written with a space before it, the question line ends in a space and a
        // newline, and the point line ends in a space.
        Assert.EndsWith("题目序号为（请按照序号稍后进行查找）： 3 4 \n知识点序号为（请按照序号稍后进行查找）： 5 ", paper.ToString());
    }
}
