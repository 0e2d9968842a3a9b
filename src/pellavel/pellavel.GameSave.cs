/*
 * A static front for cloud saves that creates a Steam provider on Init and forwards Load and Save
 * to it. Until the provider reports successful authentication, Load and Save do nothing, and Load
 * never calls its callback. Provider exceptions go to LOG.Exception instead of being thrown.
 */
using System;

namespace pellavel
{
	public static class GameSave
	{
		public delegate bool ConflictResolver(byte[] dataA, byte[] dataB);

		public interface IGameSaveProvider
		{
			void Init(Action<bool> authCallback, ConflictResolver resolver);

			void Load(string saveName, Action<byte[], bool, string> resultCallback);

			void Save(string saveName, byte[] data);
		}

		private static IGameSaveProvider m_provider = null;

		private static bool m_initialized = false;

		private static bool m_ready = false;

		public static bool ready => m_ready;

		public static void Init(Action<bool> authCallback, ConflictResolver resolver)
		{
			if (!m_initialized)
			{
				try
				{
					m_provider = new GameSave_Steam();
					// This is set before the provider is called, so a second Init is ignored even
					// while authentication is pending. The catch clears it so a failed Init can be
					// retried.
					m_initialized = true;
					m_provider.Init(delegate(bool success)
					{
						m_ready = success;
						authCallback(success);
					}, resolver);
				}
				catch (Exception ex)
				{
					m_initialized = false;
					LOG.Exception("GameSave", ex);
				}
			}
		}

		public static void Load(string saveName, Action<byte[], bool, string> resultCallback)
		{
			if (m_ready)
			{
				try
				{
					m_provider.Load(saveName, resultCallback);
				}
				catch (Exception ex)
				{
					LOG.Exception("GameSave", ex);
					resultCallback(null, arg2: true, ex.Message);
				}
			}
		}

		public static void Save(string saveName, byte[] data)
		{
			if (m_ready)
			{
				try
				{
					m_provider.Save(saveName, data);
				}
				catch (Exception ex)
				{
					LOG.Exception("GameSave", ex);
				}
			}
		}
	}
}
