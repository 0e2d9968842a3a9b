// Stand-in for the SteamManager script: starts the Steam stand-in in Awake and runs its callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get; private set; }

	void Awake() { Initialized = SteamAPI.Init(); }

	void Update() { if (Initialized) SteamAPI.RunCallbacks(); }

	void OnDestroy() { Initialized = false; }
}
