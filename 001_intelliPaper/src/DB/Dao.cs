/*
 * Static methods map the Question, KnowledgePoint, Paper and HistoryMessage models onto table rows
 * through DBConnection, and a new DBConnection is created for each call, so nothing is shared
 * between calls. Writes build a column-name to value dictionary, pass it to Insert or Update, and
 * end with CommitTransaction on that same connection. AddKnowledgePoint, AddQuestion and AddPaper
 * return the new row's identity, or -1 when the first insert fails. Delete and recover only flip
 * the isenabled column. Loaders give back linked questions and knowledge points as objects holding
 * just an ID, and Helper's fill methods later swap these for the full objects from the other
 * loaders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Windows;
using intelliPaper.DB.Util;
using intelliPaper.Model;

namespace intelliPaper.DB
{
    /// <summary>
    /// 数据访问类，所有类库的数据访问都通过该类，DLL内所有功能对UI都是透明的
    /// </summary>
    public class Dao
    {
        /// <summary>
        /// 添加一个知识点到数据库
        /// </summary>
        /// <param name="knowledgePoint"></param>
        /// <returns></returns>
        public static int AddKnowledgePoint(KnowledgePoint knowledgePoint)
        {
            DBConnection dBConnection = new DBConnection();
            // Keys are the knowledgepoint column names. createdate, usefrequency and isenabled are
            // not written here, yet GetAllKnowledgePoints reads all three back.
            Dictionary<string, object> value = new Dictionary<string, object>();
            value.Add("body", knowledgePoint.KnowledgePointBody);
            value.Add("importance", knowledgePoint.Importance);
            value.Add("difficulty", knowledgePoint.KnowledgeDifficulty);
            value.Add("isopenxmlenabled", knowledgePoint.IsOpenXMLEnabled);
            // The new id is taken with GetIdentity on this same connection before
            // CommitTransaction. When Insert reports false, nothing is committed and -1 is
            // returned.
            if (dBConnection.Insert(value, "knowledgepoint"))
            {
                //如果成功，那么就获取自动生成的id
                int id = dBConnection.GetIdentity();
                dBConnection.CommitTransaction();
                return id;
            }
            else
                return -1;
        }
        /// <summary>
        /// 添加一个题目到数据库
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        public static int AddQuestion(Question question)
        {
            DBConnection dBConnection = new DBConnection();
            // The question row goes in first because its identity becomes the questionid of every
            // answer and link row written below.
            Dictionary<string, object> value = new Dictionary<string, object>();

            value.Add("questiontype", question.QuestionType);
            value.Add("importance", question.StartDifficulty);
            value.Add("body", question.QuestionBody);
            value.Add("isopenxmlenabled", question.IsOpenXMLEnabled);
            value.Add("difficulty", question.StartDifficulty);
            value.Add("summary",question.Summary);
            // If this insert fails, -1 is returned and no answer or link rows are written.
            if (dBConnection.Insert(value, "questionbody"))
            {
                int id = dBConnection.GetIdentity();

                // Correct and wrong answers share the answer table and differ only in trueorfalse.
                // For example, 2 true and 3 wrong answers give five rows, two with true and three
                // with false, and GetAllQuestions splits them back by that flag.
                List<Dictionary<string, object>> lstAnswerTrue = new List<Dictionary<string, object>>();
                foreach (var answer in question.TrueAnswers)
                {
                    string str = answer;
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("body", str);
                    dic.Add("trueorfalse", true);
                    dic.Add("questionid", id);
                    lstAnswerTrue.Add(dic);
                }
                // The return values of the three list inserts are not examined, so the id is
                // returned once the question row itself was inserted.
                dBConnection.Insert(lstAnswerTrue, "answer");

                List<Dictionary<string, object>> lstAnswerFalse = new List<Dictionary<string, object>>();
                foreach (var answer in question.ErrorAnswers)
                {
                    string str = answer;
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("body", str);
                    dic.Add("trueorfalse", false);
                    dic.Add("questionid", id);
                    lstAnswerFalse.Add(dic);
                }
                dBConnection.Insert(lstAnswerFalse, "answer");


                // Only each knowledge point's ID is stored in question_knowledgepoint, so every
                // linked point must already have its database ID, as returned by
                // AddKnowledgePoint.
                List<Dictionary<string, object>> lstQK = new List<Dictionary<string, object>>();
                foreach (var knowledgepoint in question.KnowledgePoints)
                {
                    Dictionary<string, object> dic = new Dictionary<string, object>();
                    dic.Add("questionid", id);
                    dic.Add("knowledgepointid", knowledgepoint.ID);
                    lstQK.Add(dic);
                }
                dBConnection.Insert(lstQK, "question_knowledgepoint");
                // A single CommitTransaction ends the question, answer and link inserts together.
                dBConnection.CommitTransaction();
                return id;
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// 增加题目的历史记录
        /// </summary>
        /// <param name="question"></param>
        /// <param name="historyMessage"></param>
        /// <returns></returns>
        public static bool AddQuestionHistroyMessage(Question question, HistoryMessage historyMessage)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();

            valueDictionary.Add("errorrate", historyMessage.ErrorRate);
            // belongsto tells which table belongstoid refers to. GetAllQuestions filters history
            // by this same '题目' string, so the two must match exactly.
            valueDictionary.Add("belongsto", "题目");
            valueDictionary.Add("belongstoid", question.ID);
            valueDictionary.Add("recorddate", historyMessage.RecordDate);
            if (dBConnection.Insert(valueDictionary, "historymessage"))
            {
                dBConnection.CommitTransaction();
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 增加一个知识点的历史记录
        /// </summary>
        /// <param name="knowledgePoint"></param>
        /// <param name="historyMessage"></param>
        /// <returns></returns>
        public static bool AddKnowledgePointHistoryMessage(KnowledgePoint knowledgePoint, HistoryMessage historyMessage)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();

            valueDictionary.Add("errorrate", historyMessage.ErrorRate);
            // '知识点' marks knowledge-point history in the shared historymessage table, which keeps
            // these rows apart from question rows whose belongstoid holds the same number.
            valueDictionary.Add("belongsto", "知识点");
            valueDictionary.Add("belongstoid", knowledgePoint.ID);
            valueDictionary.Add("recorddate", historyMessage.RecordDate);
            if (dBConnection.Insert(valueDictionary, "historymessage"))
            {
                dBConnection.CommitTransaction();
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// 设置某知识点通用
        /// </summary>
        /// <param name="knowledgePoint"></param>
        /// <param name="isenabled"></param>
        /// <returns></returns>
        static bool SetKnowledgePointEnabled(KnowledgePoint knowledgePoint, bool isenabled)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();
            valueDictionary.Add("isenabled", isenabled);
            Dictionary<string, object> conditionDictionary = new Dictionary<string, object>();
            conditionDictionary.Add("id", knowledgePoint.ID);
            // This is a soft delete: the row stays and only isenabled changes for the matching id.
            // CommitTransaction runs whatever Update reports, and Update's result is what is
            // returned.
            bool flag = dBConnection.Update(valueDictionary, conditionDictionary, "knowledgepoint");
            dBConnection.CommitTransaction();
            return flag;
        }
        /// <summary>
        /// 删除知识点
        /// </summary>
        /// <param name="knowledgePoint"></param>
        /// <returns></returns>
        public static bool DeleteKnowledgePoint(KnowledgePoint knowledgePoint)
        {
            return SetKnowledgePointEnabled(knowledgePoint, false);
        }
        /// <summary>
        /// Sets isenabled back to true, reversing DeleteKnowledgePoint on the same row.
        /// </summary>
        public static bool RecoverKnowledgePoint(KnowledgePoint knowledgePoint)
        {
            return SetKnowledgePointEnabled(knowledgePoint, true);
        }
        /// <summary>
        /// 设置题目是否通用
        /// </summary>
        /// <param name="question"></param>
        /// <param name="isenabled"></param>
        /// <returns></returns>
        static bool SetQuestionEnabled(Question question, bool isenabled)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();
            valueDictionary.Add("isenabled", isenabled);
            Dictionary<string, object> conditionDictionary = new Dictionary<string, object>();
            conditionDictionary.Add("id", question.ID);
            // Same soft-delete pattern as SetKnowledgePointEnabled, applied to the questionbody
            // table.
            bool flag = dBConnection.Update(valueDictionary, conditionDictionary, "questionbody");
            dBConnection.CommitTransaction();
            return flag;
        }
        /// <summary>
        /// 删除题目
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        public static bool DeleteQuestion(Question question)
        {
            return SetQuestionEnabled(question, false);
        }

        /// <summary>
        /// Sets isenabled back to true, reversing DeleteQuestion.
        /// </summary>
        public static bool RecoverQuestion(Question question)
        {
            return SetQuestionEnabled(question, true);
        }

        /// <summary>
        /// 获取所有的知识点
        /// </summary>
        /// <returns></returns>
        public static List<KnowledgePoint> GetAllKnowledgePoints()
        {
            DBConnection dBConnection = new DBConnection();
            string sql = "select * from knowledgepoint";
            var datas = dBConnection.SelectToList(sql);
            // A null result from SelectToList is passed on as null, while a query with no rows
            // gives an empty list.
            if (datas != null)
            {
                List<KnowledgePoint> allknowledgePoints = new List<KnowledgePoint>();
                foreach (var data in datas)
                {
                    KnowledgePoint knowledgePoint = new KnowledgePoint();
                    // Each column goes through Convert, so a value the target type cannot take,
                    // such as a database NULL in createdate or id, throws rather than being
                    // skipped.
                    knowledgePoint.CreateDate = Convert.ToDateTime(data["createdate"]);
                    knowledgePoint.SetID(Convert.ToInt32(data["id"]));
                    knowledgePoint.Importance = Convert.ToDouble(data["importance"]);
                    knowledgePoint.KnowledgeDifficulty = Convert.ToDouble(data["difficulty"]);
                    knowledgePoint.KnowledgePointBody = Convert.ToString(data["body"]);
                    knowledgePoint.IsEnabled = Convert.ToBoolean(data["isenabled"]);
                    knowledgePoint.UseFrequency = Convert.ToInt32(data["usefrequency"]);
                    knowledgePoint.IsOpenXMLEnabled = Convert.ToBoolean(data["isopenxmlenabled"]);

                    allknowledgePoints.Add(knowledgePoint);
                }
                return allknowledgePoints;
            }
            else
                return null;
        }

        public static Dictionary<int, KnowledgePoint> GetAllKnowledgePointsDictionary()
        {
            // Keys are knowledge point IDs, and Dictionary.Add throws on a repeated ID, so this
            // relies on the IDs being unique.
            var res = GetAllKnowledgePoints();
            var dic = new Dictionary<int, KnowledgePoint>();
            foreach (var item in res)
            {
                dic.Add(item.ID, item);
            }
            return dic;
        }
        /// <summary>
        /// 获取所有题目
        /// </summary>
        /// <returns></returns>
        public static List<Question> GetAllQuestions()
        {
            DBConnection dBConnection = new DBConnection();
            // Columns are aliased with a q prefix and read below by those aliases, so a renamed
            // column must change in both places.
            string sql = "select q.id as qid,q.body as qbody,q.questiontype as qtype,q.importance as qimportance,q.isopenxmlenabled as qisopenxmlenabled,q.difficulty as qdifficulty,q.createdate as qcreatedate,q.lastusedate as qlastusedate,q.usefrequency as qusefrequency,q.isenabled as qisenabled, q.summary as qsummary from questionbody as q";
            var datas = dBConnection.SelectToList(sql);
            if (datas != null)
            {
                List<Question> allquestions = new List<Question>();
                foreach (var data in datas)
                {
                    Question question = new Question();
                    question.CreateDate = Convert.ToDateTime(data["qcreatedate"]);
                    question.SetID(Convert.ToInt32(data["qid"]));
                    question.LastUsed = Convert.ToDateTime(data["qlastusedate"]);
                    // The body can come back either as a byte array or as text. Bytes are decoded
                    // as UTF-16 with Encoding.Unicode, and anything else goes through
                    // Convert.ToString.
                    if (data["qbody"].GetType() == typeof(byte[]))
                    {
                        question.QuestionBody = Encoding.Unicode.GetString((byte[])data["qbody"]);
                    }
                    else
                    {
                        question.QuestionBody = Convert.ToString(data["qbody"]);
                    }
                    question.QuestionType = Convert.ToString(data["qtype"]);
                    question.StartDifficulty = Convert.ToDouble(data["qdifficulty"]);
                    question.UseFrequency = Convert.ToInt32(data["qusefrequency"]);
                    question.IsEnabled = Convert.ToBoolean(data["qisenabled"]);
                    question.IsOpenXMLEnabled = Convert.ToBoolean(data["qisopenxmlenabled"]);
                    question.Summary = Convert.ToString(data["qsummary"]);
                    //获取答案
                    sql = string.Format("select a.body as abody,trueorfalse,a.id as aid from answer as a where questionid={0}", question.ID.ToString());
                    var datass = dBConnection.SelectToList(sql);
                    if (datass != null)
                    {
                        foreach (var dataa in datass)
                        {
                            var data1 = dataa;
                            // trueorfalse splits the shared answer rows back into TrueAnswers and
                            // ErrorAnswers, reversing what AddQuestion wrote.
                            if (Convert.ToBoolean(data1["trueorfalse"]))
                            {
                                question.TrueAnswers.Add(Convert.ToString(data1["abody"]));
                            }
                            else
                            {
                                question.ErrorAnswers.Add(Convert.ToString(data1["abody"]));
                            }
                        }
                    }
                    //获取知识点关联
                    sql = string.Format("select * from question_knowledgepoint where questionid={0}", question.ID);
                    // The using block disposes the table returned by Select once its link rows are
                    // read. A null or empty result adds no knowledge points.
                    using (var data1 = dBConnection.Select(sql))
                    {
                        if (data1 != null && data1.Rows != null && data1.Rows.Count > 0)
                        {
                            foreach (System.Data.DataRow r in data1.Rows)
                            {
                                // Only the ID is set on these knowledge points.
                                // Helper.InitialKnowledgePointInQuestions later replaces each one
                                // with the full object from GetAllKnowledgePoints.
                                KnowledgePoint knowledgePoint = new KnowledgePoint();
                                knowledgePoint.SetID(Convert.ToInt32(r["knowledgepointid"]));
                                question.KnowledgePoints.Add(knowledgePoint);
                            }
                        }
                    }
                    // Select opened a transaction on its own connection: end it.
                    dBConnection.CommitTransaction();
                    //获取历史记录
                    sql = string.Format("select * from historymessage where belongsto='题目' and belongstoid={0}", question.ID);
                    // Only rows tagged '题目' belong to questions, because the same belongstoid can
                    // also appear under '知识点' for a knowledge point with that ID.
                    var datas2 = dBConnection.SelectToList(sql);
                    if (datas2 != null)
                    {
                        foreach (var datah in datas2)
                        {
                            var dataa = datah;
                            HistoryMessage historyMessage = new HistoryMessage();
                            historyMessage.ErrorRate = Convert.ToInt32(dataa["errorrate"]);
                            historyMessage.RecordDate = Convert.ToDateTime(dataa["recorddate"]);
                            question.HistoryMessages.Add(historyMessage);
                        }
                    }

                    allquestions.Add(question);
                }
                return allquestions;
            }
            else
                return null;
        }

        public static Dictionary<int, Question> GetAllQuestionsDictionary()
        {
            // Built the same way as GetAllKnowledgePointsDictionary, so a repeated question ID
            // throws.
            var res = GetAllQuestions();
            var dic = new Dictionary<int, Question>();
            foreach (var item in res)
            {
                dic.Add(item.ID, item);
            }
            return dic;
        }

        /// <summary>
        /// 使得某题目被采用
        /// </summary>
        /// <param name="question"></param>
        /// <returns></returns>
        public static bool UseQuestion(Question question)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();
            valueDictionary.Add("lastusedate", DateTime.Now);
            // The in-memory UseFrequency goes up by 1 and is written, not an increment done in the
            // database. For example, a loaded value of 4 writes 5, whatever the row holds at that
            // moment.
            valueDictionary.Add("usefrequency", ++question.UseFrequency);
            Dictionary<string, object> conditionDictionary = new Dictionary<string, object>();
            conditionDictionary.Add("id", question.ID);
            bool flag = dBConnection.Update(valueDictionary, conditionDictionary, "questionbody");

            // Each linked knowledge point also has its own UseFrequency plus one written. These
            // objects should therefore carry loaded counts, such as the full objects set in by
            // Helper.InitialKnowledgePointInQuestions, rather than ID-only ones from
            // GetAllQuestions.
            foreach (var knowledgePoint in question.KnowledgePoints)
            {
                // Both dictionaries are cleared and refilled for each knowledge point, so each
                // Update carries only that point's count and id.
                valueDictionary.Clear();
                valueDictionary.Add("usefrequency", ++knowledgePoint.UseFrequency);
                conditionDictionary.Clear();
                conditionDictionary.Add("id", knowledgePoint.ID);
                dBConnection.Update(valueDictionary, conditionDictionary, "knowledgepoint");
            }
            dBConnection.CommitTransaction();
            // Only the question's Update result is returned; the knowledge-point updates do not
            // affect it.
            return flag;
        }
        /// <summary>
        /// 添加一张试卷
        /// </summary>
        /// <param name="paper"></param>
        /// <returns></returns>
        public static int AddPaper(Paper paper)
        {
            DBConnection dBConnection = new DBConnection();
            // paperid stays 0 until the insert succeeds, and the failure path returns -1, not this
            // value.
            int paperid = 0;
            Dictionary<string, object> value = new Dictionary<string, object>();
            value.Add("testdate", paper.TestDate);
            value.Add("introduction", paper.Introduction);
            value.Add("difficulty", paper.Difficulty);
            value.Add("isenabled", paper.IsEnabled);
            // The paper row must be inserted first because its identity becomes the paperid of
            // every paper_question row.
            if (dBConnection.Insert(value, "paper"))
            {
                paperid = dBConnection.GetIdentity();
                foreach (var question in paper.Questions)
                {
                    // value is reused for each link row and cleared first, so a link row never
                    // carries the paper's own columns.
                    value.Clear();
                    value.Add("paperid", paperid);
                    value.Add("questionid", question.ID);
                    // Usage is counted only when that question's link row was inserted.
                    // lastusedate and usefrequency then change as in UseQuestion, on this same
                    // connection, and so do the counts of the question's knowledge points.
                    if (dBConnection.Insert(value, "paper_question"))
                    {
                        //这个时候更新使用次数
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("lastusedate", DateTime.Now);
                        dic.Add("usefrequency", ++question.UseFrequency);
                        Dictionary<string, object> condition = new Dictionary<string, object>();
                        condition.Add("id", question.ID);
                        bool flag = dBConnection.Update(dic, condition, "questionbody");

                        foreach (var knowledgePoint in question.KnowledgePoints)
                        {
                            dic.Clear();
                            dic.Add("usefrequency", ++knowledgePoint.UseFrequency);
                            condition.Clear();
                            condition.Add("id", knowledgePoint.ID);
                            dBConnection.Update(dic, condition, "knowledgepoint");
                        }
                    }
                }
                // One commit covers the paper, its link rows and all the usage updates.
                dBConnection.CommitTransaction();
                return paperid;
            }
            else
                return -1;            
        }
        /// <summary>
        /// 用来获取所有的试卷
        /// </summary>
        /// <returns></returns>
        public static List<Paper> GetAllPapers()
        {           
            DBConnection dBConnection = new DBConnection();
            string sql = "select * from paper";
            var datas = dBConnection.SelectToList(sql);
            if (datas != null)
            {
                List<Paper> allpapers = new List<Paper>();
                foreach (var data in datas)
                {
                    Paper paper = new Paper();
                    // SetID is used because the database identity is the paper's key, and
                    // GetAllPapersDictionary later uses it as the dictionary key.
                    paper.SetID(Convert.ToInt32(data["id"]));

                    paper.IsEnabled = Convert.ToBoolean(data["isenabled"]);
                    paper.Introduction = Convert.ToString(data["introduction"]);
                    paper.LastModifyDate = Convert.ToDateTime(data["lastmodifydate"]);
                    paper.TestDate = Convert.ToDateTime(data["testdate"]);
                    paper.Difficulty = Convert.ToDouble(data["difficulty"]);

                    //获取试卷
                    sql = string.Format("select * from paper_question where paperid={0}", paper.ID);
                    var datas2 = dBConnection.SelectToList(sql);
                    if (datas2 != null)
                    {
                        foreach (var dataa in datas2)
                        {
                            var data1 = dataa;
                            // Each linked question holds only its ID. Helper.FillQuestions swaps
                            // these for the full questions from GetAllQuestions.
                            Question question = new Question();
                            question.SetID(Convert.ToInt32(data1["questionid"]));
                            paper.Questions.Add(question);
                        }
                    }
                    allpapers.Add(paper);
                }
                return allpapers;
            }
            else
                return null;
        }

        public static Dictionary<int, Paper> GetAllPapersDictionary()
        {
            // Keyed by paper ID, and Dictionary.Add throws on a repeated ID.
            var lst = GetAllPapers();
            Dictionary<int, Paper> papersDic = new Dictionary<int, Paper>();
            foreach (var paper in lst)
            {
                papersDic.Add(paper.ID, paper);
            }
            return papersDic;
        }


        /// <summary>
        /// 设置试卷是否通用
        /// </summary>
        /// <param name="paper"></param>
        /// <param name="isenabled"></param>
        /// <returns></returns>
        static bool SetPaperEnabled(Paper paper, bool isenabled)
        {
            DBConnection dBConnection = new DBConnection();
            Dictionary<string, object> valueDictionary = new Dictionary<string, object>();
            valueDictionary.Add("isenabled", isenabled);
            Dictionary<string, object> conditionDictionary = new Dictionary<string, object>();
            conditionDictionary.Add("id", paper.ID);
            // Same soft-delete pattern as the other Set methods, applied to the paper table.
            bool flag = dBConnection.Update(valueDictionary, conditionDictionary, "paper");
            dBConnection.CommitTransaction();
            return flag;
        }
        /// <summary>
        /// 删除试卷
        /// </summary>
        /// <param name="paper"></param>
        /// <returns></returns>
        public static bool DeletePaper(Paper paper)
        {
            return SetPaperEnabled(paper, false);
        }

        /// <summary>
        /// Sets isenabled back to true, reversing DeletePaper.
        /// </summary>
        public static bool RecoverPaper(Paper paper)
        {
            return SetPaperEnabled(paper, true);
        }
    }
}
