using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Sets the engine stand-in up as player/ does (Program.Setup), with a fresh data folder, and runs frames.</summary>
	public static class GameHost
	{
		public static readonly string root = Program.FindRoot(AppContext.BaseDirectory);

		/// <summary>The news server's port: started once a process, before the first start, as the game's proxy.</summary>
		public static readonly int newsPort = NewsServer.Start(0);

		static GameHost()
		{
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + newsPort);
		}

		public static void Reset()
		{
			Engine.Reset();
			Program.Setup(root);
			Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N")));
		}

		/// <summary>What the engine stand-in logs (Debug.Log prints) while act runs.</summary>
		public static string Log(Action act)
		{
			var log = new StringWriter();
			var old = Console.Out;
			Console.SetOut(log);
			try { act(); } finally { Console.SetOut(old); }
			return log.ToString();
		}

		public static void Frames(int count, float dt = 1f / 60f)
		{
			for(int i = 0; i < count && Engine.running; i++)
			{
				Engine.Frame(dt);
			}
		}
	}
}
