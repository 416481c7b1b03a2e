/// <summary>
/// An object that stops and restarts with the game's pause (PauseManager.PauseAll/ResumeAll).
/// </summary>
public interface IPausable
{
    void Pause();
    void Resume();
}
