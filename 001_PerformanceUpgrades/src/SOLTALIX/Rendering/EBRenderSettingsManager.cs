/*
 * A lazily built single instance keeps the registered settings in registration order. Reading the
 * current settings first prunes null entries, and registering new ones warns the previous top
 * through WillUnload.
 */
using System.Collections.Generic;

namespace SOLTALIX.Rendering
{
    /// <summary>
    /// Keeps the loaded scenes' render settings; the last one registered (and not destroyed) is
    /// current. The settings it replaces are unloaded.
    /// </summary>
    public class EBRenderSettingsManager
    {
        private static EBRenderSettingsManager _instance;

        private readonly List<EBRenderSettingsBase> _settings = new List<EBRenderSettingsBase>();

        public static EBRenderSettingsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EBRenderSettingsManager();
                }
                return _instance;
            }
        }

        public EBRenderSettingsBase GetCurrentRenderSettings()
        {
            // Pruning first means that when the top entry is null, the entry below it becomes
            // current again.
            _settings.RemoveAll(settings => settings == null);
            return _settings.Count > 0 ? _settings[_settings.Count - 1] : null;
        }

        public void Register(EBRenderSettingsBase settings)
        {
            // Registering settings already in the list does nothing: it neither moves them to the
            // top nor unloads the current settings.
            if (_settings.Contains(settings))
            {
                return;
            }
            // After WillUnload the previous settings stay in the list below the new ones.
            EBRenderSettingsBase previous = GetCurrentRenderSettings();
            if (previous != null)
            {
                previous.WillUnload();
            }
            _settings.Add(settings);
        }
    }
}
