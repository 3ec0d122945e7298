// Stands in for the host platform: its data objects, whose property names are matched without regard to case.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Orm.Metadata.DataEntity;

namespace Kingdee.BOS.Orm.Metadata.DataEntity
{
    public class DynamicProperty
    {
        public string Name { get; set; }
        /// <summary>The row type of an entry property; null for a plain value.</summary>
        public DynamicObjectType ItemType { get; set; }
    }

    public class DynamicObjectType
    {
        public DynamicObjectType(string name) { Name = name; }
        public string Name { get; }
        public List<DynamicProperty> Properties { get; } = new List<DynamicProperty>();
        /// <summary>The form whose head or entry this type maps, with the entity it stands for.</summary>
        public BusinessInfo BusinessInfo { get; set; }
        public Core.Metadata.EntityElement.Entity Entity { get; set; }
    }
}

namespace Kingdee.BOS.Orm.DataEntity
{
    public class DynamicObject
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public DynamicObject(DynamicObjectType type)
        {
            DynamicObjectType = type;
            foreach (var p in type.Properties)
                if (p.ItemType != null) _values[p.Name] = new DynamicObjectCollection(p.ItemType, this);
        }

        public DynamicObjectType DynamicObjectType { get; }

        public object this[string name]
        {
            get => _values.TryGetValue(name, out var v) ? v : null;
            set => _values[name] = value;
        }

        public bool Contains(string name) => _values.ContainsKey(name);
    }

    public class DynamicObjectCollection : Collection<DynamicObject>
    {
        public DynamicObjectCollection(DynamicObjectType itemType, DynamicObject parent)
        {
            DynamicCollectionItemPropertyType = itemType;
            Parent = parent;
        }

        public DynamicObjectType DynamicCollectionItemPropertyType { get; }
        public DynamicObject Parent { get; }
    }
}
