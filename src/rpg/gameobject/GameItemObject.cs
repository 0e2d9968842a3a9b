/*
 * Base component that binds a scene object to its game item and location object by loid and keeps
 * it in a static registry for lookup. InitGameItemObject sets the item and loid, then runs
 * Initialize, which copies transform, behavior and target from the location object and subscribes
 * to events for the loid. It then runs the subclass Init if the object is active, and registers
 * the object. OnDestroy undoes the subscription and the registration for initialized objects.
 */
namespace rpg.gameobject
{
	using UnityEngine;
	using pellavel;
	using rpg.game;
	using rpg.gameitem;
	using rpg.location;
	using System.Collections.Generic;

	[SelectionBase]
	[RequireComponent(typeof(SceneUID))]
	public class GameItemObject : MonoBehaviour
	{
		static Dictionary<string, GameItemObject> m_allGIOs = new Dictionary<string, GameItemObject>(500);

		[SerializeField] string _ItemID;

		string m_loid;
		Location m_location;

		bool m_initCalled;

		public string itemID { get { return _ItemID; } }

		public string loid
		{
			get
			{
				// The loid is read lazily from SceneUID and cached. Reading it before SetLOID
				// makes that later call fail as already set.
				if (m_loid == null)
				{
					m_loid = GetComponent<SceneUID>().sceneUID;
				}

				return m_loid;
			}
		}

		public SceneTarget sceneTarget { get; private set; }

		public ILocationObject locationObject { get; private set; }

		public GameItem gameItem { get; private set; }

		public Behavior behavior { get; private set; }

		public bool initialized { get; private set; }

		protected bool isMaster { get; private set; }

		#region Get's

		public static T GetByLOID<T>(string loid)
			where T : GameItemObject
		{
			GameItemObject gio;
			m_allGIOs.TryGetValue(loid, out gio);
			// Returns null when the loid is absent or the object is not a T.
			return gio as T;
		}

		public static GameItemObject GetByLOID(string loid)
		{
			GameItemObject gio;
			m_allGIOs.TryGetValue(loid, out gio);
			return gio;
		}

		public static void Foreach(System.Action<KeyValuePair<string, GameItemObject>> a)
		{
            m_allGIOs.ForEach(a);
		}

        public static void Clear()
        {
            m_allGIOs.Clear();
        }

		#endregion

		protected virtual void OnEnable()
		{
			CallInit();
		}

        private void Initialize()
        {
	        if (this.initialized)
				return;

			// Without a location object or a game item, initialization stops quietly and
			// initialized stays false, so CallInit will not run Init.
			var locationObject = App.game.location.GetObject(this.loid);
            if (locationObject == null)
                return;

            if (!this.gameItem)
            {
                this.gameItem = locationObject.gameItem;
                if (!this.gameItem)
                    return;
            }

			this.locationObject = locationObject;
			this.behavior = locationObject.behavior;

			this.isMaster = App.isMaster;

            GameEvents.SubscribeForReceiver<GameItemObject>(this.loid, this, (me, e) => me.OnGameEvent(e));

            // transform
            var navMeshAgent = GetComponent<UnityEngine.AI.NavMeshAgent>();
            var pos = locationObject.transform.position.asVector;
            // An enabled agent on an active object is moved with Warp, because the agent controls
            // the transform.
            if (navMeshAgent && navMeshAgent.enabled && this.gameObject.activeInHierarchy)
            {
                navMeshAgent.Warp(pos);
            }
            else
            {
                this.transform.position = pos;
            }
	        this.transform.rotation = locationObject.transform.rotation.asQuaternion;

            var target = this.behavior as ITarget;
            if (target != null)
            {
                this.sceneTarget = new SceneTarget(target, locationObject, this);
            }

			m_location = App.game.GetCurrentLocation();
            // Initialized is set before the active state is synced, so activating the object here
            // fires OnEnable, which can then run Init.
            this.initialized = true;

			if (locationObject.active != this.gameObject.activeSelf)
				this.gameObject.SetActive(locationObject.active);
        }

		///////////////////////////////////
		// Interface
		public void InitGameItemObject(GameItem gi, string loid)
		{
			if (this.initialized)
			{
				LOG.Error("GameItemObject.InitGameItemObject: game item object", this.gameItem, " already initialized");
				return;
			}

			// Calling again with the same loid is allowed; only a different loid that is already
			// set is rejected.
			if (!string.IsNullOrEmpty(m_loid) && m_loid != loid)
			{
				LOG.Error("GameItemObject.InitGameItemObject: already has loid ", m_loid, ". new loid=", loid);
				return;
			}

			// The item is set before Initialize, so Initialize keeps it rather than taking the
			// location object's item.
			this.gameItem = gi;
			m_loid = loid;

			Initialize();
			CallInit();

			m_allGIOs[loid] = this;

			if (App.isCoop)
				App.coop.InitGameItemObject(this);
		}

		public void SetLOID(string loid)
		{
			if (this.initialized)
			{
				LOG.Error("GameItemObject.SetLOID: game item object", this.gameItem, " already initialized");
				return;
			}

			if (!string.IsNullOrEmpty(m_loid))
			{
				LOG.Error("GameItemObject.SetLOID: ", this.gameItem, " already has loid ", m_loid, ". new loid=", loid);
				return;
			}

			m_loid = loid;
		}

		public virtual void UpdatePosition()
		{
			// Depends on a prior successful initialization, since the location is captured in
			// Initialize.
			m_location.SetObjectState_Transform(this.loid, new Transformation(this.transform));
		}

		public LocationObjectParams GetLocationObjectParams()
		{
			var lop = new LocationObjectParams();
			// Subclasses fill in their own fields first; then the instance parameters from the
			// game object are applied.
			GetLocationObjectParams(lop);

			GameItemLocationParams.ApplyGameInstanceParams(this.gameObject, lop);
			return lop;
		}

		protected virtual void GetLocationObjectParams(LocationObjectParams lop)
		{
		}

		///////////////////////////////////////////

		protected virtual void OnDestroy()
		{
			if (!this.initialized) return;

            GameEvents.Unsubscribe(this);
            m_allGIOs.Remove(this.loid);

			if (App.isCoop)
				App.coop.DeinitGameItemObject(this);
		}

		protected virtual void OnGameEvent(IEvent e)
		{
			switch (e.eventType)
			{
				case QHEventType.M2A_Activate:
					var active = (bool)e.data;
					this.gameObject.SetActive(active);
					break;

				case QHEventType.M2A_Transform:
					var t = e.As<Transformation>();
					this.transform.position = t.position.asVector;
					this.transform.rotation = t.rotation.asQuaternion;
					break;
			}
		}

		private void CallInit()
		{
			// Init runs at most once, and only after initialization while the object itself is
			// active. Otherwise a later activation retries through OnEnable.
			if (!this.initialized || m_initCalled || !this.gameObject.activeSelf) return;

			m_initCalled = true;

			Init();
		}

		protected virtual void Init() { }
	}
}
