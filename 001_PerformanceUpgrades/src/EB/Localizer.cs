using System;
using System.Collections.Generic;
using System.Globalization;

namespace EB
{
    /// <summary>
    /// The game's text by string id ("ID_UI_…"), read from the string table of the current
    /// language: Resources/Localization/&lt;code&gt;.txt, one "ID=text" a line ("#" starts a
    /// comment, "\n" in a text is a line break, "{0}" … take Format's arguments). An id that is not
    /// in the table stands for itself, so plain text passes through unchanged and a missing string
    /// shows its id.
    /// </summary>
    public static class Localizer
    {
        static Language _language = Language.English;
        static Dictionary<string, string> _strings;

        public static Language Language
        {
            get { return _language; }
            set
            {
                if (_language != value || _strings == null)
                {
                    _language = value;
                    _strings = Load(value);
                }
            }
        }

        public static bool HasString(string id)
        {
            return id != null && Strings.ContainsKey(id);
        }

        public static string GetString(string id)
        {
            string text;
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }
            return Strings.TryGetValue(id, out text) ? text : id;
        }

        /// <summary>Whether id is in the table; text is its string, or null when it is not.</summary>
        public static bool GetString(string id, out string text)
        {
            text = null;
            return id != null && Strings.TryGetValue(id, out text);
        }

        /// <summary>
        /// The string of id with the arguments put in. For an id that is not in the table the
        /// arguments follow the id, so their values still show.
        /// </summary>
        public static string Format(string id, params object[] args)
        {
            string text = GetString(id);
            if (args == null || args.Length == 0)
            {
                return text;
            }
            if (!HasString(id))
            {
                return text + " " + string.Join(" ", args);
            }
            try
            {
                return string.Format(Culture, text, args);
            }
            catch (FormatException)
            {
                Debug.LogError("Localizer: bad format in {0}: {1}", id, text);
                return text;
            }
        }

        /// <summary>
        /// A countdown clock: "H:MM:SS", or "M:SS" without hours. With forceAlwaysInDays a time of
        /// a day or more starts with its days ("2d 3:04:05").
        /// </summary>
        public static string FormatTime(double seconds, bool showHours = true, bool forceAlwaysInDays = false)
        {
            long total = (long)Math.Max(0, Math.Floor(seconds));
            long days = total / 86400;
            if (forceAlwaysInDays && days > 0)
            {
                return Format("ID_UI_DURATION_DAYS_SHORT", days) + " " + string.Format(Culture, "{0}:{1:00}:{2:00}", total / 3600 % 24, total / 60 % 60, total % 60);
            }
            if (showHours)
            {
                return string.Format(Culture, "{0}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
            }
            return string.Format(Culture, "{0}:{1:00}", total / 60, total % 60);
        }

        /// <summary>
        /// A length of time in its two largest units ("2d 3h", "4m 5s"); without seconds the
        /// smallest unit is minutes.
        /// </summary>
        public static string FormatDuration(double seconds, bool showSeconds = true)
        {
            long total = (long)Math.Max(0, Math.Floor(seconds));
            long[] values = { total / 86400, total / 3600 % 24, total / 60 % 60, total % 60 };
            string[] ids = { "ID_UI_DURATION_DAYS_SHORT", "ID_UI_DURATION_HOURS_SHORT", "ID_UI_DURATION_MINUTES_SHORT", "ID_UI_DURATION_SECONDS_SHORT" };
            int count = showSeconds ? 4 : 3;
            int first = 0;
            while (first < count - 1 && values[first] == 0)
            {
                first++;
            }

            string text = Format(ids[first], values[first]);
            if (first + 1 < count && values[first + 1] != 0)
            {
                text += " " + Format(ids[first + 1], values[first + 1]);
            }
            return text;
        }

        /// <summary>
        /// A race time given in seconds, to the millisecond: "M:SS.mmm" from a minute up, else
        /// "S.mmm"; secondsOnly keeps the seconds form for any length. Negative times keep their sign.
        /// </summary>
        public static string FormatMilliSecondsTime(float seconds, bool secondsOnly = false)
        {
            long ms = (long)Math.Round(Math.Abs((double)seconds) * 1000);
            string sign = seconds < 0 && ms > 0 ? "-" : string.Empty;
            if (!secondsOnly && ms >= 60000)
            {
                return sign + string.Format(Culture, "{0}:{1:00}.{2:000}", ms / 60000, ms / 1000 % 60, ms % 1000);
            }
            return sign + string.Format(Culture, "{0}.{1:000}", ms / 1000, ms % 1000);
        }

        /// <summary>A whole number (rounded), with the language's thousands separators if asked.</summary>
        public static string FormatNumber(double value, bool useSeparators)
        {
            return Math.Round(value).ToString(useSeparators ? "N0" : "F0", Culture);
        }

        public static string FormatInteger(long value, bool useSeparators = false)
        {
            return value.ToString(useSeparators ? "N0" : "D", Culture);
        }

        static Dictionary<string, string> Strings
        {
            get
            {
                if (_strings == null)
                {
                    _strings = Load(_language);
                }
                return _strings;
            }
        }

        static CultureInfo Culture
        {
            get { return CultureInfo.InvariantCulture; }
        }

        /// <summary>The file name of a language's table; English ("en") is the only one shipped.</summary>
        static string Code(Language language)
        {
            return "en";
        }

        static Dictionary<string, string> Load(Language language)
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            UnityEngine.TextAsset table = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Localization/" + Code(language));
            if (table == null)
            {
                Debug.LogWarning("Localizer: no string table for {0}", language);
                return strings;
            }

            foreach (string line in table.text.Split('\n'))
            {
                string entry = line.TrimEnd('\r');
                int split = entry.IndexOf('=');
                if (split > 0 && !entry.StartsWith("#", StringComparison.Ordinal))
                {
                    strings[entry.Substring(0, split).Trim()] = entry.Substring(split + 1).Replace("\\n", "\n");
                }
            }
            return strings;
        }
    }
}
