using SolvoTra;
using SolvoTra.IO;
using UnityEngine;

/// <summary>
/// A car's engine sound: the car (CarEngine, EngineAudioSimulator, RevTest) feeds RPM, throttle,
/// gear, velocity, load and volume each frame; Update runs SolvoTra's EngineSimulator on them and
/// hands the result to the AccelDecelModel, which the audio callback renders. A mod file is the
/// engine's sound bank (its AccelDecelModelFileHeader as JSON); without one the car is silent.
/// </summary>
public class RevEngineModel : MonoBehaviour
{
    public AccelDecelModelFileHeader _accelDecelModelFileHeader;

    public bool isAICar;

    /// <summary>
    /// When set, the Load fed by the caller replaces the load the engine simulator works out.
    /// </summary>
    public bool ManualFeedLoad;

    /// <summary>
    /// Normalised RPM, 0 (idle) to 1 (max).
    /// </summary>
    public float RPM;
    public int Gear;
    public float Velocity;
    public float Throttle;
    public float Load;
    public float Volume;
    public float MaxVolumeMultiplier = 1f;

    private EngineSimulator _engineSimulator;
    private AccelDecelModel _accelDecelModel;
    private AudioSource _audioSource;
    private float[] _monoBuffer = new float[0];
    private bool _muted;
    private readonly object _modelLock = new object();

    public void Initialize(string path, float maxVolumeMultiplier, bool slowDevice)
    {
        TextAsset modFile = string.IsNullOrEmpty(path) ? null : EB.Assets.Load<TextAsset>(path);
        if (modFile == null)
        {
            EB.Debug.LogWarning("RevEngineModel: no engine sound at '" + path + "', the car is silent");
        }
        Initialize(modFile, maxVolumeMultiplier, slowDevice);
    }

    /// <summary>
    /// Builds the simulator and the model from the mod file. Slow devices play the accel ramp only.
    /// </summary>
    public void Initialize(TextAsset modFile, float maxVolumeMultiplier, bool slowDevice)
    {
        MaxVolumeMultiplier = maxVolumeMultiplier;
        AccelDecelModelFileHeader header = null;
        if (modFile != null && !EB.Serialization.Deserialize(EB.JSON.Parse(modFile.text), out header))
        {
            EB.Debug.LogError("RevEngineModel: could not read engine sound " + modFile.name);
        }

        lock (_modelLock)
        {
            _accelDecelModelFileHeader = header;
            _engineSimulator = null;
            _accelDecelModel = null;
            if (header != null)
            {
                _engineSimulator = new EngineSimulator(header);
                _accelDecelModel = new AccelDecelModel(header, !slowDevice);
                EB.Debug.Log("RevEngineModel: {0} builds its engine simulator and model from {1}", name, modFile.name);
            }
        }

        // The engine calls OnAudioFilterRead only on an object with a playing source.
        _audioSource = GetComponent<AudioSource>();
        if (_audioSource == null)
        {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }
        _audioSource.loop = true;
        _audioSource.Play();
    }

    public void ToggleMute(bool mute)
    {
        _muted = mute;
    }

    private void Update()
    {
        if (_engineSimulator == null)
        {
            return;
        }

        EngineSimulationUpdateParams input = new EngineSimulationUpdateParams();
        input.Volume = Volume;
        input.Rpm = RPM;
        input.Throttle = Throttle;
        input.Gear = Gear;
        input.Velocity = Velocity;

        lock (_modelLock)
        {
            AccelDecelModelUpdateParams output = _engineSimulator.Update(input, Time.deltaTime);
            if (ManualFeedLoad)
            {
                output.Load = Load;
            }
            _accelDecelModel.Update(output);
        }
    }

    /// <summary>
    /// Audio thread: renders one mono buffer and copies it to every channel; muted or without a
    /// sound bank the buffer is silence.
    /// </summary>
    public void OnAudioFilterRead(float[] data, int channels)
    {
        int samples = data.Length / channels;
        lock (_modelLock)
        {
            if (_muted || _accelDecelModel == null)
            {
                System.Array.Clear(data, 0, data.Length);
                return;
            }
            if (_monoBuffer.Length != samples)
            {
                _monoBuffer = new float[samples];
            }
            System.Array.Clear(_monoBuffer, 0, samples);
            _accelDecelModel.Write(_monoBuffer, samples);
        }

        for (int i = 0; i < samples; i++)
        {
            for (int c = 0; c < channels; c++)
            {
                data[i * channels + c] = _monoBuffer[i];
            }
        }
    }
}
