// Stands in for the host platform: forms, views, models, controls and the plug-in bases. What the
// client would see is kept on the view, and what a person does in the client is a plain method on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.Core
{
    public enum ClientType { WPF, HTML, Mobile }

    public static class FormConst
    {
        public const string MainPageId = "MainPage";
    }
}

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum ShowType { Default, Modal, MainNewTabPage, InContainer, Floating }
    public enum OpenType { Default, NewWindow }
    public enum MessageBoxType { Notice, Error, Warning, Advise }

    public class OpenStyle
    {
        public ShowType ShowType { get; set; }
        public string TagetKey { get; set; }
        public OpenType OpenType { get; set; }
    }

    public class DynamicFormShowParameter
    {
        public string FormId { get; set; }
        public string PageId { get; set; } = Guid.NewGuid().ToString();
        public string ParentPageId { get; set; }
        public string Caption { get; set; }
        public bool HiddenCloseButton { get; set; }
        /// <summary>The primary key of the record a bill opens with.</summary>
        public string PKey { get; set; }
        public OpenStyle OpenStyle { get; } = new OpenStyle();
        public Dictionary<string, string> CustomParams { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, object> CustomComplexParams { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
    }

    public class DynamicFormOpenParameter
    {
        internal DynamicFormOpenParameter(DynamicFormShowParameter show) { ShowParameter = show; }
        public DynamicFormShowParameter ShowParameter { get; }
        public string FormId => ShowParameter.FormId;

        public object GetCustomParameter(string key) =>
            ShowParameter.CustomComplexParams.TryGetValue(key, out var o) ? o : ShowParameter.CustomParams.TryGetValue(key, out var s) ? s : null;
    }

    public class FormResult
    {
        public object ReturnData { get; set; }
    }

    public interface IDynamicFormModel
    {
        BusinessInfo BusinessInfo { get; }
        bool DataChanged { get; }
        object GetValue(string key, int row = 0);
        void SetValue(string key, object value, int row = 0);
        void SetItemValueByID(string key, object value, int row);
        object GetPKValue();
        DynamicObjectCollection GetEntityDataObject(Entity entity);
        DynamicObject GetEntityDataObject(Entity entity, int row);
        void CreateNewEntryRow(string key);
        int GetEntryRowCount(string key);
        int GetEntryCurrentRowIndex(string key);
        void DeleteEntryRow(string key, int row);
        void DeleteEntryData(string key);
        void ClearNoDataRow();
    }

    public interface IDynamicFormView
    {
        Context Context { get; }
        IDynamicFormModel Model { get; }
        DynamicFormOpenParameter OpenParameter { get; }
        IDynamicFormView ParentFormView { get; }
        string PageId { get; }
        ClientType ClientType { get; }
        Dictionary<string, object> Session { get; }
        Control GetControl(string key);
        T GetControl<T>(string key) where T : Control;
        FieldEditor GetFieldEditor(string key, int row);
        BarItemControl GetBarItem(string entityKey, string barItemKey);
        IDynamicFormView GetView(string pageId);
        void ShowMessage(string message, MessageBoxType type = MessageBoxType.Notice);
        void ShowErrMessage(string message, string title = "", MessageBoxType type = MessageBoxType.Error);
        void ShowWarnningMessage(string message, string title = "");
        void ShowOperateResult(List<OperateResult> results, string formId);
        void SendDynamicFormAction(IDynamicFormView view);
        void ShowForm(DynamicFormShowParameter parameter, Action<FormResult> callback = null);
        void UpdateView(string key = null);
        void ReturnToParentWindow(object data);
        void Close();
        void SetFormTitle(LocaleValue title);
        void Refresh();
        void InvokeFormOperation(string operation);
    }

    public interface IBillView : IDynamicFormView { }

    /// <summary>Helpers around the views that the platform offers.</summary>
    public static class ViewUtils
    {
        /// <summary>
        /// Gives the host's single main page whatever view is passed in.
        /// </summary>
        public static IDynamicFormView GetMainPageView(IDynamicFormView view) => view.Context.Host.MainPage;
        /// <summary>
        /// Always false here, whatever view is given.
        /// </summary>
        public static bool IsOpenFromConsole(IDynamicFormView view) => false;

        public static void ShowProcessForm(IDynamicFormView View, Action<FormResult> callBack, bool isShowRate, string message) =>
            View.Context.Host.Record("ShowProcessForm " + message);
    }

    /// <summary>One open form: its model, its plug-ins and what the client would see of it.</summary>
    public class FormView : IBillView, IListView
    {
        private readonly List<AbstractDynamicFormPlugIn> _plugIns = new List<AbstractDynamicFormPlugIn>();
        private readonly Dictionary<string, Control> _controls = new Dictionary<string, Control>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<FormView, Action<FormResult>> _callbacks = new Dictionary<FormView, Action<FormResult>>();
        private object _returnData;

        internal FormView(HostPlatform host, FormMetadata meta, DynamicFormShowParameter show, FormView parent)
        {
            Host = host;
            Metadata = meta;
            OpenParameter = new DynamicFormOpenParameter(show ?? new DynamicFormShowParameter { PageId = FormConst.MainPageId });
            Parent = parent;
        }

        public HostPlatform Host { get; }
        public FormMetadata Metadata { get; }
        public FormView Parent { get; }
        public bool IsList { get; private set; }
        public bool IsClosed { get; private set; }
        public string Title { get; private set; }
        public List<string> Messages { get; } = new List<string>();
        public List<DynamicFormShowParameter> ShownForms { get; } = new List<DynamicFormShowParameter>();
        public List<FormView> Children { get; } = new List<FormView>();
        /// <summary>Each control's JSON as the builder plug-ins left it.</summary>
        public Dictionary<string, JSONObject> ControlJson { get; } = new Dictionary<string, JSONObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The rows a list shows.</summary>
        public List<Dictionary<string, object>> Rows { get; } = new List<Dictionary<string, object>>();

        public Context Context => Host.Context;
        IDynamicFormModel IDynamicFormView.Model => Model;
        public DynamicFormModel Model { get; private set; }
        public DynamicFormOpenParameter OpenParameter { get; }
        public IDynamicFormView ParentFormView => Parent;
        public string PageId => OpenParameter.ShowParameter.PageId;
        public ClientType ClientType => Context.ClientType;
        public Dictionary<string, object> Session { get; } = new Dictionary<string, object>();
        public ListSelectedRowCollection SelectedRowsInfo { get; } = new ListSelectedRowCollection();

        public Control GetControl(string key) => GetControl<Control>(key);

        public T GetControl<T>(string key) where T : Control
        {
            if (!_controls.TryGetValue(key, out var c)) _controls[key] = c = new Control { Key = key };
            return (T)c;
        }

        public FieldEditor GetFieldEditor(string key, int row) => GetControl<FieldEditor>(key + "#" + row, () => new FieldEditor());
        public BarItemControl GetBarItem(string entityKey, string barItemKey) => GetControl<BarItemControl>(entityKey + "." + barItemKey, () => new BarItemControl());

        private T GetControl<T>(string key, Func<T> create) where T : Control
        {
            if (!_controls.TryGetValue(key, out var c)) { c = create(); c.Key = key; _controls[key] = c; }
            return (T)c;
        }

        public IDynamicFormView GetView(string pageId) => pageId == FormConst.MainPageId ? Host.MainPage : Children.FirstOrDefault(v => v.PageId == pageId);

        /// <summary>
        /// Keeps only the message text, and the box type is dropped. The platform shows a message
        /// box in the client.
        /// </summary>
        public void ShowMessage(string message, MessageBoxType type = MessageBoxType.Notice) => Messages.Add(message);
        /// <summary>
        /// Title and box type are dropped, and only the text is kept in Messages.
        /// </summary>
        public void ShowErrMessage(string message, string title = "", MessageBoxType type = MessageBoxType.Error) => Messages.Add(message);
        public void ShowWarnningMessage(string message, string title = "") => Messages.Add(message);
        public void ShowOperateResult(List<OperateResult> results, string formId) => Messages.AddRange(results.Select(r => r.Name + "：" + r.Message));
        /// <summary>
        /// Only records the page id of the view passed in. Nothing is sent to any client.
        /// </summary>
        public void SendDynamicFormAction(IDynamicFormView view) => Host.Record("SendDynamicFormAction " + view.PageId);
        public void ShowForm(DynamicFormShowParameter parameter, Action<FormResult> callback = null) => Open(parameter, callback);
        /// <summary>
        /// Empty here, so asking for a refresh of one control or of the whole view has no effect.
        /// What a test reads is whatever the controls and the model already hold.
        /// </summary>
        public void UpdateView(string key = null) { }
        public void ReturnToParentWindow(object data) => _returnData = data;
        public void SetFormTitle(LocaleValue title) => Title = title.ToString();
        /// <summary>
        /// Only the "Refresh" operation does anything here, and any other operation name is
        /// silently ignored. The platform runs the named form operation with its validations and
        /// plug-in events.
        /// </summary>
        public void InvokeFormOperation(string operation) { if (operation == "Refresh") Refresh(); }

        public void Close()
        {
            IsClosed = true;
            if (Parent != null && Parent._callbacks.TryGetValue(this, out var callback))
                callback?.Invoke(new FormResult { ReturnData = _returnData });
        }

        public void Refresh()
        {
            Host.Record("Refresh " + PageId);
            if (IsList) LoadRows();
        }

        private void LoadRows()
        {
            Rows.Clear();
            SelectedRowsInfo.Clear();
            var info = Metadata.BusinessInfo;
            var filter = ((ListShowParameter)OpenParameter.ShowParameter).ListFilterParameter;
            foreach (var row in DBUtils.Query(Context, $"SELECT * FROM {info.Entrys[0].TableName}" + (string.IsNullOrEmpty(filter.Filter) ? "" : " WHERE " + filter.Filter), filter.SqlParams.ToArray()))
            {
                foreach (var f in info.Entrys[0].Fields.OfType<BaseDataField>()) row[f.Key + "_Id"] = row[f.Key];
                Rows.Add(row);
            }
        }

        /// <summary>Opens a child form from its metadata; a form the host does not know is only kept as shown.</summary>
        internal FormView Open(DynamicFormShowParameter show, Action<FormResult> callback)
        {
            ShownForms.Add(show);
            var meta = FormMetaDataCache.GetCachedFormMetaData(Context, show.FormId);
            if (meta == null) return null;
            var view = new FormView(Host, meta, show, this) { IsList = show is ListShowParameter };
            Children.Add(view);
            _callbacks[view] = callback;
            view.Build();
            return view;
        }

        private void Build()
        {
            var info = Metadata.BusinessInfo;
            var data = IsList || OpenParameter.ShowParameter.PKey == null ? null
                : BusinessDataServiceHelper.Load(Context, new object[] { OpenParameter.ShowParameter.PKey }, info.GetDynamicObjectType()).FirstOrDefault();
            Model = new DynamicFormModel(this, info, data ?? new DynamicObject(info.GetDynamicObjectType()));
            var appearances = info.Entrys.SelectMany(e => e.Fields).Select(f => new ControlAppearance { Key = f.Key, Kind = f is ComboField ? "Combo" : "Field" })
                .Concat(info.Entrys.Skip(1).Select(e => new ControlAppearance { Key = e.Key, Kind = "Grid" })).Concat(Metadata.Controls).ToList();
            foreach (var a in appearances)
            {
                Control control = a.Kind == "Combo" ? new ComboFieldEditor() : a.Kind == "Field" ? new FieldEditor()
                    : a.Kind == "TreeView" ? new TreeView() : a.Kind == "Panel" ? new Panel() : new Control();
                control.Key = a.Key;
                _controls[a.Key] = control;
            }
            foreach (var name in Metadata.BuilderPlugIns)
            {
                var builder = (AbstractDynamicWebFormBuilderPlugIn)Create(name);
                foreach (var a in appearances)
                {
                    if (!ControlJson.TryGetValue(a.Key, out var json))
                        ControlJson[a.Key] = json = a.Kind == "Combo" || a.Kind == "Field"
                            ? new JSONObject { ["key"] = a.Key, ["xtype"] = "kditemcontainer", ["item"] = new JSONObject { ["xtype"] = "kdfield" } }
                            : new JSONObject { ["key"] = a.Key, ["xtype"] = a.Kind ?? "control" };
                    builder.CreateControl(new CreateControlEventArgs { ControlAppearance = a, Control = json });
                }
            }
            foreach (var name in IsList ? Metadata.ListPlugIns : Metadata.PlugIns)
            {
                var plugIn = (AbstractDynamicFormPlugIn)Create(name);
                plugIn.View = this;
                _plugIns.Add(plugIn);
            }
            if (IsList) LoadRows();
            Fire(p => p.OnInitialize(new InitializeEventArgs { Paramter = OpenParameter }));
            Fire(p => p.BeforeBindData(EventArgs.Empty));
            Fire(p => p.AfterBindData(EventArgs.Empty));
            Model.Bound = true;
        }

        /// <summary>Creates a plug-in by its class name; the class's namespace names its assembly.</summary>
        private static object Create(string name) =>
            Activator.CreateInstance(Type.GetType(name) ?? Type.GetType(name + ", " + name.Substring(0, name.LastIndexOf('.')), true));

        internal void Fire(Action<AbstractDynamicFormPlugIn> action) { foreach (var p in _plugIns) action(p); }

        // What a person does in the client.

        /// <summary>Types a value into a field.</summary>
        public void SetValue(string key, object value, int row = 0) => Model.SetValue(key, value, row);
        /// <summary>Clicks a button; false when a plug-in cancelled the click.</summary>
        public bool ClickButton(string key)
        {
            var e = new ButtonClickEventArgs { Key = key };
            Fire(p => p.ButtonClick(e));
            return !e.Cancel;
        }
        public void ClickEntryBarItem(string entityKey, string key) => Fire(p => p.EntryBarItemClick(new BarItemClickEventArgs { ParentKey = entityKey, BarItemKey = key }));
        public void DoubleClickEntryCell(string entityKey, string colKey, int row) => Fire(p => p.EntityRowDoubleClick(new EntityRowClickEventArgs { Key = entityKey, ColKey = colKey, Row = row }));
        public void ClickTreeNode(string nodeId) => Fire(p => p.TreeNodeClick(new TreeNodeArgs { NodeId = nodeId }));
        public void FireCustomEvent(string key, string eventName, string eventArgs) => Fire(p => p.CustomEvents(new CustomEventsArgs { Key = key, EventName = eventName, EventArgs = eventArgs }));
        public void SelectEntryRow(string entityKey, int row) => Model.CurrentRows[entityKey] = row;

        /// <summary>Clicks a bar item; the standard New of a list opens a new bill unless a plug-in cancelled it.</summary>
        public void ClickBarItem(string key)
        {
            var e = new BarItemClickEventArgs { BarItemKey = key };
            Fire(p => p.BarItemClick(e));
            // The standard New item is only handled for a list; on a bill the same key does
            // nothing beyond the plug-in event.
            if (!e.Cancel && IsList && key == "tbSNew") Open(new DynamicFormShowParameter { FormId = Metadata.Id }, null);
        }

        /// <summary>Expands a tree node; the nodes the plug-ins give are kept on the form's tree.</summary>
        public List<TreeNode> LoadTree(string nodeId = "0")
        {
            var nodes = new List<TreeNode>();
            Fire(p => nodes.AddRange(p.GetTreeViewData(new TreeNodeArgs { NodeId = nodeId }) ?? new List<TreeNode>()));
            var tree = _controls.Values.OfType<TreeView>().FirstOrDefault();
            tree?.Nodes.AddRange(nodes);
            return nodes;
        }

        /// <summary>Selects list rows by their position.</summary>
        public void SelectRows(params int[] indexes)
        {
            SelectedRowsInfo.Clear();
            SelectedRowsInfo.AddRange(indexes.Select(i => new ListSelectedRow
            { PrimaryKeyValue = Convert.ToString(Rows[i][Metadata.BusinessInfo.GetForm().PkFieldName]), DataRow = Rows[i] }));
        }

        /// <summary>Saves a bill: BeforeSave, then the save unless a plug-in cancelled it.</summary>
        public bool Save()
        {
            var e = new BeforeSaveEventArgs();
            Fire(p => p.BeforeSave(e));
            if (e.Cancel) return false;
            var result = BusinessDataServiceHelper.Save(Context, Metadata.BusinessInfo, Model.DataObject);
            Messages.AddRange(result.ValidationErrors.Select(v => v.Message));
            if (result.IsSuccess) Messages.Add("保存成功！");
            return result.IsSuccess;
        }
    }

    public class DynamicFormModel : IDynamicFormModel
    {
        private readonly FormView _view;

        internal DynamicFormModel(FormView view, BusinessInfo info, DynamicObject data)
        {
            _view = view;
            BusinessInfo = info;
            DataObject = data;
        }

        public BusinessInfo BusinessInfo { get; }
        public DynamicObject DataObject { get; }
        public bool DataChanged { get; private set; }
        internal bool Bound { get; set; }
        internal Dictionary<string, int> CurrentRows { get; } = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        private DynamicObject Row(Field field, int row) =>
            field.Entity is HeadEntity ? DataObject : GetEntityDataObject(field.Entity, row);

        public object GetValue(string key, int row = 0)
        {
            var field = BusinessInfo.GetField(key);
            return Row(field, row)?[field.PropertyName];
        }

        /// <summary>Sets a field; a base-data field takes the referenced id. A change fires DataChanged.</summary>
        public void SetValue(string key, object value, int row = 0)
        {
            var field = BusinessInfo.GetField(key);
            var target = Row(field, row);
            var old = target[field.PropertyName];
            if (field is BaseDataField)
            {
                var id = value is DynamicObject o ? o["Id"] : value;
                target[field.PropertyName + "_Id"] = id;
                value = BusinessDataServiceHelper.LoadReference(_view.Context, field, id);
                if (Equals((old as DynamicObject)?["Id"], id)) return;
            }
            else
            {
                value = FieldValue.Convert(field, value);
                if (Equals(old, value)) return;
            }
            target[field.PropertyName] = value;
            if (Bound) DataChanged = true;
            _view.Fire(p => p.DataChanged(new DataChangedEventArgs { Field = field, OldValue = old, NewValue = value, Row = row }));
        }

        public void SetItemValueByID(string key, object value, int row) => SetValue(key, value, row);
        public object GetPKValue() => DataObject["Id"];

        public DynamicObjectCollection GetEntityDataObject(Entity entity) => (DynamicObjectCollection)DataObject[entity.PropertyName];

        public DynamicObject GetEntityDataObject(Entity entity, int row)
        {
            var rows = GetEntityDataObject(entity);
            return row >= 0 && row < rows.Count ? rows[row] : null;
        }

        private DynamicObjectCollection Entry(string key) => GetEntityDataObject(BusinessInfo.GetEntity(key));

        public void CreateNewEntryRow(string key)
        {
            var rows = Entry(key);
            rows.Add(new DynamicObject(rows.DynamicCollectionItemPropertyType));
            CurrentRows[key] = rows.Count - 1;
        }

        public int GetEntryRowCount(string key) => Entry(key).Count;
        public int GetEntryCurrentRowIndex(string key) => CurrentRows.TryGetValue(key, out var i) ? i : 0;
        public void DeleteEntryRow(string key, int row) { if (row >= 0 && row < Entry(key).Count) Entry(key).RemoveAt(row); }
        public void DeleteEntryData(string key) => Entry(key).Clear();

        /// <summary>Removes entry rows whose fields are all empty.</summary>
        public void ClearNoDataRow()
        {
            foreach (var entity in BusinessInfo.Entrys.Skip(1))
            {
                var rows = GetEntityDataObject(entity);
                foreach (var r in rows.Where(r => entity.Fields.All(f => Util.ObjectUtils.IsNullOrEmpty(r[f.PropertyName]))).ToList()) rows.Remove(r);
            }
        }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    public class Control
    {
        public string Key { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public string Text { get; set; }
        /// <summary>Client methods called on the control, with their arguments.</summary>
        public List<KeyValuePair<string, object[]>> MethodCalls { get; } = new List<KeyValuePair<string, object[]>>();

        public void InvokeControlMethod(string method, params object[] args) => MethodCalls.Add(new KeyValuePair<string, object[]>(method, args));

        /// <summary>The first argument of the last call of a method, or null.</summary>
        public object LastCall(string method) => MethodCalls.LastOrDefault(c => c.Key == method).Value?.FirstOrDefault();
    }

    public class FieldEditor : Control { }
    public class BarItemControl : Control { }
    public class Panel : Control { }

    public class ComboFieldEditor : FieldEditor
    {
        public List<EnumItem> Items { get; } = new List<EnumItem>();
        public void SetComboItems(List<EnumItem> items) { Items.Clear(); Items.AddRange(items); }
    }

    public class TreeView : Control
    {
        public List<TreeNode> Nodes { get; } = new List<TreeNode>();

        public void RefreshNode(string id, TreeNode node)
        {
            var i = Nodes.FindIndex(n => n.id == id);
            if (i >= 0) Nodes[i] = node;
        }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class InitializeEventArgs : EventArgs
    {
        public DynamicFormOpenParameter Paramter { get; set; }
    }

    public class DataChangedEventArgs : EventArgs
    {
        public Field Field { get; set; }
        public object OldValue { get; set; }
        public object NewValue { get; set; }
        public int Row { get; set; }
    }

    public class CustomEventsArgs : EventArgs
    {
        public string Key { get; set; }
        public string EventName { get; set; }
        public string EventArgs { get; set; }
    }

    public class ButtonClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public bool Cancel { get; set; }
    }

    public class BarItemClickEventArgs : EventArgs
    {
        public string ParentKey { get; set; }
        public string BarItemKey { get; set; }
        public bool Cancel { get; set; }
    }

    public class EntityRowClickEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string ColKey { get; set; }
        public int Row { get; set; }
    }

    public class TreeNodeArgs : EventArgs
    {
        public string NodeId { get; set; }
        public bool Cancel { get; set; }
    }

    public class CreateControlEventArgs : EventArgs
    {
        public ControlAppearance ControlAppearance { get; set; }
        public JSONObject Control { get; set; }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BeforeSaveEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    public abstract class AbstractDynamicFormPlugIn
    {
        public IDynamicFormView View { get; set; }
        public IDynamicFormModel Model => View.Model;
        public Context Context => View.Context;

        public virtual void OnInitialize(InitializeEventArgs e) { }
        public virtual void BeforeBindData(EventArgs e) { }
        public virtual void AfterBindData(EventArgs e) { }
        public virtual void DataChanged(DataChangedEventArgs e) { }
        public virtual void CustomEvents(CustomEventsArgs e) { }
        public virtual void ButtonClick(ButtonClickEventArgs e) { }
        public virtual void BarItemClick(BarItemClickEventArgs e) { }
        public virtual void EntryBarItemClick(BarItemClickEventArgs e) { }
        public virtual void EntityRowDoubleClick(EntityRowClickEventArgs e) { }
        public virtual void TreeNodeClick(TreeNodeArgs e) { }
        public virtual List<TreeNode> GetTreeViewData(TreeNodeArgs e) => null;
        public virtual void BeforeSave(BeforeSaveEventArgs e) { }
    }

    public abstract class AbstractDynamicWebFormBuilderPlugIn
    {
        public virtual void CreateControl(CreateControlEventArgs e) { }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    public abstract class AbstractBillPlugIn : DynamicForm.PlugIn.AbstractDynamicFormPlugIn { }
}

namespace Kingdee.BOS.Core.CommonFilter.PlugIn
{
    public abstract class AbstractCommonFilterPlugIn : DynamicForm.PlugIn.AbstractDynamicFormPlugIn { }
}

namespace Kingdee.BOS.Core.List
{
    public class ListFilterParameter
    {
        /// <summary>A WHERE clause over the list's field keys, with its parameter values.</summary>
        public string Filter { get; set; }
        public List<SqlParam> SqlParams { get; } = new List<SqlParam>();
    }

    public class ListShowParameter : DynamicForm.DynamicFormShowParameter
    {
        public bool IsShowQuickFilter { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public ListFilterParameter ListFilterParameter { get; } = new ListFilterParameter();
    }

    public class ListSelectedRow
    {
        public string PrimaryKeyValue { get; set; }
        public Dictionary<string, object> DataRow { get; set; }
    }

    public class ListSelectedRowCollection : List<ListSelectedRow> { }

    public interface IListView : DynamicForm.IDynamicFormView
    {
        ListSelectedRowCollection SelectedRowsInfo { get; }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    public abstract class AbstractListPlugIn : DynamicForm.PlugIn.AbstractDynamicFormPlugIn
    {
        public new IListView View => (IListView)base.View;
        public IListView ListView => View;
    }
}
