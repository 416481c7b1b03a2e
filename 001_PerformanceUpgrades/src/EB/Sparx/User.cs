using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// A player as the server describes it ({"id", "name"}). When the server makes names unique
    /// it adds a postfix after NamePostfixSeparator ("Sam#1234"); ShortName is the name without it.
    /// </summary>
    public class User
    {
        public const char NamePostfixSeparator = '#';

        public Id Id { get; private set; }
        public string Name { get; private set; }

        public User(Hashtable data)
        {
            Id = new Id(Dot.Find("id", data));
            Name = Dot.String("name", data, string.Empty);
        }

        public bool HasName { get { return !string.IsNullOrEmpty(Name); } }

        public string ShortName { get { return ShortNameOf(Name); } }

        public string NamePostfix
        {
            get
            {
                int at = Name.LastIndexOf(NamePostfixSeparator);
                return at >= 0 ? Name.Substring(at + 1) : string.Empty;
            }
        }

        public static string ShortNameOf(string name)
        {
            if (name == null)
            {
                return null;
            }
            int at = name.LastIndexOf(NamePostfixSeparator);
            return at >= 0 ? name.Substring(0, at) : name;
        }
    }
}
