using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EB.Sparx
{
    /// <summary>
    /// Keeps the registered parts' data on this machine: one JSON file per player under
    /// Application.persistentDataPath, a table of each part's table by its Key. A part is loaded
    /// when it registers while a player is logged in, and every registered part on each login, a
    /// frame after the login's subsystems connected (the parts read them as they load: the profile
    /// drops favourite cars the garage does not hold); the Hub is connected once they are loaded.
    /// </summary>
    public class SaveLoadManager : SubSystem
    {
        readonly List<ISaveLoadInterface> _registered = new List<ISaveLoadInterface>();

        public override void Connect()
        {
            State = SubSystemState.Connecting;
            StartCoroutine(ConnectRoutine());
        }

        IEnumerator ConnectRoutine()
        {
            yield return null;
            foreach (ISaveLoadInterface item in _registered.ToArray())
            {
                yield return LoadRoutine(item, Hub.LoginManager.LocalUserId);
            }
            State = SubSystemState.Connected;
        }

        public override void Disconnect(bool isLogout)
        {
            State = SubSystemState.Disconnected;
        }

        public override void Async(string message, object payload)
        {
        }

        public void Register(ISaveLoadInterface item)
        {
            if (_registered.Contains(item))
            {
                return;
            }
            _registered.Add(item);
            if (State == SubSystemState.Connected)
            {
                StartCoroutine(LoadRoutine(item, Hub.LoginManager.LocalUserId));
            }
        }

        public Coroutine Save(ISaveLoadInterface item)
        {
            return Save(new ISaveLoadInterface[] { item });
        }

        /// <summary>Writes the items' tables into the player's file; the others in it stay.</summary>
        public Coroutine Save(ISaveLoadInterface[] items)
        {
            return StartCoroutine(SaveRoutine(items, Hub.LoginManager.LocalUserId));
        }

        IEnumerator LoadRoutine(ISaveLoadInterface item, Id userId)
        {
            yield return item.Load(userId, Dot.Object(item.Key, Read(userId), null));
            yield return item.PostLoad(userId);
            if (item.PostLoadSaveRequired)
            {
                yield return SaveRoutine(new ISaveLoadInterface[] { item }, userId);
            }
        }

        IEnumerator SaveRoutine(ISaveLoadInterface[] items, Id userId)
        {
            if (userId == null)
            {
                EB.Debug.LogWarning("SaveLoadManager: nobody is logged in, nothing saved");
                yield break;
            }
            foreach (ISaveLoadInterface item in items)
            {
                Hashtable data = new Hashtable();
                yield return item.Save(userId, data);
                Hashtable file = Read(userId);
                file[item.Key] = data;
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(PathOf(userId), JSON.Stringify(file));
            }
        }

        static Hashtable Read(Id userId)
        {
            string path = PathOf(userId);
            return File.Exists(path) ? JSON.Parse(File.ReadAllText(path)) as Hashtable ?? new Hashtable() : new Hashtable();
        }

        static string PathOf(Id userId)
        {
            return Path.Combine(Application.persistentDataPath, "save_" + userId.Value + ".json");
        }
    }
}
