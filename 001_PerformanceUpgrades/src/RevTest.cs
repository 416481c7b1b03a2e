/*
 * Provides an on-screen test harness that loads engine sound model files and drives them either
 * from a physics simulation or from hand-set sliders. The right window lists the assigned text
 * assets, filtered by the current output sample rate. Picking a file unloads any running model and
 * its audio sources, adds a fresh RevEngineModel component and builds a SolvoTra simulation from
 * that model's header. Each frame, Update pushes values into the model, either from the simulation
 * output (auto feed) or straight from the slider fields (manual feed). The speaker mode and sample
 * rate buttons tear down the model, change the audio settings, then rebuild it from the same
 * selection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Used to load REV accel decel and decel without burble files for quick iteration
/// </summary>
public class RevTest : MonoBehaviour {

  private const float HI_RES_BUTTON_SIZE = 70f;
  private const float LOW_RES_BUTTON_SIZE = 35f;
  /// <summary>
  /// These bounds set the auto-feed slider's range: values below zero act as brake and values above
  /// zero act as throttle.
  /// </summary>
  private const float MIN_THROTTLE = -0.3f;
  private const float MAX_THROTTLE = 0.8f;

  /// <summary>
  /// A file whose name contains "48" is listed only at 48000 Hz output, and any other file only at
  /// other rates.
  /// </summary>
  public List<TextAsset> _modFiles = new List<TextAsset>();

  private bool _useManualFeed;
  private RevEngineModel _revEngineModel;

  private float _volume = 0.5f;
  private float _throttle;
  private float _rpm;
  private float _rpmThrottle;
  private int _gear;
  private float _velocity;
  private bool _rpmThrottleEnabled;
  private float _load = 0.8f;
  private bool _manualFeedLoad;

  private SolvoTra.PhysicsUpdateParams _physicsUpdateParams;
  private SolvoTra.PhysicsSimulation _physicsSimulation;

  private Vector2 _soundListScrollPosition = new Vector2();
  private Vector2 _leftPanelScrollPosition = new Vector2();

  private float _buttonSize = LOW_RES_BUTTON_SIZE;
  private float _sliderButtonSize = 50f;

  /// <summary>
  /// A value of -1 means nothing is selected; the load and title code check for it before indexing
  /// _modFiles.
  /// </summary>
  private int _currentSelectedModFile = -1;

  private void Awake() {
    _buttonSize = LOW_RES_BUTTON_SIZE;
    // Retina displays get the larger button size.
    if (Misc.IsRetina()) {
      _buttonSize = HI_RES_BUTTON_SIZE;
    }
  }

  /// <summary>
  /// Returns without loading for -1 or an index past the list. Callers that have already unloaded
  /// pass false to skip a second teardown. Initialize must run before the simulation is built,
  /// because the simulation reads the model header's vehicle control data.
  /// </summary>
  private void LoadCurrentRevFile(bool unloadRunningRevFile = true) {
    if (_currentSelectedModFile == -1) {
      return;
    }
    if (_currentSelectedModFile >= _modFiles.Count) {
      return;
    }

    if (unloadRunningRevFile) {
      UnloadRunningRevFile();
    }


    _revEngineModel = gameObject.AddComponent<RevEngineModel>();
    _revEngineModel.Initialize(_modFiles[_currentSelectedModFile], 1.0f, false);
    _revEngineModel.ToggleMute(false);
    _physicsSimulation = new SolvoTra.PhysicsSimulation(_revEngineModel._accelDecelModelFileHeader.mVehiclePhysicsControlData);
    _physicsUpdateParams = new SolvoTra.PhysicsUpdateParams();
  }

  /// <summary>
  /// Destroys the model component and every AudioSource on this object and its children, so sources
  /// from an earlier model are removed before a new one is added.
  /// </summary>
  private void UnloadRunningRevFile() {
    // unload _revEngineModel
    if (_revEngineModel != null) {
      DestroyImmediate(_revEngineModel);
    }
    // Unload all children and components with audio sources
    var components = gameObject.GetComponentsInChildren<AudioSource>();
    foreach (var component in components) {
      DestroyImmediate(component);
    }
  }

  private void Update() {
    if (_useManualFeed) {
      UpdateManualFeed();
    }
    else {
      UpdateAutoFeed();
    }
  }

  private void UpdateAutoFeed() {
    if (_revEngineModel == null) {
      return;
    }

    // Brake is normalised by the size of MIN_THROTTLE: a slider value of -0.15 gives brake
    // 0.15/0.3 = 0.5, and -0.3 gives 1.0.
    if (_throttle < 0)
    {
      _physicsUpdateParams.Brake = (_throttle * -1.0f) / -MIN_THROTTLE;
      _physicsUpdateParams.Throttle = 0;
    }
    else if (_throttle >= 0)
    {
      // Throttle is divided by 0.7, not MAX_THROTTLE, so 0.35 gives 0.5 and the top value 0.8
      // gives about 1.14.
      _physicsUpdateParams.Throttle = _throttle / 0.7f;
      _physicsUpdateParams.Brake = 0;
    }

    // Advances the simulation by the frame time. Its throttle, velocity, rpm and gear drive the
    // model, while volume and load still come from the sliders.
    SolvoTra.EngineSimulationUpdateParams engineSimulationUpdateParams = _physicsSimulation.Update(_physicsUpdateParams, Time.deltaTime);

    _revEngineModel.Throttle = engineSimulationUpdateParams.Throttle;
    _revEngineModel.Velocity = engineSimulationUpdateParams.Velocity;
    _revEngineModel.RPM = engineSimulationUpdateParams.Rpm;
    _revEngineModel.Gear = engineSimulationUpdateParams.Gear;
    _revEngineModel.Volume = _volume;
    _revEngineModel.Load = _load;
    _revEngineModel.ManualFeedLoad = _manualFeedLoad;
  }

  private void UpdateManualFeed() {
    if (_revEngineModel == null) {
      return;
    }

    // When enabled, the single RPM Throttle slider overwrites both throttle and rpm so they stay
    // equal; those fields keep that value after the toggle is turned off.
    if (_rpmThrottleEnabled) {
      _rpm = _throttle = _rpmThrottle;
    }

    _revEngineModel.Volume = _volume;
    _revEngineModel.Throttle = _throttle;
    _revEngineModel.RPM = _rpm;
    _revEngineModel.Gear = _gear;
    _revEngineModel.Velocity = _velocity;
    _revEngineModel.Load = _load;
    _revEngineModel.ManualFeedLoad = _manualFeedLoad;
  }

  private void OnGUI() {
    // Left Panel
    GUI.Window(55556, new Rect(5, 5, Screen.width * 0.45f, Screen.height * 0.9f), DrawLeftPanel, string.Empty);

    // Right Panel
    GUI.Window(55557, new Rect(Screen.width * 0.5f, 5, Screen.width * 0.45f, Screen.height * 0.9f), DrawSoundFileSelections, GetFileSelectionTitle());
  }

  private string GetFileSelectionTitle() {
    if (_currentSelectedModFile == -1) {
      return "Select Sound File";
    }
    return _modFiles[_currentSelectedModFile].name;
  }

  private void DrawLeftPanel(int id) {
    // Create mode toggle
    _useManualFeed = GUILayout.Toggle(_useManualFeed, "Manual Feed");

    // Outside the editor the vertical scrollbar is widened to the button size, with left padding
    // of a third of it; a size of 70 gives an integer padding of 23.
    GUIStyle verticalScroll = new GUIStyle(GUI.skin.verticalScrollbar);
    if (Application.isEditor == false) {
      verticalScroll.padding = new RectOffset((int)_buttonSize / 3, 0,0, 0);
      verticalScroll.fixedWidth = _buttonSize;
      verticalScroll.stretchWidth = true;
    }


    // One scroll view holds either the manual or the auto controls, followed by the shared audio
    // options.
    _leftPanelScrollPosition = GUILayout.BeginScrollView(_leftPanelScrollPosition, GUI.skin.horizontalScrollbar, verticalScroll);
    if (_useManualFeed) {
      DrawManualFeedData();
    } else {
      DrawAutoFeed();
    }
    DrawGenericOptions();
    GUILayout.EndScrollView();
  }

  private void DrawSoundFileSelections(int id) {
    var previousColor = GUI.color;

    GUIStyle verticalScroll = new GUIStyle(GUI.skin.verticalScrollbar);
    if (Application.isEditor == false) {
      verticalScroll.padding = new RectOffset((int)_buttonSize / 3, 0, 0, 0);
      verticalScroll.fixedWidth = _buttonSize;
      verticalScroll.stretchWidth = true;
    }

    _soundListScrollPosition = GUILayout.BeginScrollView(_soundListScrollPosition, 
                                                         GUI.skin.horizontalScrollbar, 
                                                         verticalScroll);
    GUI.color = Color.green;
    for (int i = 0; i < _modFiles.Count; i++) {

      // Only show 48 Khz files at 48 Khz output, and the others otherwise
      int currentSampleRate = AudioSettings.outputSampleRate;
      // Skipped files keep their index, so the selected index always refers straight into
      // _modFiles.
      if (currentSampleRate == 48000) {
        if (_modFiles[i].name.Contains("48") == false) {
          continue;
        }
      }	else {
        if (_modFiles[i].name.Contains("48") == true) {
          continue;
        }
      }

      // Only the selected file's button is tinted green; the others use the colour that was active
      // before the window was drawn.
      GUI.color = i == _currentSelectedModFile ? Color.green : previousColor;

      if (GUILayout.Button(_modFiles[i].name, GUILayout.MinHeight(_buttonSize))) {
        // Clicking any listed file, including the one already selected, reloads it from scratch.
        _currentSelectedModFile = i;
        LoadCurrentRevFile();
      }
    }

    GUI.color = previousColor;

    GUILayout.EndScrollView();
  }

  private void DrawAutoFeed() {
    DrawSlider(ref _volume, "Volume", 0.0f, 1.0f);

    GUILayout.BeginHorizontal();
    GUILayout.Space(20);
    // The row turns red at zero or while braking, and green while throttling.
    if (_throttle <= 0) {
      GUI.color = Color.red;
    } else {
      GUI.color = Color.green;
    }
    if (GUILayout.Button("-", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      // Buttons step by 0.1 and are clamped, so repeated presses stop at -0.3 or 0.8.
      _throttle -= 0.1f;
      _throttle = Mathf.Clamp(_throttle, MIN_THROTTLE, MAX_THROTTLE);
    }
    GUILayout.Label("Brake", GUILayout.MaxWidth(HI_RES_BUTTON_SIZE));
    _throttle = GUILayout.HorizontalSlider(_throttle, MIN_THROTTLE, MAX_THROTTLE, GUILayout.MaxWidth(200.0f));
    GUILayout.Label("  Throttle: "+_throttle, GUILayout.MaxWidth(200.0f));
    if (GUILayout.Button("+", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      _throttle += 0.1f;
      _throttle = Mathf.Clamp(_throttle, MIN_THROTTLE, MAX_THROTTLE);
    }
    GUILayout.EndHorizontal();

    GUI.color = Color.white;
    GUILayout.Space(20);
    _manualFeedLoad = GUILayout.Toggle(_manualFeedLoad, "Manual Feed Load");
    DrawSlider(ref _load, "Load", 0.0f, 1.0f);
    GUILayout.Space(20);
    GUILayout.Label(GetEngineData());
  }

  /// <summary>
  /// In manual mode, throttle and rpm are 0 to 1 sliders, gear runs 0 to 7 and velocity 0 to 200.
  /// UpdateManualFeed passes these raw values to the model each frame.
  /// </summary>
  private void DrawManualFeedData() {
    DrawSlider(ref _volume, "Volume", 0.0f, 1.0f);

    GUILayout.Space(15);
    DrawSlider(ref _throttle, "Throttle", 0.0f, 1.0f);

    GUILayout.Space(15);
    DrawSlider(ref _rpm, "RPM", 0.0f, 1.0f);

    GUILayout.Space(15);
    DrawSlider(ref _gear, "Gear", 0, 7);

    GUILayout.Space(15);
    DrawSlider(ref _velocity, "Velocity", 0.0f, 200.0f);

    GUILayout.Space(15);
    // The green background marks the RPM Throttle slider as active while its toggle is on.
    GUI.backgroundColor = _rpmThrottleEnabled ? Color.green : Color.grey;
    DrawSlider(ref _rpmThrottle, "RPM Throttle", 0.0f, 1.0f);
    _rpmThrottleEnabled = GUILayout.Toggle(_rpmThrottleEnabled, "Enable rpmThrottle");
    GUI.backgroundColor = Color.grey;

    GUILayout.Label("Accel/Decel Tweakables", GUILayout.MaxWidth(150));
    GUILayout.Space(20);
    DrawSlider(ref _load, "Load", 0.0f, 1.0f);
    _manualFeedLoad = GUILayout.Toggle(_manualFeedLoad, "Manual Feed Load");

    GUILayout.Space(20);
    GUILayout.Label(GetEngineData());
  }

  /// <summary>
  /// Reads the values back from the model, so in auto mode it shows simulation output; it is empty
  /// while no model is loaded.
  /// </summary>
  private string GetEngineData() {
    if (_revEngineModel == null) {
      return string.Empty;
    }
    string ret = string.Empty;
    ret += "\nThrottle: " + _revEngineModel.Throttle;
    ret += "\nRPM: " + _revEngineModel.RPM;
    ret += "\nGear: " + _revEngineModel.Gear;
    ret += "\nVelocity: " + _revEngineModel.Velocity;
    ret += "\nLoad: " + _revEngineModel.Load;

    return ret;
  }

  /// <summary>
  /// Both buttons step by 0.1 and clamp to min..max; the slider itself also keeps the value in that
  /// range.
  /// </summary>
  private void DrawSlider(ref float tuningValue, string label, float min, float max) {
    GUILayout.Space(40);

    GUILayout.BeginHorizontal();
    if (GUILayout.Button("-", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      tuningValue -= 0.1f;
      tuningValue = Mathf.Clamp(tuningValue, min, max);
    }
    GUILayout.Label(label, GUILayout.MaxWidth(90.0f));
    tuningValue = GUILayout.HorizontalSlider(tuningValue, min, max, GUILayout.MaxWidth(200.0f));
    GUILayout.Label(tuningValue.ToString("0.00"), GUILayout.MaxWidth(HI_RES_BUTTON_SIZE));

    if (GUILayout.Button("+", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      tuningValue += 0.1f;
      tuningValue = Mathf.Clamp(tuningValue, min, max);
    }
    GUILayout.EndHorizontal();
  }

  /// <summary>
  /// Buttons step by 1. The slider's float result is truncated toward zero, so dragging to 6.9
  /// yields 6, and the label shows whole numbers as, for example, "3.00".
  /// </summary>
  private void DrawSlider(ref int tuningValue, string label, int min, int max) {
    GUILayout.Space(20);

    GUILayout.BeginHorizontal();
    if (GUILayout.Button("-", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      tuningValue -= 1;
      tuningValue = Mathf.Clamp(tuningValue, min, max);
    }
    GUILayout.Label(label, GUILayout.MaxWidth(90.0f));
    tuningValue = (int)GUILayout.HorizontalSlider(tuningValue, min, max, GUILayout.MaxWidth(200.0f));
    GUILayout.Label(tuningValue.ToString("0.00"), GUILayout.MaxWidth(HI_RES_BUTTON_SIZE));

    if (GUILayout.Button("+", GUILayout.Height(_sliderButtonSize), GUILayout.Width(_sliderButtonSize))) {
      tuningValue += 1;
      tuningValue = Mathf.Clamp(tuningValue, min, max);
    }
    GUILayout.EndHorizontal();
  }

  private void DrawGenericOptions() {
    // Speaker mode / sample rate toggles
    GUILayout.BeginHorizontal();
    if (GUILayout.Button("SpeakerMode: " + AudioSettings.speakerMode, GUILayout.MinHeight(_buttonSize))) {
      // The model is torn down before the mode changes and reloaded afterward with unloading
      // switched off, since it already ran.
      UnloadRunningRevFile();

      if (AudioSettings.speakerMode == AudioSpeakerMode.Mono) {
        AudioSettings.speakerMode = AudioSpeakerMode.Stereo;
      }
      else {
        AudioSettings.speakerMode = AudioSpeakerMode.Mono;
      }

      // reload the current REV file config
      LoadCurrentRevFile(unloadRunningRevFile:false);
    }

    if (GUILayout.Button("Sample Rate: " + AudioSettings.outputSampleRate, GUILayout.MinHeight(_buttonSize))) {
      
      UnloadRunningRevFile();

      // Cycles the rate 24000, 44100, 48000, then back to 24000. Any other current rate is left
      // unchanged, but the model is still unloaded and reloaded.
      switch (AudioSettings.outputSampleRate) {
        case 24000:
          AudioSettings.outputSampleRate = 44100;
          break;
        case 44100:
          AudioSettings.outputSampleRate = 48000;
          break;
        case 48000:
          AudioSettings.outputSampleRate = 24000;
          break;
      }
      // reload the current REV file config
      LoadCurrentRevFile(unloadRunningRevFile: false);


    }
    GUILayout.EndHorizontal();
  }
}
