// Stand-in for the System.Net.Json library (not served by any registry here): named JSON values and collections and a text parser, only the members the launcher calls.
// Parsing uses System.Text.Json's JsonDocument and builds the library's object tree; ToString() writes JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TextJson = System.Text.Json;

namespace System.Net.Json
{
    public abstract class JsonObject
    {
        public string Name { get; set; }

        protected JsonObject(string name)
        {
            Name = name;
        }

        public abstract object GetValue();

        // JSON text of the value only (no name).
        internal abstract void WriteValue(StringBuilder sb);

        // A named value reads "name":value, as inside an object; an unnamed one is plain JSON text.
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(Name)) sb.Append(Quote(Name)).Append(':');
            WriteValue(sb);
            return sb.ToString();
        }

        private static readonly TextJson.JsonSerializerOptions QuoteOptions =
            new TextJson.JsonSerializerOptions { Encoder = Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        internal static string Quote(string s) => TextJson.JsonSerializer.Serialize(s ?? "", QuoteOptions);
    }

    public class JsonStringValue : JsonObject
    {
        public string Value { get; set; }

        public JsonStringValue(string name, string value) : base(name)
        {
            Value = value;
        }

        public JsonStringValue(string value) : this(null, value) { }

        public override object GetValue() => Value;

        internal override void WriteValue(StringBuilder sb) => sb.Append(Value == null ? "null" : Quote(Value));
    }

    public class JsonNumericValue : JsonObject
    {
        public double Value { get; set; }

        public JsonNumericValue(string name, double value) : base(name)
        {
            Value = value;
        }

        public JsonNumericValue(double value) : this(null, value) { }

        public override object GetValue() => Value;

        internal override void WriteValue(StringBuilder sb) => sb.Append(Value.ToString("R", CultureInfo.InvariantCulture));
    }

    public class JsonBooleanValue : JsonObject
    {
        public bool? Value { get; set; }

        public JsonBooleanValue(string name, bool? value) : base(name)
        {
            Value = value;
        }

        public JsonBooleanValue(bool? value) : this(null, value) { }

        public override object GetValue() => Value;

        internal override void WriteValue(StringBuilder sb) => sb.Append(Value == null ? "null" : Value.Value ? "true" : "false");
    }

    public class JsonNullValue : JsonObject
    {
        public JsonNullValue(string name = null) : base(name) { }

        public override object GetValue() => null;

        internal override void WriteValue(StringBuilder sb) => sb.Append("null");
    }

    public abstract class JsonCollection : JsonObject, ICollection<JsonObject>
    {
        protected readonly List<JsonObject> Items = new List<JsonObject>();

        protected JsonCollection(string name) : base(name) { }

        public JsonObject this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        public int Count => Items.Count;
        public bool IsReadOnly => false;
        public void Add(JsonObject item) => Items.Add(item);
        public void Clear() => Items.Clear();
        public bool Contains(JsonObject item) => Items.Contains(item);
        public void CopyTo(JsonObject[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);
        public bool Remove(JsonObject item) => Items.Remove(item);
        public IEnumerator<JsonObject> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();

        public override object GetValue() => Items;
    }

    public class JsonArrayCollection : JsonCollection
    {
        public JsonArrayCollection() : base(null) { }

        public JsonArrayCollection(string name) : base(name) { }

        internal override void WriteValue(StringBuilder sb)
        {
            sb.Append('[');
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                Items[i].WriteValue(sb);
            }
            sb.Append(']');
        }
    }

    public class JsonObjectCollection : JsonCollection
    {
        public JsonObjectCollection() : base(null) { }

        public JsonObjectCollection(string name) : base(name) { }

        // First member of that name, or null.
        public JsonObject this[string name] => Items.FirstOrDefault(o => o.Name == name);

        internal override void WriteValue(StringBuilder sb)
        {
            sb.Append('{');
            for (int i = 0; i < Items.Count; i++)
            {
                if (i > 0) sb.Append(',');
                sb.Append(Quote(Items[i].Name)).Append(':');
                Items[i].WriteValue(sb);
            }
            sb.Append('}');
        }
    }

    public class JsonTextParser
    {
        // Parses JSON text; an object comes back as an unnamed JsonObjectCollection, an array as a JsonArrayCollection.
        // Throws FormatException on invalid text.
        public JsonObject Parse(string text)
        {
            try
            {
                using (var doc = TextJson.JsonDocument.Parse(text ?? ""))
                {
                    return Build(null, doc.RootElement);
                }
            }
            catch (TextJson.JsonException e)
            {
                throw new FormatException("Invalid JSON text: " + e.Message, e);
            }
        }

        private static JsonObject Build(string name, TextJson.JsonElement e)
        {
            switch (e.ValueKind)
            {
                case TextJson.JsonValueKind.Object:
                    var obj = new JsonObjectCollection(name);
                    foreach (var p in e.EnumerateObject()) obj.Add(Build(p.Name, p.Value));
                    return obj;
                case TextJson.JsonValueKind.Array:
                    var arr = new JsonArrayCollection(name);
                    foreach (var item in e.EnumerateArray()) arr.Add(Build(null, item));
                    return arr;
                case TextJson.JsonValueKind.String:
                    return new JsonStringValue(name, e.GetString());
                case TextJson.JsonValueKind.Number:
                    return new JsonNumericValue(name, e.GetDouble());
                case TextJson.JsonValueKind.True:
                case TextJson.JsonValueKind.False:
                    return new JsonBooleanValue(name, e.GetBoolean());
                default:
                    return new JsonNullValue(name);
            }
        }
    }
}
