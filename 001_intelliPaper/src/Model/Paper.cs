/*
 * Represents an exam paper holding lists of questions and knowledge points, along with a
 * description, test date, last-modified date, difficulty and enabled flag. Through ISearchable,
 * the description serves as summary and tag, and the test date serves as title and date. The
 * constructor starts both lists empty. CompareTo checks scalar fields and then matches the
 * question lists as multisets, while ToString prints question and knowledge point IDs for later
 * lookup. CreateShallowCopy shares the lists with the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace intelliPaper.Model
{
    /// <summary>
    /// 试卷
    /// </summary>
    public class Paper : ISearchable, IComparable<Paper>
    {
        /// <summary>
        /// 用于记录其内部ID值的成员
        /// </summary>

        int _ID;

        /// <summary>
        /// 数据库60000的限制导致对试卷搜索效率极低，为此更改为仅定义数字作为搜索结果。
        /// </summary>
        private int _numericSummary;

        /// <summary>
        /// Set by the caller; no code here derives it from the questions or description.
        /// </summary>
        public int NumericSummary
        {
            get { return _numericSummary; }
            set { _numericSummary = value; }
        }

        public string SearchTag
        {
            get { return this.Summary; }
        }

        public int ID
        {
            get
            {
                return _ID;
            }
            // Writes through this setter are ignored; _ID changes only through SetID.
            set
            {
            }
        }

        public void SetID(int id)
        {
            _ID = id;
        }

        /// <summary>
        /// 检查是否相等
        /// </summary>
        /// <param name="compared"></param>
        public int CompareTo(Paper compared)
        {
            // Returns only 0 or -1, making this an equality test rather than an ordering.
            // KnowledgePoints, LastModifyDate and IsEnabled take no part, and a null argument or
            // null Questions list throws.
            if (compared.Difficulty != this.Difficulty) return -1;
            if (compared.Introduction != this.Introduction) return -1;
            if (compared.TestDate != this.TestDate) return -1;
            // Equal counts, then each question standing as often in both lists, by Question's own
            // CompareTo: [a, a] and [a, b] differ.
            if (compared.Questions.Count != this.Questions.Count) return -1;
            foreach (Question q in this.Questions)
            {
                // Each question is counted in both lists, so the work grows with the square of the
                // list length. Because the totals already match, checking only this list's items
                // also catches extras in the other. With [a, a, a] against [a, a, b], the counts
                // of a are 3 and 2, so -1 is returned.
                if (compared.Questions.Count(c => c.CompareTo(q) == 0) != this.Questions.Count(c => c.CompareTo(q) == 0)) return -1;
            }
            return 0;
        }

        public DateTime Date
        {
            get { return TestDate; }
        }

        #region 构造函数
        public Paper()
        {
            // Both lists start empty so a new paper can be filled with Add and then printed or
            // compared without null checks; the setters can still replace them with null.
            this.Questions = new List<Question>();
            this.KnowledgePoints = new List<KnowledgePoint>();
        }
        #endregion


        #region 属性
        #region 描述Access数据库属性，在Access中的数据类型暂时以引号表现在注释中，最顶层的描述为字段信息。

        /// <summary>
        /// 这张卷子包含的所有问题
        /// </summary>
        private List<Question> _questions;
        public List<Question> Questions
        {
            get { return _questions; }
            set { _questions = value; }
        }
        /// <summary>
        /// 这张卷子包含的所有知识点
        /// </summary>
        private List<KnowledgePoint> _knowledgePoints;
        public List<KnowledgePoint> KnowledgePoints
        {
            get { return _knowledgePoints; }
            set { _knowledgePoints = value; }
        }
        /// <summary>
        /// 卷子的描述
        /// </summary>
        private string _introduction;

        public string Introduction
        {
            get { return _introduction; }
            set { _introduction = value; }
        }
        /// <summary>
        /// 卷子的考试日期
        /// </summary>
        private DateTime _testDate;

        public DateTime TestDate
        {
            get { return _testDate; }
            set { _testDate = value; }
        }
        /// <summary>
        /// 卷子的上次修改日期
        /// </summary>
        private DateTime _lastModifyDate;

        public DateTime LastModifyDate
        {
            get { return _lastModifyDate; }
            set { _lastModifyDate = value; }
        }
        /// <summary>
        /// 卷子的难度
        /// </summary>
        private double _difficulty;

        public double Difficulty
        {
            get { return _difficulty; }
            set { _difficulty = value; }
        }
        /// <summary>
        /// 表示卷子是否启用（停用的话不供各种算法使用）
        /// </summary>
        private bool _isEnabled;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }
        #endregion


        /// <summary>
        /// 直接有点丑…… 不过基本能用……
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append( "这份考卷的信息如下：\n");
            sb.Append( this.Introduction + "\n");
            // ToShortDateString follows the current culture, so printed dates differ between
            // machines with different regional settings.
            sb.Append("最后一次更改于： " +this.LastModifyDate.ToShortDateString() + "\n");
            sb.Append( "考试时间为： " + this.TestDate.ToShortDateString() + "\n");
            sb.Append( "难度约为： " + this.Difficulty.ToString() + "\n" );
            sb.Append( "题目序号为（请按照序号稍后进行查找）： ");
            foreach (Question q in this.Questions)
            {
                // Every ID is followed by a space, so IDs 3 and 7 print as "3 7 ", and an empty
                // list leaves only the label.
                sb.Append(q.ID + " ");
            }
            sb.Append("\n知识点序号为（请按照序号稍后进行查找）： ");
            foreach (KnowledgePoint p in this.KnowledgePoints)
            {
                sb.Append(p.ID + " ");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 按当前对象浅拷贝一个对象
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public static Paper CreateShallowCopy(Paper p)
        {
            // The copy shares the same Questions and KnowledgePoints list objects, so adding or
            // removing items through either paper changes both.
            return (Paper)p.MemberwiseClone();
        }

        public string Summary
        {
            get { return this.Introduction; }
        }

        public string Title
        {
            // Only the date part of TestDate appears, in the current culture's short format.
            get { return this.TestDate.ToShortDateString(); }
        }
    }
    #endregion
}
