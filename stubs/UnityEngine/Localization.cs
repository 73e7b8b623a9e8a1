// Stand-in for Unity's Localization package: there are no string tables, so a LocalizedString
// resolves to its entry key.
namespace UnityEngine.Localization
{
    using UnityEngine.Localization.Tables;

    public class LocalizedString
    {
        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }
        public string GetLocalizedString() => TableEntryReference.Key;
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public string TableCollectionName { get; private set; }
        public static implicit operator TableReference(string tableCollectionName) => new() { TableCollectionName = tableCollectionName };
    }

    public struct TableEntryReference
    {
        public string Key { get; private set; }
        public static implicit operator TableEntryReference(string key) => new() { Key = key };
    }
}
