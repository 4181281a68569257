/*
 * Holds one knowledge point (its body text, importance, difficulty, creation date, enabled flag,
 * use count and XML flag) and exposes it to search through ISearchable. Summary and SearchTag both
 * return the body, and Date returns the creation date. A second serializable class holds one
 * history record: an integer error rate with its record date. Both classes offer a static shallow
 * copy built on MemberwiseClone. The knowledge point's ID changes only through SetID.
 */
using System;

namespace intelliPaper.Model
{
    /// <summary>
    /// 知识点对象
    /// </summary>
    [Serializable]
    public class KnowledgePoint : ISearchable,IComparable<KnowledgePoint>
    {
        //用于记录其数据库ID的字段
        int _ID;

        /// <summary>
        /// 数据库60000的限制导致对知识点搜索效率极低，为此更改为仅定义数字作为搜索结果。
        /// </summary>
        private int _numericSummary;

        /// <summary>
        /// Stored on its own; nothing in this class derives it from the body or other fields, so
        /// the caller must set it.
        /// </summary>
        public int NumericSummary
        {
            get { return _numericSummary; }
            set { _numericSummary = value; }
        }

        /// <summary>
        /// 检查是否和另外的知识点相等
        /// </summary>
        /// <param name="compared"></param>
        public int CompareTo(KnowledgePoint compared)
        {
            // Returns only 0 or -1, so it serves as an equality test rather than an ordering. Any
            // difference in body, importance or difficulty gives -1; ID, dates, flags and use
            // count are ignored, and a null argument throws.
            if (this.KnowledgePointBody != compared.KnowledgePointBody) return -1;
            if (this.Importance != compared.Importance) return -1;
            if (this.KnowledgeDifficulty != compared.KnowledgeDifficulty) return -1;
            return 0;
        }
        /// <summary>
        /// 创建一个浅拷贝，拷贝原来的对象以求生成一个新对象
        /// </summary>
        /// <param name="k">原对象</param>
        /// <returns></returns>
        public static KnowledgePoint CreateShallowCopy(KnowledgePoint k)
        {
            // MemberwiseClone copies each field. The string body is shared, which does no harm
            // because strings are immutable, and every other field is a value type.
            return (KnowledgePoint)k.MemberwiseClone();
        }

        public string SearchTag
        {
            get { return this.Summary; }
        }

        public string Summary
        {
            get { return KnowledgePointBody; }
        }

        public string Title
        {
            // Importance 3 gives "重要程度： 3"; the number is formatted with the current culture.
            get { return "重要程度： " + Importance.ToString(); }
        }

        public int ID
        {
            get
            {
                return _ID;
            }
            // Assignments through this setter are discarded, so anything writing ID leaves _ID
            // unchanged; SetID is the only way to change it.
            set
            {
            }
        }

        public void SetID(int id)
        {
            _ID = id;
        }

        public DateTime Date
        {
            get { return this.CreateDate; }
        }

        #region 属性
        #region 描述与Access属性匹配
        /// <summary>
        /// 知识点的主体
        /// </summary>
        private string _knowledgePointBody;

        public string KnowledgePointBody
        {
            get { return _knowledgePointBody; }
            set { _knowledgePointBody = value; }
        }
        /// <summary>
        /// 知识点的重要程度
        /// </summary>
        private double _importance;

        public double Importance
        {
            get { return _importance; }
            set { _importance = value; }
        }

        /// <summary>
        /// 知识点的难度
        /// </summary>
        private double _knowledgeDifficulty;

        public double KnowledgeDifficulty
        {
            get { return _knowledgeDifficulty; }
            set { _knowledgeDifficulty = value; }
        }

        /// <summary>
        /// 创建该知识点的日期
        /// </summary>
        private DateTime _createDate;

        public DateTime CreateDate
        {
            get { return _createDate; }
            set { _createDate = value; }
        }

        /// <summary>
        /// 知识点是否启用
        /// </summary>
        private bool _IsEnabled;

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { _IsEnabled = value; }
        }

        /// <summary>
        /// 知识点已经被使用的次数
        /// </summary>
        private int _useFrequency;

        public int UseFrequency
        {
            get { return _useFrequency; }
            set { _useFrequency = value; }
        }

        /// <summary>
        /// “该知识点打开了扩展XML内容吗”
        /// </summary>
        private bool _openXMLEnabled;

        public bool IsOpenXMLEnabled
        {
            get { return _openXMLEnabled; }
            set { _openXMLEnabled = value; }
        }



        /// <summary>
        /// 方便的toString方法
        /// </summary>
        public override string ToString()
        {
            // Placeholders are numbered by argument position, so {5} picks KnowledgePointBody, the
            // sixth argument, even though it is printed second.
            return string.Format("知识点信息:\nID:{0}\n内容:{5}\n难度:{1}\n重要性:{2}\n建立日期:{3}\n启用:{4}",
                this.ID, this.KnowledgeDifficulty, this.Importance, this.CreateDate, this.IsEnabled, this.KnowledgePointBody);
        }
        #endregion
        #endregion
    }


    #region 免注释！
    /// <summary>
    /// 历史记录
    /// </summary>
    [Serializable]
    public class HistoryMessage
    {
        /// <summary>
        /// 错误率
        /// </summary>
        private int _errorRate;

        public int ErrorRate
        {
            get { return _errorRate; }
            set { _errorRate = value; }
        }
        /// <summary>
        /// 建立时间
        /// </summary>
        private DateTime _recordDate;

        public DateTime RecordDate
        {
            get { return _recordDate; }
            set { _recordDate = value; }
        }

        public override string ToString()
        {
            // ErrorRate 12 prints as the date followed by ",12%错误"; the stored integer is shown
            // directly as a percentage.
            return string.Format("{0},{1}%错误",RecordDate,ErrorRate);
        }

        /// <summary>
        ///创建一个历史记录的浅拷贝 
        /// </summary>
        /// <param name="h"></param>
        /// <returns></returns>
        public static HistoryMessage CreateShallowCopy(HistoryMessage h)
        {
            // All fields are value types, so the copy is fully independent of the original.
            return (HistoryMessage)h.MemberwiseClone();
        }
    }
    #endregion
}
