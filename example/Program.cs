// Does the host's part: starts the stand-in host, opens the search box, types the text, and shows
// what the result panel and the result list's tree receive.
using System;
using System.Linq;
using Kingdee.BOS;
using Kingdee.BOS.JSON;
using Newtonsoft.Json;

var text = args.Length > 0 ? string.Join(" ", args) : "费用报销单";
using var host = new HostPlatform();
var searchBox = host.Open("BOS_AISearch");
searchBox.SetValue("FNLPSEARCHTEXT", text);
var panel = searchBox.GetControl("FNLPSEARCHRESULTPANEL");
Console.WriteLine("FNLPSEARCHRESULTPANEL received:");
Console.WriteLine(JsonConvert.SerializeObject(panel.LastCall("setResultValue"), Formatting.Indented));

searchBox.FireCustomEvent("FNLPSEARCHRESULTPANEL", "ShowSearchResult", new JSONObject { ["type"] = "All", ["text"] = text }.ToJSONString());
var resultList = searchBox.Children.Last();
var nodes = resultList.LoadTree();
Console.WriteLine();
Console.WriteLine("BOS_AISearchResultList " + resultList.GetControl("FLabelTitle").Text + ":");
foreach (var node in nodes)
    Console.WriteLine("  " + node.text);
