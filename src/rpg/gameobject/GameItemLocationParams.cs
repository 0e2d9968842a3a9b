/*
 * Copies the parameters set on a prefab's GameItemLocationParams component into a
 * LocationObjectParams, keyed by each type's string value. Hidden and LocationComplete write true;
 * other types write their text only when it is non-empty.
 */
using System;
using UnityEngine;
using rpg.location;
using pellavel;


namespace rpg.gameobject
{
	public class GameItemLocationParams : MonoBehaviour
	{
		#region inner
		[Serializable]
		public enum ParamType
		{
			[pellavel.StringEnum("drop")]
			Drop,

			[pellavel.StringEnum("dropContainer")]
			DropContainer,

			[pellavel.StringEnum("location")]
			Location,
			
			[pellavel.StringEnum("enter")]
			Enter,
		
			[pellavel.StringEnum("hidden")]
			Hidden,
			
			/// <summary>
			/// ItemDrop carries the same string as Drop, so both write under the key drop.
			/// </summary>
			[pellavel.StringEnum("drop")]
			ItemDrop,

			[pellavel.StringEnum("locationComplete")]
			LocationComplete
		}

		[Serializable]
		private class Param
		{
			public ParamType		_Type;
			public string			_Value;
		}
		#endregion

		[SerializeField]
		private Param[]				_Params;

		public GameItemLocationParams() {}


		public static void ApplyGameInstanceParams(GameObject source, LocationObjectParams lop)
		{
			if (!source || !lop) return;

			var locationParams = source.GetComponent<GameItemLocationParams>();
			if (!locationParams || locationParams._Params == null) return;

			foreach (var p in locationParams._Params)
			{
				var strType = pellavel.StringEnum.GetStringValue(p._Type);
				// Types without a string value are skipped.
				if (string.IsNullOrEmpty(strType)) continue;

				switch (p._Type)
				{
					case ParamType.Hidden:
						lop.Set(strType, true);
						break;
						
					case ParamType.LocationComplete:
						lop.Set(strType, true);
						break;

					default:
						// This continue moves on to the next param, so an empty value sets
						// nothing.
						if (string.IsNullOrEmpty(p._Value)) continue;
						lop.Set(strType, p._Value);
						break;
				}
			}
		}
	}
}
