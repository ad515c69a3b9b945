// Stand-in for the Unity Localization package (not available here): locales (en, ko, zh-Hant), string tables
// read once from Resources/Localization/<Table>.json ({ "Key": { "en": "...", "ko": "...", "zh-Hant": "..." } }),
// LocalizationSettings, LocalizedString and the LocalizeStringEvent component. Entries are formatted with
// string.Format ({0}, {1}...) when arguments are given; operations complete at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    [Serializable]
    public struct LocaleIdentifier : IEquatable<LocaleIdentifier>
    {
        private readonly string code;

        public LocaleIdentifier(string code)
        {
            this.code = code;
        }

        public LocaleIdentifier(CultureInfo culture) : this(culture?.Name)
        {
        }

        public string Code => code;

        public CultureInfo CultureInfo
        {
            get
            {
                if (string.IsNullOrEmpty(code)) return null;
                try { return CultureInfo.GetCultureInfo(code); }
                catch (CultureNotFoundException) { return null; }
            }
        }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public static implicit operator LocaleIdentifier(CultureInfo culture) => new LocaleIdentifier(culture);
        public static bool operator ==(LocaleIdentifier a, LocaleIdentifier b) => a.Equals(b);
        public static bool operator !=(LocaleIdentifier a, LocaleIdentifier b) => !a.Equals(b);
        public bool Equals(LocaleIdentifier other) => string.Equals(code ?? "", other.code ?? "", StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is LocaleIdentifier other && Equals(other);
        public override int GetHashCode() => (code ?? "").ToLowerInvariant().GetHashCode();
        public override string ToString() => $"{CultureInfo?.EnglishName ?? "Custom"}({code})";
    }

    public class Locale : Object
    {
        public LocaleIdentifier Identifier { get; set; }
        public ushort SortOrder { get; set; }

        public string LocaleName
        {
            get => name;
            set => name = value;
        }

        public static Locale CreateLocale(string code) => CreateLocale(new LocaleIdentifier(code));

        public static Locale CreateLocale(LocaleIdentifier identifier) => new Locale { Identifier = identifier, name = identifier.ToString() };

        public override string ToString() => LocaleName;
    }

    // A reference to one entry of a string table; while it has StringChanged handlers it calls them with the
    // formatted text at once, again when the selected locale, the reference or the arguments change.
    [Serializable]
    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);

        private TableReference tableReference;
        private TableEntryReference tableEntryReference;
        [NonSerialized] private IList<object> arguments;
        [NonSerialized] private ChangeHandler handlers;

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            this.tableReference = tableReference;
            tableEntryReference = entryReference;
        }

        public TableReference TableReference
        {
            get => tableReference;
            set
            {
                tableReference = value;
                ForceUpdate();
            }
        }

        public TableEntryReference TableEntryReference
        {
            get => tableEntryReference;
            set
            {
                tableEntryReference = value;
                ForceUpdate();
            }
        }

        public IList<object> Arguments
        {
            get => arguments;
            set
            {
                arguments = value;
                ForceUpdate();
            }
        }

        public bool IsEmpty => tableEntryReference.ReferenceType == TableEntryReference.Type.Empty;
        public bool HasChangeHandler => handlers != null;

        public event ChangeHandler StringChanged
        {
            add
            {
                if (value == null) return;
                if (handlers == null) LocalizationSettings.LocaleChangedInternal += ForceUpdate;
                handlers += value;
                if (!IsEmpty) Call(value);
            }
            remove
            {
                if (handlers == null) return;
                handlers -= value;
                if (handlers == null) LocalizationSettings.LocaleChangedInternal -= ForceUpdate;
            }
        }

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            tableReference = table;
            tableEntryReference = entry;
            ForceUpdate();
        }

        public bool RefreshString()
        {
            if (handlers == null) return false;
            ForceUpdate();
            return true;
        }

        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(tableReference, tableEntryReference, arguments, null);

        public string GetLocalizedString(params object[] args) => LocalizationSettings.StringDatabase.GetLocalizedString(tableReference, tableEntryReference, (IList<object>)args);

        public AsyncOperationHandle<string> GetLocalizedStringAsync() => AsyncOperationBase<string>.FromResult(GetLocalizedString());

        internal LocalizedString Copy() => new LocalizedString(tableReference, tableEntryReference);

        private void ForceUpdate()
        {
            if (handlers == null || IsEmpty) return;
            Call(handlers);
        }

        // A handler's exception is logged, as Unity does when a table load calls it back.
        private void Call(ChangeHandler handler)
        {
            try { handler(GetLocalizedString()); }
            catch (Exception e) { Debug.LogException(e); }
        }

        public override string ToString() => $"{tableReference}/{tableEntryReference}";
    }
}

namespace UnityEngine.Localization.Tables
{
    [Serializable]
    public struct TableReference : IEquatable<TableReference>
    {
        public enum Type
        {
            Empty,
            Guid,
            Name
        }

        private readonly string tableCollectionName;

        private TableReference(string name)
        {
            tableCollectionName = name;
        }

        public Type ReferenceType => string.IsNullOrEmpty(tableCollectionName) ? Type.Empty : Type.Name;
        public string TableCollectionName => tableCollectionName;
        public System.Guid TableCollectionNameGuid => System.Guid.Empty;

        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
        public bool Equals(TableReference other) => tableCollectionName == other.tableCollectionName;
        public override bool Equals(object obj) => obj is TableReference other && Equals(other);
        public override int GetHashCode() => tableCollectionName?.GetHashCode() ?? 0;
        public override string ToString() => ReferenceType == Type.Empty ? "Empty" : tableCollectionName;
    }

    [Serializable]
    public struct TableEntryReference : IEquatable<TableEntryReference>
    {
        public enum Type
        {
            Empty,
            Name,
            Id
        }

        private readonly string key;
        private readonly long keyId;

        private TableEntryReference(string key, long keyId)
        {
            this.key = key;
            this.keyId = keyId;
        }

        public Type ReferenceType => !string.IsNullOrEmpty(key) ? Type.Name : keyId != 0 ? Type.Id : Type.Empty;
        public string Key => key;
        public long KeyId => keyId;

        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key, 0);
        public static implicit operator TableEntryReference(long keyId) => new TableEntryReference(null, keyId);
        public bool Equals(TableEntryReference other) => key == other.key && keyId == other.keyId;
        public override bool Equals(object obj) => obj is TableEntryReference other && Equals(other);
        public override int GetHashCode() => key?.GetHashCode() ?? keyId.GetHashCode();

        public override string ToString() =>
            ReferenceType == Type.Name ? key : ReferenceType == Type.Id ? keyId.ToString(CultureInfo.InvariantCulture) : "Empty";
    }

    public class StringTableEntry
    {
        internal StringTableEntry(StringTable table, string key, string value)
        {
            Table = table;
            Key = key;
            Value = value;
        }

        public StringTable Table { get; }
        public string Key { get; }
        public string Value { get; set; }
        public string LocalizedValue => Value;
        public bool IsSmart => Value != null && Value.Contains('{');

        public string GetLocalizedString() => Value;

        public string GetLocalizedString(params object[] args) => StringTables.Format(Value, args, Table.LocaleIdentifier);

        public override string ToString() => $"{Key}: {Value}";
    }

    // The entries of one table in one locale.
    public class StringTable : Object
    {
        private readonly Dictionary<string, StringTableEntry> entries = new Dictionary<string, StringTableEntry>();

        public StringTable()
        {
        }

        internal StringTable(string tableCollectionName, LocaleIdentifier locale)
        {
            TableCollectionName = tableCollectionName;
            LocaleIdentifier = locale;
            name = $"{tableCollectionName}_{locale.Code}";
        }

        public string TableCollectionName { get; set; }
        public LocaleIdentifier LocaleIdentifier { get; set; }
        public int Count => entries.Count;
        public ICollection<StringTableEntry> Values => entries.Values;

        public StringTableEntry GetEntry(string key) => key != null && entries.TryGetValue(key, out var entry) ? entry : null;

        public StringTableEntry GetEntry(TableEntryReference entryReference) => GetEntry(entryReference.Key);

        public StringTableEntry AddEntry(string key, string localized)
        {
            var entry = new StringTableEntry(this, key, localized);
            entries[key] = entry;
            return entry;
        }
    }

    // The table files: table name -> key -> locale code -> text, read once from Resources/Localization.
    internal static class StringTables
    {
        public const string FallbackCode = "en";
        private static Dictionary<string, Dictionary<string, Dictionary<string, string>>> tables;
        private static readonly Dictionary<(string, string), StringTable> localized = new Dictionary<(string, string), StringTable>();
        private static readonly HashSet<string> reported = new HashSet<string>();
        private static readonly object gate = new object();

        public static string Folder => Path.Combine(Resources.Root, "Localization");

        public static Dictionary<string, Dictionary<string, Dictionary<string, string>>> All
        {
            get
            {
                lock (gate) return tables ??= Load();
            }
        }

        private static Dictionary<string, Dictionary<string, Dictionary<string, string>>> Load()
        {
            var result = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>(StringComparer.Ordinal);
            if (!Directory.Exists(Folder))
            {
                Debug.LogWarning($"[Localization] no string tables at {Folder}");
                return result;
            }
            var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
            foreach (var file in Directory.GetFiles(Folder, "*.json").OrderBy(f => f, StringComparer.Ordinal))
            {
                var table = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
                try
                {
                    using var doc = JsonDocument.Parse(File.ReadAllText(file), options);
                    foreach (var entry in doc.RootElement.EnumerateObject())
                    {
                        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var v in entry.Value.EnumerateObject()) values[v.Name] = v.Value.GetString();
                        table[entry.Name] = values;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[Localization] cannot read {file}: {e.Message}");
                }
                result[Path.GetFileNameWithoutExtension(file)] = table;
            }
            return result;
        }

        // The text of a key in a locale (falling back to English); an empty table name searches every table.
        public static bool TryGet(string table, string key, string code, out string value)
        {
            value = null;
            if (string.IsNullOrEmpty(key)) return false;
            IEnumerable<Dictionary<string, Dictionary<string, string>>> search;
            if (!string.IsNullOrEmpty(table)) search = All.TryGetValue(table, out var t) ? new[] { t } : Array.Empty<Dictionary<string, Dictionary<string, string>>>();
            else search = All.Values;
            foreach (var t in search)
            {
                if (!t.TryGetValue(key, out var values)) continue;
                if (code != null && values.TryGetValue(code, out value) && value != null) return true;
                if (values.TryGetValue(FallbackCode, out value) && value != null) return true;
            }
            return false;
        }

        public static StringTable Table(string table, LocaleIdentifier locale)
        {
            if (string.IsNullOrEmpty(table) || !All.TryGetValue(table, out var entries)) return null;
            lock (gate)
            {
                if (localized.TryGetValue((table, locale.Code), out var st)) return st;
                st = new StringTable(table, locale);
                foreach (var key in entries.Keys)
                {
                    if (TryGet(table, key, locale.Code, out var value)) st.AddEntry(key, value);
                }
                localized[(table, locale.Code)] = st;
                return st;
            }
        }

        public static string Format(string value, IList<object> args, LocaleIdentifier locale)
        {
            if (value == null || args == null || args.Count == 0) return value;
            try { return string.Format(locale.CultureInfo ?? CultureInfo.InvariantCulture, value, args.ToArray()); }
            catch (FormatException e)
            {
                Debug.LogWarning($"[Localization] cannot format \"{value}\": {e.Message}");
                return value;
            }
        }

        public static void ReportMissing(string table, string key, string code)
        {
            lock (gate)
            {
                if (!reported.Add($"{table}/{key}/{code}")) return;
            }
            Debug.LogWarning($"[Localization] no entry '{key}' in table '{table}' ({code})");
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
        Locale GetLocale(LocaleIdentifier id);
        void AddLocale(Locale locale);
        bool RemoveLocale(Locale locale);
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => l.Identifier == id);

        public Locale GetLocale(string code) => GetLocale(new LocaleIdentifier(code));

        public Locale GetLocale(SystemLanguage systemLanguage)
        {
            switch (systemLanguage)
            {
                case SystemLanguage.Korean:
                    return GetLocale("ko");
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseTraditional:
                    return GetLocale("zh-Hant");
                case SystemLanguage.English:
                    return GetLocale("en");
                default:
                    return null;
            }
        }

        public void AddLocale(Locale locale)
        {
            if (locale != null && GetLocale(locale.Identifier) == null) Locales.Add(locale);
        }

        public bool RemoveLocale(Locale locale) => Locales.Remove(locale);
    }

    public class LocalizedStringDatabase
    {
        // The table used when a reference names none; empty = every table is searched for the key.
        public TableReference DefaultTable { get; set; }

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference) =>
            GetLocalizedString(tableReference, tableEntryReference, (IList<object>)null, null);

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale) =>
            GetLocalizedString(tableReference, tableEntryReference, (IList<object>)null, locale);

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, params object[] arguments) =>
            GetLocalizedString(tableReference, tableEntryReference, (IList<object>)arguments, null);

        public string GetLocalizedString(TableEntryReference tableEntryReference, Locale locale = null) =>
            GetLocalizedString(DefaultTable, tableEntryReference, (IList<object>)null, locale);

        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference, IList<object> arguments, Locale locale = null)
        {
            var table = tableReference.ReferenceType == TableReference.Type.Empty ? DefaultTable.TableCollectionName : tableReference.TableCollectionName;
            var key = tableEntryReference.ReferenceType == TableEntryReference.Type.Id
                ? tableEntryReference.KeyId.ToString(CultureInfo.InvariantCulture)
                : tableEntryReference.Key;
            var id = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier ?? new LocaleIdentifier(StringTables.FallbackCode);
            if (!StringTables.TryGet(table, key, id.Code, out var value))
            {
                StringTables.ReportMissing(table, key, id.Code);
                return string.IsNullOrEmpty(table) ? $"No translation found for '{key}'" : $"No translation found for '{key}' in {table}";
            }
            return StringTables.Format(value, arguments, id);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(TableReference tableReference, TableEntryReference tableEntryReference, Locale locale = null) =>
            AsyncOperationBase<string>.FromResult(GetLocalizedString(tableReference, tableEntryReference, (IList<object>)null, locale));

        public StringTable GetTable(TableReference tableReference, Locale locale = null)
        {
            var table = tableReference.ReferenceType == TableReference.Type.Empty ? DefaultTable.TableCollectionName : tableReference.TableCollectionName;
            var id = (locale ?? LocalizationSettings.SelectedLocale)?.Identifier ?? new LocaleIdentifier(StringTables.FallbackCode);
            return StringTables.Table(table, id);
        }

        public AsyncOperationHandle<StringTable> GetTableAsync(TableReference tableReference, Locale locale = null)
        {
            var table = GetTable(tableReference, locale);
            if (table != null) return AsyncOperationBase<StringTable>.FromResult(table);
            Debug.LogWarning($"[Localization] no string table '{tableReference}'");
            return AsyncOperationBase<StringTable>.FromResult(null, $"Could not find table '{tableReference}'");
        }
    }

    public class LocalizationSettings : Object
    {
        private static readonly object gate = new object();
        private static LocalizationSettings instance;
        private static LocalizedStringDatabase stringDatabase;
        private static LocalesProvider availableLocales;
        private static Locale selectedLocale;
        private static AsyncOperationHandle<LocalizationSettings> initializationOperation;

        public static event Action<Locale> SelectedLocaleChanged;

        // LocalizedStrings with handlers hear of a new locale before the public event is raised.
        internal static event Action LocaleChangedInternal;

        public static bool HasSettings => true;

        public static LocalizationSettings Instance
        {
            get
            {
                Init();
                return instance;
            }
        }

        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation
        {
            get
            {
                Init();
                return initializationOperation;
            }
        }

        public static LocalizedStringDatabase StringDatabase
        {
            get
            {
                Init();
                return stringDatabase;
            }
        }

        public static LocalesProvider AvailableLocales
        {
            get
            {
                Init();
                return availableLocales;
            }
        }

        public static Locale ProjectLocale => AvailableLocales.GetLocale(StringTables.FallbackCode);

        public static Locale SelectedLocale
        {
            get => Instance.GetSelectedLocale();
            set => Instance.SetSelectedLocale(value);
        }

        public static AsyncOperationHandle<Locale> SelectedLocaleAsync => AsyncOperationBase<Locale>.FromResult(SelectedLocale);

        private static void Init()
        {
            lock (gate)
            {
                if (instance != null) return;
                var locales = new LocalesProvider();
                locales.AddLocale(new Locale { Identifier = "en", name = "English (en)" });
                locales.AddLocale(new Locale { Identifier = "ko", name = "Korean (ko)" });
                locales.AddLocale(new Locale { Identifier = "zh-Hant", name = "Chinese (Traditional) (zh-Hant)" });
                availableLocales = locales;
                stringDatabase = new LocalizedStringDatabase();
                selectedLocale = locales.GetLocale(StringTables.FallbackCode);
                _ = StringTables.All;
                instance = new LocalizationSettings { name = "Localization Settings" };
                initializationOperation = AsyncOperationBase<LocalizationSettings>.FromResult(instance);
            }
        }

        public Locale GetSelectedLocale() => selectedLocale;

        // Selecting another locale refreshes every active LocalizedString, then raises SelectedLocaleChanged.
        public void SetSelectedLocale(Locale locale)
        {
            if (ReferenceEquals(locale, selectedLocale)) return;
            selectedLocale = locale;
            Debug.Log($"[Localization] selected locale: {(locale != null ? locale.Identifier.Code : "none")}");
            Raise(LocaleChangedInternal, h => ((Action)h)());
            Raise(SelectedLocaleChanged, h => ((Action<Locale>)h)(locale));
        }

        private static void Raise(Delegate handlers, Action<Delegate> call)
        {
            if (handlers == null) return;
            foreach (var h in handlers.GetInvocationList())
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public class UnityEventString : UnityEngine.Events.UnityEvent<string>
    {
    }
}

namespace UnityEngine.Localization.Components
{
    using UnityEngine.Localization.Events;

    // Shows a LocalizedString: while enabled it formats the entry whenever the locale, the reference or the
    // arguments change, puts the text on the TMP_Text or UI.Text of its GameObject (the inspector binding
    // in Unity) and raises OnUpdateString.
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class LocalizeStringEvent : MonoBehaviour
    {
        private LocalizedString stringReference;
        private UnityEventString updateString;
        private bool registered;

        // The component these belong to; Instantiate copies the fields, so a copy makes its own.
        private int ownerId;

        public LocalizeStringEvent()
        {
            stringReference = new LocalizedString();
            updateString = new UnityEventString();
            ownerId = GetInstanceID();
        }

        public LocalizedString StringReference
        {
            get
            {
                Own();
                return stringReference;
            }
            set
            {
                Own();
                bool wasRegistered = registered;
                Unregister();
                stringReference = value ?? new LocalizedString();
                if (wasRegistered) Register();
            }
        }

        public UnityEventString OnUpdateString
        {
            get
            {
                Own();
                return updateString;
            }
            set
            {
                Own();
                updateString = value ?? new UnityEventString();
            }
        }

        public void RefreshString()
        {
            Own();
            stringReference.RefreshString();
        }

        public string GetLocalizedString() => StringReference.GetLocalizedString();

        public void SetTable(string tableReference) => StringReference.TableReference = tableReference;

        public void SetEntry(string entryName) => StringReference.TableEntryReference = entryName;

        protected virtual void OnEnable()
        {
            Own();
            Register();
        }

        protected virtual void OnDisable() => Unregister();

        protected virtual void OnDestroy() => Unregister();

        protected virtual void UpdateString(string value)
        {
            var tmp = GetComponent<TMPro.TMP_Text>();
            if (tmp != null) tmp.text = value;
            else
            {
                var text = GetComponent<UnityEngine.UI.Text>();
                if (text != null) text.text = value;
            }
            updateString.Invoke(value);
        }

        private void Own()
        {
            if (ownerId == GetInstanceID()) return;
            ownerId = GetInstanceID();
            stringReference = stringReference?.Copy() ?? new LocalizedString();
            updateString = new UnityEventString();
            registered = false;
        }

        private void Register()
        {
            if (registered) return;
            registered = true;
            stringReference.StringChanged += UpdateString;
        }

        private void Unregister()
        {
            if (!registered) return;
            registered = false;
            stringReference.StringChanged -= UpdateString;
        }
    }
}
