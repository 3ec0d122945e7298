// Stands in for the host platform: form metadata, read from one JSON file per form in the Metadata folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kingdee.BOS.Core.Metadata.EntityElement;
using Kingdee.BOS.Core.Metadata.FieldElement;
using Kingdee.BOS.Orm.Metadata.DataEntity;
using Newtonsoft.Json.Linq;

namespace Kingdee.BOS.Core.Metadata
{
    public class EnumItem
    {
        public string EnumId { get; set; }
        public string Value { get; set; }
        public LocaleValue Caption { get; set; }
    }

    public class TreeNode
    {
        public string id { get; set; }
        public string text { get; set; }
        public string parentid { get; set; }
    }

    public class Form
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PkFieldName { get; set; }
    }

    public class RootTable
    {
        public Entity Entity { get; set; }
    }

    public class BusinessInfo
    {
        private DynamicObjectType _type;
        internal Form Form { get; set; }
        public List<Entity> Entrys { get; } = new List<Entity>();
        public RootTable RootTable => new RootTable { Entity = Entrys[0] };
        public Form GetForm() => Form;
        public Entity GetEntity(string key) => Entrys.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        public Field GetField(string key) => Entrys.SelectMany(e => e.Fields).FirstOrDefault(f => string.Equals(f.Key, key, StringComparison.OrdinalIgnoreCase));

        public DynamicObjectType GetDynamicObjectType()
        {
            if (_type != null) return _type;
            _type = TypeOf(Entrys[0]);
            foreach (var entry in Entrys.Skip(1))
                _type.Properties.Add(new DynamicProperty { Name = entry.PropertyName, ItemType = TypeOf(entry) });
            return _type;
        }

        private DynamicObjectType TypeOf(Entity entity)
        {
            var type = new DynamicObjectType(entity.Key) { BusinessInfo = this, Entity = entity };
            type.Properties.Add(new DynamicProperty { Name = "Id" });
            if (!(entity is HeadEntity)) type.Properties.Add(new DynamicProperty { Name = "Seq" });
            foreach (var f in entity.Fields)
            {
                type.Properties.Add(new DynamicProperty { Name = f.PropertyName });
                if (f is BaseDataField) type.Properties.Add(new DynamicProperty { Name = f.PropertyName + "_Id" });
            }
            return type;
        }
    }

    public class ControlAppearance
    {
        public string Key { get; set; }
        public string Kind { get; set; }
    }

    public class FormMetadata
    {
        public string Id => BusinessInfo.GetForm().Id;
        public BusinessInfo BusinessInfo { get; } = new BusinessInfo();
        public List<ControlAppearance> Controls { get; } = new List<ControlAppearance>();
        public List<string> PlugIns { get; } = new List<string>();
        public List<string> BuilderPlugIns { get; } = new List<string>();
        public List<string> ListPlugIns { get; } = new List<string>();
        /// <summary>Field keys whose value may stand in one record only.</summary>
        public List<string> Unique { get; } = new List<string>();

        /// <summary>Reads every form file in the Metadata folder beside the running assembly.</summary>
        public static Dictionary<string, FormMetadata> LoadAll()
        {
            var dir = Path.Combine(Path.GetDirectoryName(typeof(FormMetadata).Assembly.Location), "Metadata");
            return Directory.GetFiles(dir, "*.json").Select(f => Parse(JObject.Parse(File.ReadAllText(f))))
                .ToDictionary(m => m.Id, StringComparer.OrdinalIgnoreCase);
        }

        private static FormMetadata Parse(JObject j)
        {
            var meta = new FormMetadata();
            var info = meta.BusinessInfo;
            info.Form = new Form { Id = (string)j["Id"], Name = (string)j["Name"], PkFieldName = (string)j["PrimaryKey"] ?? "FID" };
            info.Entrys.Add(ReadEntity(new HeadEntity { Key = "FBillHead", Name = info.Form.Name, TableName = (string)j["Table"] }, j));
            foreach (JObject e in j["Entries"] ?? new JArray())
            {
                var kind = Type.GetType(typeof(Entity).Namespace + "." + ((string)e["Kind"] ?? "Entry") + "Entity");
                var entity = (Entity)Activator.CreateInstance(kind);
                entity.Key = (string)e["Key"];
                entity.Name = (string)e["Name"];
                entity.TableName = (string)e["Table"];
                entity.PropertyName = (string)e["PropertyName"] ?? entity.Key;
                info.Entrys.Add(ReadEntity(entity, e));
            }
            foreach (JObject c in j["Controls"] ?? new JArray()) meta.Controls.Add(c.ToObject<ControlAppearance>());
            meta.PlugIns.AddRange(Strings(j["PlugIns"]));
            meta.BuilderPlugIns.AddRange(Strings(j["BuilderPlugIns"]));
            meta.ListPlugIns.AddRange(Strings(j["ListPlugIns"]));
            meta.Unique.AddRange(Strings(j["Unique"]));
            return meta;
        }

        private static IEnumerable<string> Strings(JToken t) => t?.Values<string>() ?? Enumerable.Empty<string>();

        private static Entity ReadEntity(Entity entity, JObject j)
        {
            foreach (JObject f in j["Fields"] ?? new JArray())
            {
                var kind = Type.GetType(typeof(Field).Namespace + "." + ((string)f["Kind"] ?? "Text") + "Field", true);
                var field = (Field)Activator.CreateInstance(kind);
                field.Key = (string)f["Key"];
                field.Name = new LocaleValue((string)f["Name"]);
                field.PropertyName = (string)f["PropertyName"] ?? field.Key.Substring(1);
                field.LookUpObjectId = (string)f["LookUp"];
                field.Entity = entity;
                entity.Fields.Add(field);
            }
            return entity;
        }
    }
}

namespace Kingdee.BOS.Core.Metadata.EntityElement
{
    public abstract class Entity
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string TableName { get; set; }
        public string PropertyName { get; set; }
        public List<Field> Fields { get; } = new List<Field>();
    }

    public class HeadEntity : Entity { }
    public class SubHeadEntity : Entity { }
    public class EntryEntity : Entity { }
    public class SubEntryEntity : EntryEntity { }
}

namespace Kingdee.BOS.Core.Metadata.FieldElement
{
    public class Field
    {
        public string Key { get; set; }
        public LocaleValue Name { get; set; }
        public string PropertyName { get; set; }
        public Entity Entity { get; set; }
        /// <summary>The form a base-data field refers to.</summary>
        public string LookUpObjectId { get; set; }
        public override string ToString() => Name?.ToString();
    }

    public class TextField : Field { }
    public class ComboField : Field { }
    public class CheckBoxField : Field { }
    public class DateTimeField : Field { }
    public class DecimalField : Field { }
    public class IntegerField : Field { }
    public class BaseDataField : Field { }
    public class ImageField : Field { }
    public class FileServerField : Field { }
    public class AttachmentField : Field { }
    public class AttachmentCountField : Field { }
    public class BusinessFlowField : Field { }
    public class ColorField : Field { }
    public class XMLField : Field { }
    public class MultiXMLField : XMLField { }
    public class TextDBEncryptField : Field { }
    public class AmountDBEncryptField : Field { }
    public class BasePropertyField : Field { }
    public class ProxyField : Field { }
    public class FlexValueField : Field { }
}
