/*
 * Builds the right-hand panel of application menu cards from the "MenuData" parameter passed when
 * the form opens. Menu entries are grouped by appId, and each group becomes a titled row panel
 * holding one card per entry. The resulting nested JSON layout is sent to the flow-layout panel
 * through its client method "setRightPanelData". Three helpers build the layout: one for the outer
 * container, one for each group row and one for each card. Any button click is passed, with its
 * key, to AppMenuUtil.ShowAppMenu.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Kingdee.BOS.Util;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using System.Linq;

namespace Kingdee.BOS.FullTextSearch.PlugIn
{
	[Description("搜索结果页系统应用菜单展示页插件")]
	public class AISearchResultSysMenuPlugIn : AbstractDynamicFormPlugIn
	{
		public override void AfterBindData(EventArgs e)
		{
			base.AfterBindData(e);
		}
		/// <summary>
		/// Key of the panel control that receives the layout from both builders.
		/// </summary>
		private const string FInfoPanelContainer = "FH5CardMainSystemMenuFlowLayout";
		public override void OnInitialize(InitializeEventArgs e)
		{
			base.OnInitialize(e);
			// Expected to be a sequence of JSONObject entries, each with appId, appName,
			// cloudName, id, and either fname or name.
			object menuData = e.Paramter.GetCustomParameter("MenuData");
			this.BuildGuidePromptRightInfoLayoutData(menuData);
		}

		private void BuildRightInfoLayout(string subSystemId)
		{
			var groupList = this.GetMenuArray(subSystemId);
			JSONObject container = this.RightLayoutContainer();
			// Children are only attached when groups exist; otherwise the panel receives a
			// container with no rows.
			if (groupList != null && groupList.Count > 0)
			{
				JSONArray childArray = new JSONArray();
				foreach (JSONObject menuObj in groupList)
				{
					JSONArray it = (JSONArray)menuObj["items"];
					JSONObject businessContainer = this.RightBussinessContainer(menuObj["id"].ToString(), menuObj["text"].ToString(), it);
					childArray.Add(businessContainer);
				}
				container["children"] = childArray;
			}
			this.View.GetControl<Panel>(FInfoPanelContainer).InvokeControlMethod("setRightPanelData", container);
		}
		/// <summary>
		/// 按应用分组生成右侧的菜单结构
		/// </summary>
		/// <param name="menuData"></param>
		private void BuildGuidePromptRightInfoLayoutData(object menuData)
		{

			//右层结构
			if (menuData == null)
			{
				// With no menu data, no layout is sent to the panel.
				return;
			}
			JSONObject container = this.RightLayoutContainer();
			JSONArray childArray = new JSONArray();
			Dictionary<string, JSONObject> groups = new Dictionary<string, JSONObject>();
			var menuItems = menuData as IEnumerable<object>;
			// Distinct keeps first-seen order, so entries with appIds A, B, A give rows A then B,
			// and row A holds both A entries in their original order.
			var appIds = menuItems.Select(i => ((JSONObject)i)["appId"].ToString()).Distinct();
			foreach (string appId in appIds)
			{

				// The query runs again on each use; its first entry supplies the group's cloudName
				// and its appName title.
				var apps = menuItems.Where(i => ((JSONObject)i)["appId"].ToString().Equals(appId));
				JSONObject group = new JSONObject();
				string cloudName = ((JSONObject)apps.First())["cloudName"].ToString();
				group.Put("id", appId);
				var name = ((JSONObject)apps.First())["appName"].ToString();
				group.Put("text", name);
				// Cleared on every pass, so the loop below adds only the current app's group,
				// keyed by cloudName.
				groups.Clear();
				groups.Add(cloudName, group);
				JSONArray items = new JSONArray();
				foreach (JSONObject app in apps)
				{
					JSONObject item = new JSONObject();
					item.Put("id", app["id"]);
					// fname is preferred, and name is used only when fname is null.
					var text = app["fname"] != null ? app["fname"] : app["name"];
					item.Put("text", text);
					items.Add(item);
				}
				
				group.Put("items", items);

				foreach (JSONObject idParentItems in groups.Values)
				{
					JSONArray groupItems = (JSONArray)idParentItems["items"];
					// Groups without items are not added to the rows.
					if (groupItems.Count>0)
					{
						childArray.Add(idParentItems);
					}
				}

			}
			// A second pass turns each collected group into a row panel, keeping group order.
			JSONArray rows = new JSONArray();
			foreach (JSONObject groupObj in childArray)
			{
				JSONArray it = (JSONArray)groupObj["items"];
				JSONObject businessContainer = this.RightBussinessContainer(groupObj["id"].ToString(), groupObj["text"].ToString(), it);
				rows.Add(businessContainer);
			}
			container["children"] = rows;
			this.View.GetControl<Panel>(FInfoPanelContainer).InvokeControlMethod("setRightPanelData", container);
		}
		private JSONArray GetMenuArray(string subSystemId)
		{
			JSONArray menuArray = new JSONArray();
			return menuArray;
		}
		private JSONObject RightLayoutContainer()
		{
			JSONObject rightContainer = new JSONObject();

			rightContainer["xtype"] = "KDInfoPanel";
			// Fixed id, so every build produces a container with the same id.
			rightContainer["id"] = "H5CardLayoutStdAppDefaultAll";
			rightContainer["dock"] = "5";
			rightContainer["height"] = "100*";
			rightContainer["width"] = "100*";

			rightContainer["margin"] = "10,10";
			return rightContainer;
		}
		private JSONObject RightBussinessContainer(string groupId, string title, JSONArray cardDetail)
		{
			JSONObject businessLine = new JSONObject();

			businessLine["xtype"] = "KDInfoPanel";
			// Prefixed with the group id so each appId gets its own row id, while BussinessGroupId
			// keeps the raw id.
			businessLine["id"] = "BussinessPanel_" + groupId;
			businessLine["BussinessGroupId"] = groupId;
			businessLine["dock"] = "5";
			businessLine["height"] = "60";
			businessLine["width"] = "100*";
			businessLine["showtitle"] = true;
			businessLine["title"] = title;
			businessLine["titleclass"] = "kd-infopanel-title-boldtext";
			businessLine["orientation"] = "horizontal";

			if (cardDetail != null && cardDetail.Count > 0)
			{
				JSONObject card;
				JSONArray cardLayoutArray = new JSONArray();

				// Gives each card a zero-based column, so three entries get col "0", "1" and "2".
				int iIndex = 0;
				string strName;
				string strID;
				foreach (Dictionary<string, object> cardItem in cardDetail)
				{
					// A null text or id becomes an empty string, and a card with no id is named
					// just "KDInfoPanel".
					strName = cardItem["text"] == null ? string.Empty : cardItem["text"].ToString();
					strID = cardItem["id"] == null ? string.Empty : cardItem["id"].ToString();

					card = this.RightCardContainer(strID, iIndex.ToString(), strName);
					cardLayoutArray.Add(card);
					iIndex++;
				}
				businessLine["children"] = cardLayoutArray;
			}
			return businessLine;
		}
		private JSONObject RightCardContainer(string cardId, string col, string cardName)
		{
			JSONObject card = new JSONObject();

			card["xtype"] = "panel";
			// The id is prefixed, while cardid carries the raw entry id.
			card["id"] = "KDInfoPanel" + cardId;
			card["height"] = "44";
			card["width"] = "200";
			card["margin"] = "5,10,10,0";
			card["hoverable"] = true;
			card["background"] = "#FFFFFF";
			card["col"] = col;
			card["styleKey"] = "kd-btn-h5cardsubsysmenupanel";
			card["text"] = cardName;
			card["cardid"] = cardId;
			card["startype"] = "none";

			return card;
		}


		public override void ButtonClick(ButtonClickEventArgs e)
		{
			// Every button goes through this call, with its key passed on.
			new AppMenuUtil().ShowAppMenu(View, e.Key);
		}
	}
}
