/*
 * Shows AI search results as a tree whose nodes run search actions when clicked. On initialization
 * it reads the "args" open parameter and runs an UpdateTreeViewData action against the parent
 * view, keeping the returned responses. GetTreeViewData turns those responses into a title label
 * and one node per result item, and records each item under its node id. TreeNodeClick and the
 * "AIRefreshRecordCount" event look items up in that record, so they only act once the tree has
 * been built.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
	[HotUpdate]
	public class AISearchResultListPlugIn : AbstractDynamicFormPlugIn
	{
		/// <summary>
		/// Null or empty makes GetTreeViewData show a single help node instead of results.
		/// </summary>
		private List<SearchResponse> _resp;
		/// <summary>
		/// Starts empty, so a refresh event that arrives before any click finds no item unless some
		/// item's Id is empty.
		/// </summary>
		private string _curSelectedNodeId = string.Empty;
		private Dictionary<string, SearchResultItem> _dctSearchResultItem;
		public override void OnInitialize(InitializeEventArgs e)
		{
			base.OnInitialize(e);
			// Node ids are matched regardless of case, and a later item with the same id replaces
			// the earlier one.
			_dctSearchResultItem = new Dictionary<string, SearchResultItem>(StringComparer.OrdinalIgnoreCase);
			InitArgs();
		}

		private void InitArgs()
		{
			DynamicFormOpenParameter openParam = View.OpenParameter;
			object args = openParam.GetCustomParameter("args");
			// Runs against the parent view rather than this one; a result that is not a
			// List<SearchResponse> becomes null, which the tree treats as no results.
			_resp = SearchActionExecutor.Execute(View.ParentFormView, SearchActionEnum.UpdateTreeViewData, Convert.ToString(args)) as List<SearchResponse>;
		}

		private void DoAction(SearchActionEnum action, string eventArgs)
		{
			SearchActionExecutor.Execute(View, action, eventArgs);
		}

		public override List<TreeNode> GetTreeViewData(TreeNodeArgs e)
		{
			List<TreeNode> treeViewData = new List<TreeNode>();
			e.Cancel = true;
			if (_resp == null || _resp.Count == 0)
			{
				TreeNode defaultHelpNode = new TreeNode();
				defaultHelpNode.text = "帮助(0)";
				defaultHelpNode.id = "Help";
				treeViewData.Add(defaultHelpNode);
				return treeViewData;
			}

			foreach (SearchResponse response in _resp)
			{
				// The Header response sets the quoted title text and adds no node.
				if (StringUtils.EqualsIgnoreCase(response.Key, SearchResultAreaEnum.Header.ToString()))
				{
					View.GetControl("FLabelTitle").Text = "\"" + response.Data.ToString() + "\"";
					continue;
				}

				List<object> dataList = response.Data as List<object>;
				foreach (SearchResultItem item in dataList)
				{
					// Smart-result entries with zero hits are left out; one with Count 3 is shown
					// as "Name(3)".
					if (StringUtils.EqualsIgnoreCase(item.Type, SearchTypeEnum.SmartResult.ToString())
						&& item.Count == 0)
					{
						continue;
					}

					TreeNode n = new TreeNode();
					// Semantic search nodes show only the name, with no count.
					if (item.Type != "SemanticSearch")
					{
						n.text = item.Name + "(" + item.Count + ")";
					}
					else
					{
						n.text = item.Name;
					}

					n.id = item.Id;
					treeViewData.Add(n);
					// Keeps the item under its node id so clicks and count refreshes can find it.
					_dctSearchResultItem[n.id] = item;
				}
			}

			if (treeViewData != null && treeViewData.Count > 0)
			{
				View.GetControl("FTREEVIEW").InvokeControlMethod("select", treeViewData[0].id);
			}

			return treeViewData;
		}

		public override void TreeNodeClick(TreeNodeArgs e)
		{
			// Stored even for ids that have no item, so a later refresh for that node is ignored.
			_curSelectedNodeId = e.NodeId;
			if (_dctSearchResultItem.ContainsKey(e.NodeId))
			{
				SearchResultItem item = _dctSearchResultItem[e.NodeId];
				// Only the first element of Action is used; a missing or empty array, or a first
				// element that is not a SearchAction, makes the click do nothing.
				object[] itemParam = item.Action as object[];
				if (itemParam == null || itemParam.Length == 0)
				{
					return;
				}

				SearchAction searchAction = itemParam[0] as SearchAction;
				if (searchAction == null)
				{
					return;
				}

				// The action key is parsed by enum name, and its args are re-serialized to JSON
				// for the executor.
				SearchActionEnum action = EnumUtil.FromName<SearchActionEnum>(searchAction.Key);
				DoAction(action, SerializationUtils.ConvertToJsonString(searchAction.Args));
			}
		}

		public override void CustomEvents(CustomEventsArgs e)
		{
			base.CustomEvents(e);
			if (e.EventName == "AIRefreshRecordCount")
			{
				if (_dctSearchResultItem.ContainsKey(_curSelectedNodeId))
				{
					// The event args must carry "recordcount"; the selected node keeps its id and
					// is relabelled, for example "Name(12)".
					JSONObject dataObject = KDObjectConverter.DeserializeObject<JSONObject>(e.EventArgs);
					SearchResultItem item = _dctSearchResultItem[_curSelectedNodeId];
					TreeNode n = new TreeNode();
					n.text = $"{item.Name}({dataObject["recordcount"]})";
					n.id = item.Id;
					var treeView = View.GetControl<TreeView>("FTREEVIEW");
					treeView.RefreshNode(_curSelectedNodeId,n);
				}
			}
		}
	}
}
