// Stand-in for the Steam client (Steamworks), a sign-in service: a signed-in local user, remote storage as files, local stats and achievements, no friends.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
	}

	public struct CGameID
	{
		public ulong m_GameID;
		public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
		public static explicit operator ulong(CGameID id) { return id.m_GameID; }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2, k_EResultFileNotFound = 9 }
	[Flags] public enum EFriendFlags { k_EFriendFlagImmediate = 4 }
	public enum EPersonaState { k_EPersonaStateOffline, k_EPersonaStateOnline, k_EPersonaStateLookingToPlay = 6 }

	public struct RemoteStorageFileReadAsyncComplete_t { public SteamAPICall_t m_hFileReadAsync; public EResult m_eResult; public uint m_cubRead; }
	public struct RemoteStorageFileWriteAsyncComplete_t { public EResult m_eResult; }
	public struct UserStatsReceived_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserStatsStored_t { public ulong m_nGameID; public EResult m_eResult; }
	public struct UserAchievementStored_t { public ulong m_nGameID; public string m_rgchAchievementName; public uint m_nCurProgress; public uint m_nMaxProgress; }

	public static class SteamAPI
	{
		static readonly List<Action> s_pending = new List<Action>();
		static ulong s_lastCall;

		/// <summary>The stand-in's user is always signed in.</summary>
		public static bool Init() { return true; }

		/// <summary>Delivers the callbacks and call results queued since the last run.</summary>
		public static void RunCallbacks()
		{
			var due = s_pending.ToArray();
			s_pending.Clear();
			foreach (var a in due) a();
		}

		internal static void Post<T>(T data) { s_pending.Add(() => Callback<T>.Dispatch(data)); }

		internal static SteamAPICall_t NewCall() { return new SteamAPICall_t { m_SteamAPICall = ++s_lastCall }; }

		internal static void Complete<T>(SteamAPICall_t call, T data) { s_pending.Add(() => CallResult<T>.Dispatch(call, data)); }

		internal static ulong gameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

		/// <summary>The signed-in user's folder under persistentDataPath.</summary>
		internal static string userPath { get { return Path.Combine(Application.persistentDataPath, "steam", SteamUser.GetSteamID().m_SteamID.ToString()); } }
	}

	public sealed class Callback<T>
	{
		static readonly List<Callback<T>> s_all = new List<Callback<T>>();
		Action<T> m_func;

		public static Callback<T> Create(Action<T> func)
		{
			var c = new Callback<T> { m_func = func };
			s_all.Add(c);
			return c;
		}

		internal static void Dispatch(T data) { foreach (var c in s_all.ToArray()) c.m_func(data); }
	}

	public sealed class CallResult<T>
	{
		static readonly Dictionary<ulong, CallResult<T>> s_waiting = new Dictionary<ulong, CallResult<T>>();
		ulong m_call;
		Action<T, bool> m_func;

		public static CallResult<T> Create() { return new CallResult<T>(); }

		public bool IsActive() { return m_call != 0; }

		public void Set(SteamAPICall_t call, Action<T, bool> func)
		{
			s_waiting.Remove(m_call);
			m_call = call.m_SteamAPICall;
			m_func = func;
			s_waiting[m_call] = this;
		}

		internal static void Dispatch(SteamAPICall_t call, T data)
		{
			CallResult<T> r;
			if (!s_waiting.TryGetValue(call.m_SteamAPICall, out r)) return;
			s_waiting.Remove(r.m_call);
			r.m_call = 0;
			r.m_func(data, false);
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID() { return new AppId_t(0u); }
	}

	public static class SteamUser
	{
		/// <summary>The local user's id: STEAM_USER_ID (decimal) if set, else a default individual account id.</summary>
		public static CSteamID GetSteamID()
		{
			ulong id;
			return new CSteamID(ulong.TryParse(Environment.GetEnvironmentVariable("STEAM_USER_ID"), out id) ? id : 0x0110000100000001UL);
		}
	}

	public static class SteamFriends
	{
		public static string GetPersonaName()
		{
			var name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
			return string.IsNullOrEmpty(name) ? "Player" : name;
		}

		public static int GetFriendCount(EFriendFlags flags) { return 0; }
		public static CSteamID GetFriendByIndex(int index, EFriendFlags flags) { return new CSteamID(0); }
		public static EPersonaState GetFriendPersonaState(CSteamID id) { return EPersonaState.k_EPersonaStateOffline; }
	}

	public static class SteamApps
	{
		public static string GetCurrentGameLanguage() { return "english"; }
	}

	/// <summary>Remote storage as files in the user's "remote" folder; reads and writes are done at once, their results delivered on RunCallbacks.</summary>
	public static class SteamRemoteStorage
	{
		static readonly Dictionary<ulong, byte[]> s_reads = new Dictionary<ulong, byte[]>();

		static string FilePath(string name) { return Path.Combine(SteamAPI.userPath, "remote", name); }

		public static bool FileExists(string name) { return File.Exists(FilePath(name)); }

		public static int GetFileSize(string name) { return FileExists(name) ? (int)new FileInfo(FilePath(name)).Length : 0; }

		public static SteamAPICall_t FileReadAsync(string name, uint offset, uint size)
		{
			var call = SteamAPI.NewCall();
			var res = new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = call, m_eResult = EResult.k_EResultFileNotFound };
			if (FileExists(name))
			{
				var all = File.ReadAllBytes(FilePath(name));
				var data = new byte[Math.Max(0, Math.Min((long)size, all.Length - (long)offset))];
				Array.Copy(all, offset, data, 0, data.Length);
				s_reads[call.m_SteamAPICall] = data;
				res.m_cubRead = (uint)data.Length;
				res.m_eResult = EResult.k_EResultOK;
			}
			SteamAPI.Complete(call, res);
			return call;
		}

		/// <summary>Copies the bytes of a finished read into the buffer, once.</summary>
		public static bool FileReadAsyncComplete(SteamAPICall_t call, byte[] buffer, uint size)
		{
			byte[] data;
			if (!s_reads.TryGetValue(call.m_SteamAPICall, out data)) return false;
			s_reads.Remove(call.m_SteamAPICall);
			Array.Copy(data, buffer, Math.Min(data.Length, (int)size));
			return true;
		}

		public static SteamAPICall_t FileWriteAsync(string name, byte[] data, uint size)
		{
			var call = SteamAPI.NewCall();
			var result = EResult.k_EResultOK;
			try
			{
				var path = FilePath(name);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var f = File.Create(path)) f.Write(data, 0, (int)size);
			}
			catch (IOException) { result = EResult.k_EResultFail; }
			SteamAPI.Complete(call, new RemoteStorageFileWriteAsyncComplete_t { m_eResult = result });
			return call;
		}
	}

	/// <summary>Stats and achievements kept in the user's stats.json; every name is known, stats start at 0; a stat's achievements unlock on StoreStats.</summary>
	public static class SteamUserStats
	{
		class Stored { public Dictionary<string, double> stats = new Dictionary<string, double>(); public HashSet<string> achievements = new HashSet<string>(); }

		static Stored s_data;
		static readonly List<string> s_newAchievements = new List<string>();

		static string file { get { return Path.Combine(SteamAPI.userPath, "stats.json"); } }

		public static bool RequestCurrentStats()
		{
			s_data = File.Exists(file) ? JsonConvert.DeserializeObject<Stored>(File.ReadAllText(file)) : new Stored();
			s_newAchievements.Clear();
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = SteamAPI.gameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string name, out int data)
		{
			float f;
			var ok = GetStat(name, out f);
			data = (int)f;
			return ok;
		}

		public static bool GetStat(string name, out float data)
		{
			double v = 0;
			data = 0f;
			if (s_data == null) return false;
			s_data.stats.TryGetValue(name, out v);
			data = (float)v;
			return true;
		}

		public static bool SetStat(string name, int data) { return SetStat(name, (float)data); }

		public static bool SetStat(string name, float data)
		{
			if (s_data == null) return false;
			s_data.stats[name] = data;
			return true;
		}

		public static bool GetAchievement(string name, out bool achieved)
		{
			achieved = s_data != null && s_data.achievements.Contains(name);
			return s_data != null;
		}

		/// <summary>The display name is the achievement's own name; there are no other attributes.</summary>
		public static string GetAchievementDisplayAttribute(string name, string key) { return key == "name" ? name : string.Empty; }

		public static bool SetAchievement(string name)
		{
			if (s_data == null) return false;
			if (s_data.achievements.Add(name)) s_newAchievements.Add(name);
			return true;
		}

		public static bool StoreStats()
		{
			if (s_data == null) return false;
			// an achievement that hangs on a stat unlocks once the stat reaches its value, as the game's achievement assets set them
			foreach (var asset in Resources.LoadAll<TextAsset>("Social/Achievements"))
			{
				var a = JObject.Parse(asset.text);
				double v;
				if (s_data.stats.TryGetValue((string)a["_SteamStatID"] ?? "", out v) && v >= (double)a["_AchievementValue"]) SetAchievement((string)a["_AchievementID"]);
			}
			Directory.CreateDirectory(SteamAPI.userPath);
			File.WriteAllText(file, JsonConvert.SerializeObject(s_data));
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = SteamAPI.gameID, m_eResult = EResult.k_EResultOK });
			foreach (var name in s_newAchievements) SteamAPI.Post(new UserAchievementStored_t { m_nGameID = SteamAPI.gameID, m_rgchAchievementName = name });
			s_newAchievements.Clear();
			return true;
		}
	}
}
