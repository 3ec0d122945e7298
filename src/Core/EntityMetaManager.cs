/*
 * Turns a form's metadata into a flat description: the form's id, its name and every field of
 * every entity, each field tagged with the key of its entity. That description is built from the
 * cached metadata, while a fresh load is also offered on its own.
 */
using System.Linq;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.FullTextSearch.Model;
using Kingdee.BOS.ServiceHelper;

namespace Kingdee.BOS.FullTextSearch.Core
{
    public class EntityMetaManager
    {
        public FormMetadata GetCachedFormMetaData(Context ctx, string formId) => FormMetaDataCache.GetCachedFormMetaData(ctx, formId);

        /// <summary>The form's metadata read afresh.</summary>
        public FormMetadata GetFormMetaData(Context ctx, string formId) => MetaDataServiceHelper.Load(ctx, formId, true) as FormMetadata;

        /// <summary>The form's id, name and fields, or null for a form that is not known.</summary>
        public EntityMeta GetBillFormMeta(Context ctx, string formId)
        {
            // Reads through the cache, not through GetFormMetaData's fresh load; a null here ends
            // the method before any member is read.
            var meta = GetCachedFormMetaData(ctx, formId);
            if (meta == null) return null;
            // Fields lists the entities' fields in entity order, so a key used in two entities
            // appears twice, told apart only by EntityKey.
            return new EntityMeta
            {
                FormId = meta.Id,
                Name = meta.BusinessInfo.GetForm().Name,
                Fields = meta.BusinessInfo.Entrys.SelectMany(e => e.Fields.Select(f => new EntityFieldMeta { Key = f.Key, Name = f.Name.ToString(), EntityKey = e.Key })).ToList()
            };
        }
    }
}
