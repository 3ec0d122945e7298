using System.Collections.Generic;

namespace Kingdee.BOS.FullTextSearch.Model
{
    /// <summary>The search types of the search box; a configured object's type is its form id.</summary>
    public enum SearchTypeEnum { All, Menu, CommonBill, SmartResult, Help }

    /// <summary>The areas of a search result, in the order the result panel shows them.</summary>
    public enum SearchResultAreaEnum { Header, Menu, CommonBill, SmartResult, Help }

    /// <summary>The actions of the result panel, the result list and its pages.</summary>
    public enum SearchActionEnum { ShowSearchResult, FormGo, AddToUsualFun, UpdateTreeViewData, ShowMenuList, ShowBillList, ShowHelpList }

    public class SearchType
    {
        public string Id { get; set; }
        public string Caption { get; set; }
    }

    public class SearchRequest
    {
        public string Type { get; set; }
        public string BillFormId { get; set; }
        public string Text { get; set; }
    }

    public class SearchResponse
    {
        public string Key { get; set; }
        public object Data { get; set; }
    }

    public class SearchResultItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int Count { get; set; }
        public object Action { get; set; }
    }

    public class SearchAction
    {
        public string Key { get; set; }
        public object Args { get; set; }
    }

    /// <summary>One condition of a smart search, over a field key of the object.</summary>
    public class NLUCondition
    {
        public string FieldKey { get; set; }
        public string Operator { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Where a text leads: the search type it names, with its conditions.</summary>
    public class NLURoute
    {
        public string Text { get; set; }
        public string SearchType { get; set; }
        public string Caption { get; set; }
        public List<NLUCondition> Conditions { get; set; } = new List<NLUCondition>();
    }

    public class EntityFieldMeta
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string EntityKey { get; set; }
    }

    public class EntityMeta
    {
        public string FormId { get; set; }
        public string Name { get; set; }
        public List<EntityFieldMeta> Fields { get; set; } = new List<EntityFieldMeta>();
    }
}
