/*
 * Initialize must run before anything else: it builds the subsystem list that the manager
 * properties, Connect and GetManager search, and it sets ApiEndPoint, without which Update returns
 * at once. Connect moves State from Disconnected to Connecting. Update moves it to Connected once
 * every subsystem reports Connected. Disconnect and FatalError move it back to Disconnected. The
 * subsystems never hold the EndPoint themselves; they reach it and each other through their Hub
 * reference, which is set before any of them is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EB.Sparx
{
    /// <summary>
    /// The client's hub, a component on the game's boot object. Initialize creates the library's
    /// managers and the Config's subsystems and initializes them; Connect logs in and connects
    /// them; each frame it hands finished server calls to their callbacks, passes the server's
    /// pushes to the subsystem they name, asks for pushes while idle and ticks the Updatable
    /// subsystems.
    /// A library manager is a type in Managers and a property below.
    /// </summary>
    public class Hub : MonoBehaviour
    {
        /// <summary>
        /// Created and initialized in this order, before the Config's subsystems. GetManager
        /// returns the first subsystem assignable to the asked type, so for a given type the
        /// earliest entry in this order wins.
        /// </summary>
        static readonly Type[] Managers = { typeof(LoginManager), typeof(ResourcesManager), typeof(InventoryManager), typeof(GameStoreManager), typeof(GachaManager), typeof(PrizesManager), typeof(OffersManager), typeof(PaymentsManager), typeof(RedeemerManager), typeof(RedeemablesManager), typeof(SaveLoadManager), typeof(TuningManager), typeof(StatsManager), typeof(PerformanceManager), typeof(MOTDManager), typeof(URLManager), typeof(GooglePlayGamesManager), typeof(LevelRewardsManager), typeof(AlliancesManager), typeof(ChatManager), typeof(InvitesManager), typeof(MessageManager), typeof(UserProfileManager), typeof(EventsManager), typeof(TutorialManager) };

        /// <summary>
        /// Kept in creation order; Disconnect walks it backwards. Connect never calls
        /// LoginManager.Connect, yet Update's check covers LoginManager too, so the hub becomes
        /// Connected only once LoginManager sets its own state to Connected.
        /// </summary>
        readonly List<SubSystem> _subSystems = new List<SubSystem>();
        /// <summary>
        /// The realtimeSinceStartup value before which no new push poll starts. It starts at 0, so
        /// the first poll goes out on the first Connected frame with nothing in flight.
        /// </summary>
        float _nextAsyncPoll;

        /// <summary>
        /// Set by the hub that ran Awake last.
        /// </summary>
        public static Hub Instance { get; private set; }

        public HubState State { get; private set; }
        public Config Config { get; private set; }
        public EndPoint ApiEndPoint { get; private set; }

        /// <summary>
        /// Each of these properties searches the subsystem list on every call and gives null before
        /// Initialize.
        /// </summary>
        public LoginManager LoginManager { get { return GetManager<LoginManager>(); } }
        public ResourcesManager ResourcesManager { get { return GetManager<ResourcesManager>(); } }
        public InventoryManager InventoryManager { get { return GetManager<InventoryManager>(); } }
        public GameStoreManager GameStoreManager { get { return GetManager<GameStoreManager>(); } }
        public GachaManager GachaManager { get { return GetManager<GachaManager>(); } }
        public PrizesManager PrizesManager { get { return GetManager<PrizesManager>(); } }
        public OffersManager OffersManager { get { return GetManager<OffersManager>(); } }
        public PaymentsManager PaymentsManager { get { return GetManager<PaymentsManager>(); } }
        public RedeemerManager RedeemerManager { get { return GetManager<RedeemerManager>(); } }
        public RedeemablesManager RedeemablesManager { get { return GetManager<RedeemablesManager>(); } }
        public SaveLoadManager SaveLoadManager { get { return GetManager<SaveLoadManager>(); } }
        public TuningManager TuningManager { get { return GetManager<TuningManager>(); } }
        public StatsManager StatsManager { get { return GetManager<StatsManager>(); } }
        public PerformanceManager PerformanceManager { get { return GetManager<PerformanceManager>(); } }
        public MOTDManager MOTDManager { get { return GetManager<MOTDManager>(); } }
        public URLManager URLManager { get { return GetManager<URLManager>(); } }
        public GooglePlayGamesManager GooglePlayGamesManager { get { return GetManager<GooglePlayGamesManager>(); } }
        public LevelRewardsManager LevelRewardsManager { get { return GetManager<LevelRewardsManager>(); } }
        public AlliancesManager AlliancesManager { get { return GetManager<AlliancesManager>(); } }
        public ChatManager ChatManager { get { return GetManager<ChatManager>(); } }
        public InvitesManager InvitesManager { get { return GetManager<InvitesManager>(); } }
        public MessageManager MessageManager { get { return GetManager<MessageManager>(); } }
        public UserProfileManager UserProfileManager { get { return GetManager<UserProfileManager>(); } }
        public EventsManager EventsManager { get { return GetManager<EventsManager>(); } }

        void Awake()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            // If a later hub has taken Instance, destroying this one leaves that hub in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void Initialize(Config config)
        {
            Config = config;
            // The pushes the EndPoint receives are handed to OnAsync.
            ApiEndPoint = new EndPoint(config.ApiUrl);
            ApiEndPoint.AsyncReceived = OnAsync;
            List<Type> types = new List<Type>(Managers);
            types.AddRange(config.SubSystems);
            // The first loop only creates instances and sets their Hub; the second initializes
            // them. This way every subsystem already exists when any Initialize runs and looks up
            // another. A second Initialize call appends another full set, and GetManager keeps
            // returning the first set.
            foreach (Type type in types)
            {
                // Each type needs a parameterless constructor, and the cast throws unless the type
                // derives from SubSystem.
                SubSystem subSystem = (SubSystem)Activator.CreateInstance(type);
                subSystem.Hub = this;
                _subSystems.Add(subSystem);
            }
            foreach (SubSystem subSystem in _subSystems)
            {
                subSystem.Initialize(config);
            }
        }

        /// <summary>Logs in, then connects every subsystem; State is Connected once they all are.</summary>
        public void Connect()
        {
            State = HubState.Connecting;
            LoginManager.Login(err =>
            {
                if (err != null)
                {
                    // FatalError disconnects every subsystem, so State ends Disconnected rather
                    // than Connecting.
                    FatalError("login failed: " + err);
                    return;
                }
                // The loop runs over a copy, so a subsystem's Connect can change _subSystems
                // without breaking it. State is not set here; Update does that.
                foreach (SubSystem subSystem in _subSystems.ToArray())
                {
                    if (!(subSystem is LoginManager))
                    {
                        subSystem.Connect();
                    }
                }
            });
        }

        public void Disconnect(bool isLogout)
        {
            State = HubState.Disconnected;
            // Reverse order, so the Config's subsystems disconnect before the library managers,
            // and later managers before earlier ones.
            for (int i = _subSystems.Count - 1; i >= 0; i--)
            {
                _subSystems[i].Disconnect(isLogout);
            }
        }

        public void FatalError(string message)
        {
            EB.Debug.LogError("Sparx fatal error: " + message);
            Disconnect(false);
        }

        public T GetManager<T>() where T : SubSystem
        {
            foreach (SubSystem subSystem in _subSystems)
            {
                T manager = subSystem as T;
                if (manager != null)
                {
                    return manager;
                }
            }
            return null;
        }

        void OnAsync(ArrayList pushes)
        {
            foreach (object push in pushes)
            {
                string to = Dot.String("to", push, string.Empty);
                // The push's "to" is compared with the subsystem's class name without its
                // namespace. For example, {to: "InventoryManager", message: "update", payload:
                // {...}} calls InventoryManager.Async("update", payload). A push without "to"
                // matches nothing and is only logged.
                SubSystem subSystem = _subSystems.Find(s => s.GetType().Name == to);
                if (subSystem == null)
                {
                    EB.Debug.LogWarning("Sparx push for unknown subsystem '" + to + "'");
                    continue;
                }
                subSystem.Async(Dot.String("message", push, string.Empty), Dot.Find("payload", push));
            }
        }

        void Update()
        {
            if (ApiEndPoint == null)
            {
                return;
            }
            // Finished calls reach their callbacks first, so any Connect states they set are
            // counted in the check below this same frame.
            ApiEndPoint.Update();

            // Only from Connecting, so after a FatalError the hub stays Disconnected.
            if (State == HubState.Connecting && _subSystems.TrueForAll(s => s.State == SubSystemState.Connected))
            {
                State = HubState.Connected;
            }

            // A poll goes out only while no other call is in flight. With AsyncPollSeconds 5, a
            // poll at 12.0 s means the next one starts at 17.0 s at the earliest, or later if
            // calls are still in flight then. The poll passes no callback.
            if (State == HubState.Connected && ApiEndPoint.InFlight == 0 && UnityEngine.Time.realtimeSinceStartup >= _nextAsyncPoll)
            {
                _nextAsyncPoll = UnityEngine.Time.realtimeSinceStartup + Config.AsyncPollSeconds;
                ApiEndPoint.Service(ApiEndPoint.Get("/sparx/async"), null);
            }

            // A copy again. Updatables tick while Connected, or at any time if UpdateOffline is
            // true.
            foreach (SubSystem subSystem in _subSystems.ToArray())
            {
                Updatable updatable = subSystem as Updatable;
                if (updatable != null && (State == HubState.Connected || updatable.UpdateOffline))
                {
                    updatable.Update();
                }
            }
        }
    }
}
