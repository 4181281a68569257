// Runs intelliPaper.DB's jobs against the SQL Server that App.config names, then prints what it
// reads back.
using System;
using System.Collections.Generic;
using intelliPaper.DB;
using intelliPaper.Model;

class Program
{
    static void Main()
    {
        var point1 = new KnowledgePoint { KnowledgePointBody = "勾股定理", Importance = 3, KnowledgeDifficulty = 0.4 };
        var point2 = new KnowledgePoint { KnowledgePointBody = "一元二次方程", Importance = 5, KnowledgeDifficulty = 0.6 };
        // Each Add call's return value is stored back on its object with SetID. The points get
        // theirs before the questions that list them are added, and the questions get theirs
        // before the paper that lists them.
        point1.SetID(Dao.AddKnowledgePoint(point1));
        point2.SetID(Dao.AddKnowledgePoint(point2));

        // Question1 carries one true answer and two wrong ones, and question2 two true answers and
        // no wrong ones, so both shapes of answer list are written.
        var question1 = new Question { QuestionType = "选择题", QuestionBody = "直角三角形两直角边为3和4，斜边为？", Summary = "斜边长", StartDifficulty = 0.3 };
        question1.TrueAnswers.Add("5");
        question1.ErrorAnswers.AddRange(new[] { "6", "7" });
        question1.KnowledgePoints.Add(point1);
        var question2 = new Question { QuestionType = "填空题", QuestionBody = "x²-5x+6=0 的根是____", Summary = "方程的根", StartDifficulty = 0.5 };
        question2.TrueAnswers.AddRange(new[] { "2", "3" });
        question2.KnowledgePoints.Add(point2);
        question1.SetID(Dao.AddQuestion(question1));
        question2.SetID(Dao.AddQuestion(question2));

        // Both history records go to objects that already hold their ids: one to a question, one
        // to a knowledge point.
        Dao.AddQuestionHistroyMessage(question1, new HistoryMessage { ErrorRate = 12, RecordDate = DateTime.Now });
        Dao.AddKnowledgePointHistoryMessage(point2, new HistoryMessage { ErrorRate = 30, RecordDate = DateTime.Now });

        var paper = new Paper { Introduction = "期中测验", TestDate = DateTime.Today.AddDays(7), Difficulty = 0.4, IsEnabled = true };
        paper.Questions.AddRange(new[] { question1, question2 });
        paper.SetID(Dao.AddPaper(paper));
        Dao.UseQuestion(question1);

        // Each kind of object is deleted and then recovered in turn, so both calls run for all
        // three kinds before the lists are read back.
        Dao.DeleteQuestion(question2);
        Dao.RecoverQuestion(question2);
        Dao.DeleteKnowledgePoint(point2);
        Dao.RecoverKnowledgePoint(point2);
        Dao.DeletePaper(paper);
        Dao.RecoverPaper(paper);

        // All three lists are read fresh from the database after the writes, and the Helper calls
        // below work on these lists.
        List<KnowledgePoint> points = Dao.GetAllKnowledgePoints();
        List<Question> questions = Dao.GetAllQuestions();
        List<Paper> papers = Dao.GetAllPapers();
        Helper.InitialKnowledgePointInQuestions(points, ref questions);
        foreach (Paper p in papers)
        {
            List<Question> paperQuestions = p.Questions;
            Helper.FillQuestions(questions, ref paperQuestions);
        }

        foreach (KnowledgePoint p in points)
            Console.WriteLine("{0}\n使用次数:{1}\n", p, p.UseFrequency);
        foreach (Question q in questions)
        {
            Console.WriteLine(q);
            // Answer lists and knowledge points print comma-joined, a knowledge point by its body,
            // so an empty list prints as an empty field.
            Console.WriteLine("类型:{0}\n正确答案:{1}\n错误答案:{2}\n知识点:{3}\n使用次数:{4}\n启用:{5}\n",
                q.QuestionType, string.Join(",", q.TrueAnswers), string.Join(",", q.ErrorAnswers),
                string.Join(",", q.KnowledgePoints.ConvertAll(k => k.KnowledgePointBody)), q.UseFrequency, q.IsEnabled);
        }
        foreach (Paper p in papers)
            Console.WriteLine("{0}\n启用:{1}\n", p, p.IsEnabled);
    }
}
