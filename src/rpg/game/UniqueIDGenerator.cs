/*
 * Makes random IDs from GUID bytes: 15 bytes give 20 Base64 characters, with '/' and '+' swapped.
 */
using System;

namespace rpg.game
{
	public static class UniqueIDGenerator
	{
		public static string GenerateID()
		{
			var id = Convert.ToBase64String(Guid.NewGuid().ToByteArray(),0,15);
			id = id.Replace('/', '_').Replace('+', '-');
			return id;
		}
	
		public static string GenerateFullID()
		{
			return Convert.ToBase64String(Guid.NewGuid().ToByteArray());
		}
	}
}
