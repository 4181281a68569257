/*
 * Works only on in-memory model lists. It compares string collections as multisets and replaces
 * the ID-only linked objects that Dao's loaders return with full objects taken from complete
 * lists. Load both lists before calling a fill method; for example, call GetAllKnowledgePoints and
 * GetAllQuestions before InitialKnowledgePointInQuestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using intelliPaper.Model;

namespace intelliPaper.DB
{
    /// <summary>
    /// 帮助数据库访问的一些方法
    /// </summary>
    public static class Helper
    {
        
        /// <summary>
        /// 用来比较两个string集合中的元素是否相同
        /// </summary>
        /// <param name="collection"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool StringCollectionEqual(IEnumerable<string> collection, IEnumerable<string> other)
        {
            // Counts are compared first, then how often each item stands in both, so {a,a,b}
            // and {a,b,b} differ.
            if (collection.Count() != other.Count())
                return false;
            // Order is ignored, so {a,b} and {b,a} are equal. Each item is counted in both
            // collections, which makes the check quadratic in the length.
            foreach (var item in collection)
            {
                if (collection.Count(i => i == item) != other.Count(i => i == item))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// 把题目中关联的知识点填充
        /// </summary>
        /// <param name="allqs"></param>
        /// <param name="allkps"></param>
        public static void InitialKnowledgePointInQuestions(List<KnowledgePoint> allkps, ref List<Question> allqs)
        {
            // A repeated ID in allkps throws in Dictionary.Add, and a linked ID missing from
            // allkps throws KeyNotFoundException at the lookup below.
            Dictionary<int, KnowledgePoint> dic = new Dictionary<int, KnowledgePoint>();
            foreach (var item in allkps)
            {
                dic.Add(item.ID, item);
            }
            for (int i = 0; i < allqs.Count; i++)
            {
                for (int j = 0; j < allqs[i].KnowledgePoints.Count; j++)
                {
                    // Slots are replaced in place, so questions linking the same ID end up sharing
                    // one KnowledgePoint instance.
                    allqs[i].KnowledgePoints[j] = dic[allqs[i].KnowledgePoints[j].ID];
                }
            }
        }

        public static void FillQuestions(List<Question> allquestions, ref List<Question> targetquestions)
        {
            for (int i = 0; i < targetquestions.Count; i++)
            {
                int id = targetquestions[i].ID;
                // List.Find returns null when no question has that ID, so a missing ID leaves null
                // in the slot instead of throwing.
                targetquestions[i] = allquestions.Find(q1 => q1.ID == id);
            }
        }
        public static void FillKnowledgePoints(List<KnowledgePoint> allknowledgepoints, ref List<KnowledgePoint> targetknowledgepoints)
        {
            for (int i = 0; i < targetknowledgepoints.Count; i++)
            {
                int id = targetknowledgepoints[i].ID;
                // Works like FillQuestions: a linear search per slot, leaving null when nothing
                // matches.
                targetknowledgepoints[i] = allknowledgepoints.Find(k=>k.ID==id);
            }
        }
    }
}
