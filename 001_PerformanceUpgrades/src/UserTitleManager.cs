using System.Collections;
using System.Collections.Generic;
using EB.Sparx;

/// <summary>
/// A title a player can wear under their name. Its id is the string id of its text.
/// </summary>
public class UserTitle
{
    public readonly string id;
    private readonly bool _locked;

    public UserTitle(Hashtable data)
    {
        id = EB.Dot.String("id", data, string.Empty);
        _locked = EB.Dot.Bool("locked", data, true);
    }

    public string localized
    {
        get { return EB.Localizer.GetString(id); }
    }

    public bool IsLocked()
    {
        return _locked;
    }
}

/// <summary>
/// The titles there are (locked or not for the local player) and the one the local player wears, as
/// the login data has them; setting the worn title goes through the server.
/// </summary>
public class UserTitleManager : SubSystem
{
    private const int API_VERSION = 1;

    public static UserTitleManager Instance { get; private set; }

    private readonly List<UserTitle> _titles = new List<UserTitle>();

    public List<UserTitle> Titles
    {
        get { return _titles; }
    }

    /// <summary>The local player's title, null when they wear none.</summary>
    public UserTitle LocalTitle { get; private set; }

    public override void Initialize(Config config)
    {
        Instance = this;
    }

    /// <summary>Login data "titles": {titles: [{id, locked}], current: id}.</summary>
    public override void Connect()
    {
        Hashtable data = EB.Dot.Object("titles", Hub.LoginManager.LoginData, new Hashtable());
        _titles.Clear();
        foreach (object title in EB.Dot.Array("titles", data, new ArrayList()))
        {
            _titles.Add(new UserTitle(title as Hashtable));
        }
        LocalTitle = GetTitle(EB.Dot.String("current", data, string.Empty));
        State = SubSystemState.Connected;
    }

    public override void Disconnect(bool isLogout)
    {
        _titles.Clear();
        LocalTitle = null;
        State = SubSystemState.Disconnected;
    }

    public override void Async(string message, object payload)
    {
    }

    /// <summary>The title with this id, null for none (or an empty id).</summary>
    public UserTitle GetTitle(string id)
    {
        return string.IsNullOrEmpty(id) ? null : _titles.Find(title => title.id == id);
    }

    /// <summary>The text of a title id, e.g. one from another player's profile; empty for none.</summary>
    public string GetLocalizedTitle(string id)
    {
        return EB.Localizer.GetString(id);
    }

    /// <summary>Wears the title: the callback gets the server's error, or null and the title now worn.</summary>
    public void SetLocalTitle(string id, EB.Action<string, UserTitle> callback)
    {
        Request request = Hub.ApiEndPoint.Post("/titles/set");
        request.AddData("api", API_VERSION);
        request.AddData("id", id);
        Hub.ApiEndPoint.Service(request, (Response response) =>
        {
            string error = null;
            if (response.sucessful)
            {
                LocalTitle = GetTitle(EB.Dot.String("current", response.result, string.Empty));
            }
            else
            {
                error = response.error != null ? response.error.ToString() : "ID_UI_ERROR_UNKNOWN";
            }
            if (callback != null)
            {
                callback(error, error == null ? LocalTitle : null);
            }
        });
    }
}
