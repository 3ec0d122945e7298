using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.FullTextSearch.ServiceHelper;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Util;

namespace Kingdee.BOS.FullTextSearch.Core
{
    /// <summary>The search types of one context, which reading a text against them needs.</summary>
    internal class SearchTypeList : List<SearchType>
    {
        public SearchTypeList(Context ctx) { Context = ctx; }
        public Context Context { get; }
    }

    public class SearchTypeManager
    {
        /// <summary>All, Menu, CommonBill, then one type per enabled configuration: its object's form id and name.</summary>
        public List<SearchType> GetSearchType(IDynamicFormView view)
        {
            var list = new SearchTypeList(view.Context)
            {
                new SearchType { Id = SearchTypeEnum.All.ToString(), Caption = "全部" },
                new SearchType { Id = SearchTypeEnum.Menu.ToString(), Caption = "菜单" },
                new SearchType { Id = SearchTypeEnum.CommonBill.ToString(), Caption = "单据" }
            };
            list.AddRange(GetEnabledConfigs(view.Context).Select(cfg => new SearchType
            {
                Id = ObjectUtils.GetString(cfg["ObjectTypeId_Id"]),
                Caption = ObjectUtils.GetString((cfg["ObjectTypeId"] as DynamicObject)?["Name"])
            }));
            return list;
        }

        public static IEnumerable<DynamicObject> GetEnabledConfigs(Context ctx) =>
            ESEntityConfigServiceHelper.GetAllEsEntitySearchCfg(ctx).Where(cfg => Convert.ToBoolean(cfg["IsEnable"]));

        /// <summary>Whether a type is one of the three that are not a configured object.</summary>
        public static bool IsBuiltIn(string type) =>
            StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.All.ToString()) || StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.Menu.ToString())
            || StringUtils.EqualsIgnoreCase(type, SearchTypeEnum.CommonBill.ToString());
    }
}
