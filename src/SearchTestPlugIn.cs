/*
 * Wires five test buttons on a form to full-text search services and shows what they return.
 * ButtonClick checks the clicked key against each button key in turn. Each branch reads its own
 * input field, calls a metadata, search, intent-classification or fast-search service, and
 * serializes the result to JSON. Three branches indent that JSON through FormatJson before writing
 * it into a remarks field. The fast-search branch stores compact JSON, and the list button opens a
 * new tab instead of filling a field.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.FullTextSearch.Core;
using Kingdee.BOS.FullTextSearch.Common.Utils;
using Kingdee.BOS.FullTextSearch.ServiceHelper;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Util;
using Newtonsoft.Json;
using Kingdee.BOS.FullTextSearch.Model;
using System.Collections.Generic;
using System.Text;
using System;
using System.IO;
namespace Kingdee.BOS.FullTextSearch.PlugIn
{
    [HotUpdate]
    public class SearchTestPlugIn : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Epoch reference for CurrentTimeMillis, kept in UTC so that subtracting DateTime.UtcNow
        /// involves no time-zone offset.
        /// </summary>
        DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        long CurrentTimeMillis()
        {
            // The cast truncates toward zero, so 1500.7 elapsed milliseconds gives 1500.
            return (long)(DateTime.UtcNow - Jan1st1970).TotalMilliseconds;
        }
        
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            // The comparison is exact apart from case, so "FButton" does not match "FButton2" or
            // "FButton21". The checks are separate ifs, but the keys differ, so at most one branch
            // runs per click.
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton"))
            {
                EntityMetaManager entityMetaManager = new EntityMetaManager();
                // An empty bill form id field reads as an empty id, which names no form.
                EntityMeta entityMeta = entityMetaManager.GetBillFormMeta(base.Context, Convert.ToString(this.Model.GetValue("FText")));
                // When no metadata is found, FRemarks keeps whatever text it held before.
                if (entityMeta != null)
                {
                    string str = SerializationUtils.ConvertToJsonString(entityMeta);
                    this.Model.SetValue("FRemarks", FormatJson(str));
                }
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton2"))
            {
                // The return ends the whole handler, which is harmless because no later branch
                // matches this key.
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Model.GetValue("FText1")))
                {
                    return;
                }

                SearchTypeManager searchTypeManager = new SearchTypeManager();
                List<SearchResponse> responses = new List<SearchResponse>();
                AIRecommender recommender = new AIRecommender();
                // The list ends up with exactly one response, so the loop below serializes a
                // single object into one JSON document that FormatJson can parse.
                responses.Add(recommender.Search("All", this.Model.GetValue("FText1").ToString(), searchTypeManager.GetSearchType(this.View), this.View));
                if (responses != null)
                {
                    StringBuilder stringBuilder = new StringBuilder();
                    foreach (SearchResponse response in responses)
                    {
                        stringBuilder.Append(SerializationUtils.ConvertToJsonString(response));
                    }
                    string str = FormatJson(stringBuilder.ToString());
                    this.Model.SetValue("FRemarks1",str);
                }
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton21"))
            {
                // An empty field reads as an empty text, which names no search type.
                string text = Convert.ToString(this.Model.GetValue("FText11"));
                SearchTypeManager searchTypeManager = new SearchTypeManager();
                NLUInvoker nluInvoker = new NLUInvoker();
                // If the classifier returns null, FRemarks2 is left unchanged.
                NLURoute response = nluInvoker.IntentClassify("all", searchTypeManager.GetSearchType(this.View), text);

                if (response != null)
                {
                    string str = SerializationUtils.ConvertToJsonString(response);
                    this.Model.SetValue("FRemarks2",FormatJson(str));
                }
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FButton1"))
            {
                JSONObject jsonParam = new JSONObject();
                jsonParam["type"] = "All";
                // No empty check here, unlike FButton2; an empty field opens the list with an empty text.
                jsonParam["text"] = Convert.ToString(this.Model.GetValue("FText1"));
                DynamicFormShowParameter listShowParameter = new DynamicFormShowParameter();
                listShowParameter.FormId = "BOS_AISearchResultList";
                listShowParameter.OpenStyle.TagetKey = "FMAINTAB";
                listShowParameter.OpenStyle.ShowType = ShowType.MainNewTabPage;
                // The search type and text reach the result list form as one JSON string, stored
                // in the custom parameter "args".
                listShowParameter.CustomParams["args"] = jsonParam.ToJSONString();
                this.View.ShowForm(listShowParameter);
            }
            if (StringUtils.EqualsIgnoreCase(e.Key, "FBtnFastSearch"))
            {
                if (ObjectUtils.IsNullOrEmptyOrWhiteSpace(this.Model.GetValue("FFastSearchText")))
                {
                    return;
                }
                // The value was just checked to be non-null and non-blank, so ToString here cannot
                // receive null.
                string value = this.Model.GetValue("FFastSearchText").ToString();

                SearchTypeManager searchTypeManager = new SearchTypeManager();
                FastResultSearcher fastResultSearcher = new FastResultSearcher();
                var response = fastResultSearcher.Search("All", value, searchTypeManager.GetSearchType(this.View), base.View);

                // This uses Newtonsoft's default settings, so the text is unindented, unlike the
                // other remarks fields.
                string json = JsonConvert.SerializeObject(response);
                this.Model.SetValue("FRemarks3", json);
            }


        }

        /// <summary>
        /// Parses the text into a Newtonsoft object graph and writes it back indented. Empty input
        /// deserializes to null and is returned unchanged. Malformed JSON makes Deserialize throw a
        /// JsonReaderException instead of returning the text.
        /// </summary>
        private string FormatJson(string text)
        {
            Newtonsoft.Json.JsonSerializer ser = new Newtonsoft.Json.JsonSerializer();

            object obj;
            Newtonsoft.Json.JsonTextReader jtr = new Newtonsoft.Json.JsonTextReader(new StringReader(text));
            obj = ser.Deserialize(jtr);

            if (obj != null)
            {
                StringWriter txtWriter = new StringWriter();
                // With four-space indentation, {"a":1} becomes "{", a new line, four spaces and
                // "a": 1, then a new line and "}".
                Newtonsoft.Json.JsonTextWriter jsonWriter = new Newtonsoft.Json.JsonTextWriter(txtWriter)
                {
                    Formatting =  Formatting.Indented,
                    Indentation = 4,IndentChar=' '
                };

                ser.Serialize(jsonWriter, obj);
                return txtWriter.ToString();
            }
            else
            {
                return text;
            }
        }
    }
}
