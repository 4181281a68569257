/*
 * Holds one question with its answer lists, starting difficulty, possibility, use count, knowledge
 * points and history, and exposes search text and a title through ISearchable. CompareTo acts as a
 * content-equality test rather than an ordering. CreateShallowCopy duplicates a question while
 * sharing its lists. The ID changes only through SetID, because the property setter discards
 * assignments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace intelliPaper.Model
{
    [Serializable]
    public class Question : ISearchable,IComparable<Question>
    {

        private int _ID;

        /// <summary>
        /// 数值型汇总 用于统计分析
        /// </summary>
        public int NumericSummary { get; set; }
        /// <summary>
        /// Returns 0 when body, type, possibility, starting difficulty, both answer lists and the
        /// knowledge points all match, otherwise -1. It never returns a positive value, so it tests
        /// equality rather than ordering. ID, summary, dates, use count and the enabled flags are
        /// not compared, and the doubles are compared exactly.
        /// </summary>
        public int CompareTo(Question compared)
        {
            if (compared.QuestionBody != this.QuestionBody)
                return -1;
            if (compared.QuestionType != this.QuestionType)
                return -1;
            if (compared.Possiblity != this.Possiblity)
                return -1;
            if (compared.StartDifficulty != this.StartDifficulty)
                return -1;
            if (!DB.Helper.StringCollectionEqual(compared.TrueAnswers, this.TrueAnswers) || !DB.Helper.StringCollectionEqual(compared.ErrorAnswers, this.ErrorAnswers))
                return -1;
            // The counts must match, and then each point here needs some point there that compares
            // equal. For example, {A, B} against {B, A} gives 0.
            if (KnowledgePoints.Count != compared.KnowledgePoints.Count)
                return -1;
            foreach (KnowledgePoint kp in KnowledgePoints)
            {
                if (!compared.KnowledgePoints.Exists(k => k.CompareTo(kp) == 0))
                    return -1;
            }
            return 0;
        }
        /// <summary>
        /// Every list starts empty, so ToString and CompareTo can enumerate them on a new question.
        /// </summary>
        public Question()
        {
            this.ErrorAnswers = new List<string>();
            this.TrueAnswers = new List<string>();
            this.KnowledgePoints = new List<KnowledgePoint>();
            this.HistoryMessages = new List<HistoryMessage>();
        }
        /// <summary>
        /// 此问题的缩略文本 用于显示
        /// </summary>
        private string _Summary;
        public string Summary { get { return _Summary; } set { _Summary = value; } }
        #region ISearchable 成员

        public string SearchTag
        {
            // Joins the parts with no separator. Summary "abc", type "choice" and difficulty 0.5
            // give "abcchoice0.5", with the number formatted in the current culture.
            get { return this.Summary + this.QuestionType+this.StartDifficulty; }
        }

        public string Title
        {
            get { return this.QuestionType; }
        }

        #endregion
        //问题的类型
        private string _QuestionType;
        public string QuestionType { get { return _QuestionType; } set { _QuestionType = value; } }

        //问题的主题信息
        private string _QuestionBody;
        public string QuestionBody { get { return _QuestionBody; } set { _QuestionBody = value; } }

        //问题的错误选项
        private List<string> _ErrorAnswers;
        public List<string> ErrorAnswers { get { return _ErrorAnswers; } set { _ErrorAnswers = value; } }

        //问题的正确选项
        private List<string> _TrueAnswers;
        public List<string> TrueAnswers { get { return _TrueAnswers; } set { _TrueAnswers = value; } }

        //问题的开始难度
        private double _StartDifficulty;
        public double StartDifficulty { get { return _StartDifficulty; } set { _StartDifficulty = value; } }

        //问题的使用次数
        private int _UseFrequency;
        public int UseFrequency { get { return _UseFrequency; } set { _UseFrequency = value; } }

        //问题包含的知识点
        private List<KnowledgePoint> _KnowledgePoints;
        public List<KnowledgePoint> KnowledgePoints { get { return _KnowledgePoints; } set { _KnowledgePoints = value; } }

        //历史信息
        private List<HistoryMessage> _HistoryMessages;
        public List<HistoryMessage> HistoryMessages { get { return _HistoryMessages; } set { _HistoryMessages = value; } }

        //出现频率
        private double _Possiblity;
        public double Possiblity { get { return _Possiblity; } set { _Possiblity = value; } }

        //初始创建日期
        public DateTime Date { get { return CreateDate; } }
        /// <summary>
        /// 题目唯一ID
        /// 不保证自动生成问题时ID的唯一性
        /// 由外部（题库）来保证ID唯一
        /// </summary>
        public int ID
        {
            get { return _ID; }
            // Assignments are discarded, so initializers or property-by-property copying leave the
            // ID unchanged; SetID is the only way to change it.
            set { }
        }
        /// <summary>
        /// 由题库调用的ID设置函数
        /// </summary>
        /// <param name="id"></param>
        public void SetID(int id)
        {
            _ID = id;
        }

        /// <summary>
        /// 最后一次被使用的时间
        /// </summary>
        private DateTime _LastUsed;
        public DateTime LastUsed { get { return _LastUsed; } set { _LastUsed = value; } }
        private DateTime _CreateDate;
        public DateTime CreateDate { get { return _CreateDate; } set { _CreateDate = value; } }

        /// <summary>
        /// 此问题是否可用
        /// </summary>
        private bool _IsEnabled;
        public bool IsEnabled { get { return _IsEnabled; } set { _IsEnabled = value; } }
        /// <summary>
        /// 不再强制题目和文档一一对应，而是可选：手动关闭、图片超宽等原因可以使得增长强制伸展而超窄可能不可能
        /// </summary>
        private bool _IsOpenXMLEnabled;
        public bool IsOpenXMLEnabled { get { return _IsOpenXMLEnabled; } set { _IsOpenXMLEnabled = value; } }
        /// <summary>
        /// 创建此问题的浅拷贝
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        public static Question CreateShallowCopy(Question q)
        {

            // MemberwiseClone copies field references, so the copy shares the answer,
            // knowledge-point and history lists with q. Adding to a list through one question
            // shows up in the other.
            return (Question)q.MemberwiseClone();
        }

        /// <summary>
        /// 输出此问题的全部信息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Each history message is written through its own ToString and followed by a newline.
            foreach (HistoryMessage hm in this.HistoryMessages)
            {
                sb.Append(hm);
                sb.Append("\n");
            }
            // Summary fills the first slot, while type, answers and difficulty are left out of the
            // text.
            return string.Format("问题信息:\n题干:{0}\nID:{1}\n创建日期:{2}\n最后使用日期:{3}\n可能性:{4}\n历史消息:{5}", Summary, ID, CreateDate, LastUsed, Possiblity, sb.ToString());
        }
    }
}
