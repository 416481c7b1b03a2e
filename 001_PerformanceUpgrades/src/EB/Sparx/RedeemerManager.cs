using System;
using System.Collections.Generic;

namespace EB.Sparx
{
    /// <summary>
    /// How redeemer items are shown: the game's redeemer translators (every IRedeemerTranslator in
    /// the game, made once on Initialize) hand out display mappings; the first mapping that matches
    /// an item gives its texture, label and description, and an item no mapping matches gets empty
    /// strings.
    /// </summary>
    public class RedeemerManager : SubSystem
    {
        readonly List<RedeemerDynamicDisplayMapping> _mappings = new List<RedeemerDynamicDisplayMapping>();

        public override void Initialize(Config config)
        {
            foreach (Type type in typeof(IRedeemerTranslator).Assembly.GetTypes())
            {
                if (typeof(IRedeemerTranslator).IsAssignableFrom(type) && !type.IsAbstract && !type.IsInterface)
                {
                    foreach (IRedeemerDisplayMapping mapping in ((IRedeemerTranslator)Activator.CreateInstance(type)).DisplayMappings)
                    {
                        _mappings.Add((RedeemerDynamicDisplayMapping)mapping);
                    }
                }
            }
        }

        public string GetTextureName(RedeemerItem item)
        {
            RedeemerDynamicDisplayMapping mapping = Find(item);
            return mapping != null && mapping.TextureCallback != null ? mapping.TextureCallback(item, null) : string.Empty;
        }

        public string GetLabel(RedeemerItem item)
        {
            RedeemerDynamicDisplayMapping mapping = Find(item);
            return mapping != null && mapping.LabelCallback != null ? mapping.LabelCallback(item) : string.Empty;
        }

        public string GetDescription(RedeemerItem item)
        {
            RedeemerDynamicDisplayMapping mapping = Find(item);
            return mapping != null && mapping.DescCallback != null ? mapping.DescCallback(item) : string.Empty;
        }

        RedeemerDynamicDisplayMapping Find(RedeemerItem item)
        {
            return _mappings.Find(mapping => mapping.Matches(item));
        }

        public override void Connect()
        {
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }
    }
}
