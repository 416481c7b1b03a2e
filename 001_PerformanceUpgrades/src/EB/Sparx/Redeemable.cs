using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// A grant to be redeemed on the server: its data is posted to urlPath by the RedeemablesManager,
    /// and OnRedeemed gets the outcome.
    /// </summary>
    public class Redeemable
    {
        /// <summary>Redeem data put together by the caller, copied in by AddData(null, data).</summary>
        public class RedeemerCopyData : Dictionary<string, object>
        {
        }

        public string urlPath;

        public Hashtable Data { get; private set; }
        public ResultRedeemerResult Result { get; private set; }

        public Redeemable()
        {
            Data = new Hashtable();
        }

        /// <summary>Sets one value; with a null key, copies all entries of the value (a dictionary) as they are now.</summary>
        public void AddData(string key, object value)
        {
            if (key == null)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    Data[entry.Key] = entry.Value;
                }
            }
            else
            {
                Data[key] = value;
            }
        }

        public void OnRedeemed(ResultRedeemerResult result)
        {
            Result = result;
        }
    }
}
