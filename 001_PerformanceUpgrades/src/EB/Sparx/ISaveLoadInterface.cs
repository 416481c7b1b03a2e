using System.Collections;

namespace EB.Sparx
{
    /// <summary>
    /// Something the SaveLoadManager keeps for the player: its table is stored under Key. Save
    /// fills the table; Load gets it back (null when nothing was saved), then PostLoad runs; if
    /// PostLoadSaveRequired is then true, the manager saves it again.
    /// </summary>
    public interface ISaveLoadInterface
    {
        string Key { get; }
        bool PostLoadSaveRequired { get; }

        IEnumerator Save(Id userId, Hashtable data);
        IEnumerator Load(Id userId, Hashtable data);
        IEnumerator PostLoad(Id userId);
    }
}
