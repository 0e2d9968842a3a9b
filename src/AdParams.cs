/*
 * Holds inspector-edited lists of video zones and ad places and turns them into
 * pellavel.ads.VideoZone and pellavel.ads.AdPlace arrays, dropping incomplete entries so callers
 * get only fully filled ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdParams : MonoBehaviour
{
	[Serializable]
	public class Params
	{
		public string _AppID;
		public string _AppParam;
	}
	[Serializable]
	public class Zone
	{
		public string _Name;
		public string _ID;
		public string _Currency; // ID валюты, в которой идет вознаграждение за просмотр видео
	}
	public Zone[] _Zones;
	[Serializable]
	public class Place
	{
		public string _Name;
		public string _ID;
	}
	public Place[] _Plases;

	public string appID
	{
		get { return string.Empty; }
	}
	public string appParam
	{
		get { return string.Empty; }
	}

	public pellavel.ads.VideoZone[] GetZones()
	{
		return GetZones(_Zones);
	}

	/// <summary>
	/// A null array gives an empty result. An entry is kept only when its name, currency and ID are
	/// all non-empty, so a zone with a blank currency is skipped.
	/// </summary>
	private pellavel.ads.VideoZone[] GetZones(Zone[] _zones)
	{
		if (_zones == null) {
			return new pellavel.ads.VideoZone[0];
		}
		var zones = new List<pellavel.ads.VideoZone>();
		foreach (var zone in _zones)
		{
			if(string.IsNullOrEmpty(zone._Name) || string.IsNullOrEmpty(zone._Currency)) {
				continue;
			}
			var zoneID = zone._ID;
			if(string.IsNullOrEmpty(zoneID)) {
				continue;
			}
			zones.Add(new pellavel.ads.VideoZone(zone._Name, zoneID, zone._Currency));
		}
		return zones.ToArray();
	}

	/// <summary>
	/// Filters like GetZones but without a currency check: a place needs only a non-empty name and
	/// ID, and a null _Plases array gives an empty result.
	/// </summary>
	public pellavel.ads.AdPlace[] GetPlaces()
	{
		if (_Plases == null) {
			return new pellavel.ads.AdPlace[0];
		}
		var places = new List<pellavel.ads.AdPlace>();
		foreach (var place in _Plases)
		{
			if(string.IsNullOrEmpty(place._Name)) {
				continue;
			}
			var placeID = place._ID;
			if(string.IsNullOrEmpty(placeID)) {
				continue;
			}
			places.Add(new pellavel.ads.AdPlace(place._Name, placeID));
		}
		return places.ToArray();
	}
}
