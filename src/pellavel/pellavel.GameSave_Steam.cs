/*
 * Implements the save provider on Steam Remote Storage. Init prepares one call-result slot for
 * reads and one for writes and reports success immediately. Load then reads a whole file
 * asynchronously, and Save writes one asynchronously. Each slot holds a single pending call, so a
 * second Load or Save started before the first finishes is refused.
 */
using Steamworks;
using System;

namespace pellavel
{
	public class GameSave_Steam : GameSave.IGameSaveProvider
	{
		private CallResult<RemoteStorageFileReadAsyncComplete_t> m_readCallback = null;

		private CallResult<RemoteStorageFileWriteAsyncComplete_t> m_writeCallback = null;

		public void Init(Action<bool> authCallback, GameSave.ConflictResolver resolver)
		{
			m_readCallback = CallResult<RemoteStorageFileReadAsyncComplete_t>.Create();
			m_writeCallback = CallResult<RemoteStorageFileWriteAsyncComplete_t>.Create();
			authCallback(obj: true);
		}

		public void Load(string saveName, Action<byte[], bool, string> resultCallback)
		{
			// The callback takes data, a failure flag and a message. Failures pass null and true,
			// and success passes the bytes, false and an empty string.
			if (m_readCallback.IsActive())
			{
				resultCallback(null, arg2: true, "already on read callback");
				return;
			}
			if (!SteamRemoteStorage.FileExists(saveName))
			{
				resultCallback(null, arg2: true, "file doesn't exist");
				return;
			}
			int fileSize = SteamRemoteStorage.GetFileSize(saveName);
			// The read starts at offset 0 and covers the full reported size, so the whole file
			// comes back in one read.
			SteamAPICall_t hAPICall = SteamRemoteStorage.FileReadAsync(saveName, 0u, (uint)fileSize);
			m_readCallback.Set(hAPICall, delegate(RemoteStorageFileReadAsyncComplete_t res, bool bIOFailure)
			{
				if (res.m_eResult != EResult.k_EResultOK)
				{
					resultCallback(null, arg2: true, res.m_eResult.ToString());
				}
				else
				{
					byte[] array = new byte[res.m_cubRead];
					if (SteamRemoteStorage.FileReadAsyncComplete(res.m_hFileReadAsync, array, res.m_cubRead))
					{
						resultCallback(array, arg2: false, string.Empty);
					}
					else
					{
						resultCallback(null, arg2: true, "unable to compete file read");
					}
				}
			});
		}

		public void Save(string saveName, byte[] data)
		{
			if (m_writeCallback.IsActive())
			{
				LOG.Error("already on write callback");
				return;
			}
			// A null array throws on data.Length here, and GameSave.Save catches that. Write
			// results are only logged and never reach the caller.
			SteamAPICall_t hAPICall = SteamRemoteStorage.FileWriteAsync(saveName, data, (uint)data.Length);
			m_writeCallback.Set(hAPICall, delegate(RemoteStorageFileWriteAsyncComplete_t res, bool bIOFailure)
			{
				if (res.m_eResult != EResult.k_EResultOK)
				{
					LOG.Error(res.m_eResult.ToString());
				}
			});
		}
	}
}
