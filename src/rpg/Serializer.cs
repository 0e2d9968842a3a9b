using Newtonsoft.Json;
using UnityEngine;
using pellavel;

namespace rpg
{
	public static class Serializer
	{
		//------------------------------ NESTED CLASSES -------------------------------- 

		class CustomSerializer
		{
			public readonly JsonSerializerSettings serializationSettings;
			public readonly JsonSerializerSettings deserializationSettings;
			public CustomSerializer( JsonSerializerSettings ss, JsonSerializerSettings ds )
			{
				serializationSettings = ss;
				deserializationSettings = ds;
			}
		}

		//--------------------------------- FIELDS ------------------------------------ 

		static readonly CustomSerializer m_typeNameObjects = new CustomSerializer(
			new JsonSerializerSettings() {
				DefaultValueHandling = DefaultValueHandling.Ignore,
				NullValueHandling = NullValueHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Objects
			},
			new JsonSerializerSettings() {
				TypeNameHandling = TypeNameHandling.Objects,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
			}
		);
		static readonly CustomSerializer m_typeNameAuto = new CustomSerializer(
			new JsonSerializerSettings() {
				DefaultValueHandling = DefaultValueHandling.Ignore,
				NullValueHandling = NullValueHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Auto
			},
			new JsonSerializerSettings() {
				TypeNameHandling = TypeNameHandling.Auto,
				ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
			}
		);

		//------------------------------- PUBLIC METHODS ------------------------------ 

		public static string Serialize<T>( T obj )
		{
			return ToJSON(obj, GetSerializationSettings<T>().serializationSettings);
		}

		public static string Serialize( object obj )
		{
			return ToJSON(obj, m_typeNameAuto.serializationSettings);
		}

		public static string Serialize_WithTypeName( object obj )
		{
			return ToJSON(obj, m_typeNameObjects.serializationSettings);
		}

		public static T Deserialize<T>( string data )
		{
			return FromJSON<T>(data, GetSerializationSettings<T>().deserializationSettings);
		}

		public static object Deserialize( string data )
		{
			return FromJSON(data, m_typeNameAuto.deserializationSettings);
		}

		//------------------------------- PRIVATE METHODS -----------------------------

		static CustomSerializer GetSerializationSettings<T>()
		{
			return m_typeNameAuto;
		}

		static string ToJSON( object obj, JsonSerializerSettings settings )
		{
			if( obj == null )
				return string.Empty;

			try
			{
				const Formatting formatting =
				#if DEBUG
					Formatting.Indented;
				#else
					Formatting.None;
				#endif
				return JsonConvert.SerializeObject( obj, formatting, settings );
			}
			catch( System.Exception ex )
			{
				 LOG.Exception("ToJSON:",ex);
				 return null;
			}
		}

		static T FromJSON<T>( string json, JsonSerializerSettings settings )
		{
			if( string.IsNullOrEmpty(json) )
				return default(T);

			try
			{
				return JsonConvert.DeserializeObject<T>(json,settings);
			}
			catch( System.Exception ex )
			{
				 LOG.Exception("FromJSON:",ex);
				 return default(T);
			}
		}

		static object FromJSON( string json, JsonSerializerSettings settings )
		{
			if( string.IsNullOrEmpty(json) )
				return null;

			try
			{
				return JsonConvert.DeserializeObject(json,settings);
			}
			catch( System.Exception ex )
			{
				 LOG.Exception("FromJSON:",ex);
				 return null;
			}
		}

		//-----------------------------------------------------------------------------

		//needed for parsing statics
		public static bool GetSerializedParam<T>( object param, out T value )
		{
			if( param is T )
			{
				value = (T)param;
				return true;
			}

			value = default(T);

			if( param is long ) //int64 (used on mobile)
			{
				if( value is int )
				{
					value = (T)(object)(int)(long)param;
					return true;
				}
				if( value is uint )
				{
					value = (T)(object)(uint)(long)param;
					return true;
				}
				if( value is ulong )
				{
					value = (T)(object)(ulong)(long)param;
					return true;
				}
				return false;
			}

			if( param is double ) //NOTE that known rationals on desktop are passed as System.Single while on mobile as System.Double
			{
				if( value is float )
				{
					value = (T)(object)(float)(double)param;
					return true;
				}
				if( value is decimal )
				{
					value = (T)(object)(decimal)(double)param;
					return true;
				}
				return false;
			}

			return false;
		}
	}
}
