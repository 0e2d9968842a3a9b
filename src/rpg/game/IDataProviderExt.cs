namespace rpg.game
{
	using System;

	/// <summary>
	/// A provider that can hand out a provider for a sub-path of its own.
	/// </summary>
	public interface IDataProviderExt : IDataProvider
	{
		IDataProviderExt GetSubprovider(string path, Func<string, string> pathModifier = null);
	}
}
