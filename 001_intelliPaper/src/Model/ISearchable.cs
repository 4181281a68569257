/*
 * Declares the read-only text, title, tag, number and date members that searchable objects expose.
 */
using System;

namespace intelliPaper.Model
{
    /// <summary>
    /// 可供搜索接口的搜索对象
    /// </summary>
    public interface ISearchable
    {
        string Summary { get; }
        string Title { get; }
        string SearchTag { get; }
        int NumericSummary { get; }
        DateTime Date { get; }
    }

}
