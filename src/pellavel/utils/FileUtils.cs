/*
 * Resolves Unity storage folders and wraps System.IO reads and writes of bytes or text in methods
 * that log and return false or null instead of throwing. Folder properties end in a slash, so file
 * names can be appended directly. In the out-error overloads, an empty name or a missing file
 * returns false with error left null, while an exception sets error to its message.
 */
using System;
using System.IO;
using UnityEngine;

namespace pellavel.utils
{
	public class FileUtils
	{
		public static string documentFolder
        {
            get
            {
                RuntimePlatform platform = Application.platform;
                if (platform == RuntimePlatform.IPhonePlayer)
                {
                    // Every "/Data" in dataPath is replaced, so "/x/Data" becomes "/x/Documents/";
                    // other platforms just append a slash to dataPath.
                    return Application.dataPath.Replace("/Data", "/Documents/");
                }
                return Application.dataPath + "/";
            }
        }

		public static string tempFolder
        {
            get
            {
                return Application.temporaryCachePath + "/";
            }
        }

		public static string persistentDataFolder
        {
            get
            {
                return Application.persistentDataPath + "/";
            }
        }

		public static string MakeDataFolderPath(string path)
		{
			// Path.Combine returns path unchanged when it is rooted, so an absolute argument is
			// returned as is.
			return System.IO.Path.Combine(persistentDataFolder, path);
		}

		public static bool Exist(string filePath)
		{
			try
			{
				return File.Exists(filePath);
			}
			catch (Exception e)
			{
				App.Error("unable to load file. error:" + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Discards the error message and forwards to the byte ReadFile overload.
		/// </summary>
		public static bool ReaFile(string fileName, out byte[] bytes)
		{
			string error;
			return ReadFile(fileName, out bytes, out error);
		}

		public static bool ReadFile(string fileName, out byte[] bytes, out string error)
		{
			bytes = null;
			error = null;
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}
			try
			{
				// Existence is checked first, so a missing file returns false without logging.
				if (!File.Exists(fileName))
				{
					return false;
				}
				bytes = File.ReadAllBytes(fileName);
				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
				LOG.Error("unable to read file. error:" + error);
				return false;
			}
		}

		public static string ReadTextFile(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
			{
				return null;
			}
			try
			{
				if (!File.Exists(fileName))
				{
					return null;
				}
				return File.ReadAllText(fileName);
			}
			catch (Exception e)
			{
				LOG.Exception("unable to read file. error:" + e.Message, e);
				return null;
			}
		}

		public static bool WriteFile(string fileName, byte[] bytes)
		{
			string error;
			return WriteFile(fileName, bytes, out error);
		}

		public static bool WriteFile(string fileName, byte[] bytes, out string error)
		{
			error = null;
			// A null array returns false, but an empty array still writes an empty file.
			if (string.IsNullOrEmpty(fileName) || bytes == null)
			{
				return false;
			}
			try
			{
				// FileMode.Create truncates an existing file or creates a new one, so earlier
				// content is replaced, not appended to.
				FileStream stream = new FileStream(fileName, FileMode.Create);
				stream.Write(bytes, 0, bytes.Length);
				stream.Close();
				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
				LOG.Error("unable to create file. error:" + error);
				return false;
			}
		}

		public static bool WriteTextFile(string fileName, string data)
		{
			if (string.IsNullOrEmpty(fileName) || data == null)
			{
				return false;
			}
			try
			{
				// WriteAllText replaces the whole file, and an empty string still creates an empty
				// file.
				File.WriteAllText(fileName, data);
				return true;
			}
			catch (Exception e)
			{
				LOG.Exception("unable to write file. error:" + e.Message, e);
				return false;
			}
		}

		/// <summary>
		/// This text overload has the same name as the byte one and differs only in its out
		/// parameter type.
		/// </summary>
		public static bool ReaFile(string fileName, out string data)
		{
			string error;
			return ReadFile(fileName, out data, out error);
		}

		public static bool ReadFile(string fileName, out string data, out string error)
		{
			data = null;
			error = null;
			if (string.IsNullOrEmpty(fileName))
			{
				return false;
			}
			try
			{
				if (!File.Exists(fileName))
				{
					return false;
				}
				data = File.ReadAllText(fileName);
				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
				LOG.Error("unable to read file. error:" + error);
				return false;
			}
		}

		public static bool WriteFile(string fileName, string data)
		{
			string error;
			return WriteFile(fileName, data, out error);
		}

		public static bool WriteFile(string fileName, string data, out string error)
		{
			error = null;
			if (string.IsNullOrEmpty(fileName) || data == null)
			{
				return false;
			}
			try
			{
				File.WriteAllText(fileName, data);
				return true;
			}
			catch (Exception e)
			{
				error = e.Message;
				LOG.Error("unable to create file. error:" + error);
				return false;
			}
		}
	}
}
