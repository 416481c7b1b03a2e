using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace EB.Sparx
{
    /// <summary>
    /// The server's tuning, a tree from the login data ("tuningData"): Apply sets a field of the
    /// game's tuning objects to the value at a Dot path in it, and leaves the field alone where the
    /// server has none.
    /// </summary>
    public class TuningManager : SubSystem
    {
        Hashtable _data = new Hashtable();

        public override void Connect()
        {
            _data = Dot.Object("tuningData", Hub.LoginManager.LoginData, new Hashtable());
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        /// <summary>Sets field of obj from the value at key; an enum may come as its name or number.</summary>
        public void Apply(object obj, FieldInfo field, string key)
        {
            object value = Dot.Find(key, _data);
            if (value == null)
            {
                return;
            }
            try
            {
                if (field.FieldType.IsEnum)
                {
                    value = value is string ? Enum.Parse(field.FieldType, (string)value, true) : Enum.ToObject(field.FieldType, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    value = Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e)
            {
                if (!(e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException))
                {
                    throw;
                }
                EB.Debug.LogWarning("TuningManager: " + key + " = " + value + " does not fit " + field.FieldType.Name);
                return;
            }
            field.SetValue(obj, value);
        }
    }
}
