/*
 * Wraps one raw stat value and reads it either as an int or as text, using the invariant culture
 * for both.
 */
using System;
using System.Globalization;

namespace EB.Sparx
{
    /// <summary>One value of a crew's or member's stats, as a number or as text.</summary>
    public class AllianceStat
    {
        readonly object _value;

        public AllianceStat(object value)
        {
            _value = value;
        }

        public int intValue
        {
            get
            {
                double number;
                // Any value that prints as a number counts, e.g. "12.9" gives 12 by truncation;
                // null or non-numeric text gives 0.
                return _value != null && double.TryParse(Convert.ToString(_value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
            }
        }

        public string stringValue
        {
            get { return _value != null ? Convert.ToString(_value, CultureInfo.InvariantCulture) : string.Empty; }
        }
    }
}
