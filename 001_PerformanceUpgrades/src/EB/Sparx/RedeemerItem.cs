using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// One thing the server grants or takes: a type ("res" resource, "inv" inventory item, "gs" gacha
    /// token, "car", "vucar", "stc" sticker …), the name it applies to (Data, e.g. "hc") and a
    /// quantity. On the wire it is a table {t, n, q} with optional {min, max} (a range of quantities),
    /// {a} (what to do with it) and whatever else the type needs, kept as Source. Two items are the
    /// same item when type and name match, whatever their quantities.
    /// </summary>
    public class RedeemerItem
    {
        public string Type { get; private set; }
        public string Data { get; private set; }
        public int Quantity { get; private set; }
        public int MinQuantity { get; private set; }
        public int MaxQuantity { get; private set; }
        public string Action { get; private set; }
        public Hashtable Source { get; private set; }

        public RedeemerItem(string type, string data, int quantity) : this(type, data, quantity, null)
        {
        }

        public RedeemerItem(string type, string data, int quantity, Hashtable source)
        {
            Type = type;
            Data = data;
            Quantity = quantity;
            MinQuantity = quantity;
            MaxQuantity = quantity;
            Source = source;
        }

        public RedeemerItem(Hashtable source)
        {
            Type = Dot.String("t", source, null);
            Data = Dot.String("n", source, null);
            Quantity = Dot.Integer("q", source, 1);
            MinQuantity = Dot.Integer("min", source, Quantity);
            MaxQuantity = Dot.Integer("max", source, Quantity);
            Action = Dot.String("a", source, null);
            Source = source;
        }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(Type) && !string.IsNullOrEmpty(Data); }
        }

        public bool IsSameItem(RedeemerItem other)
        {
            return other != null && other.Type == Type && other.Data == Data;
        }

        /// <summary>The wire form: Source with t, n and q set from this item.</summary>
        public Hashtable toHashTable()
        {
            Hashtable table = Source != null ? new Hashtable(Source) : new Hashtable();
            table["t"] = Type;
            table["n"] = Data;
            table["q"] = Quantity;
            return table;
        }

        public override bool Equals(object obj)
        {
            return IsSameItem(obj as RedeemerItem);
        }

        public override int GetHashCode()
        {
            return (Type ?? string.Empty).GetHashCode() ^ (Data ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            return Type + ":" + Data + " x" + Quantity;
        }
    }
}
