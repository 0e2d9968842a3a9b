using System.Collections.Generic;

using System.Runtime.Serialization;

using UnityEngine;
using UnityEngine.UI;

using pellavel;

using xlsdata;

using pellavel.utils;


namespace rpg
{
	public class Localization : MonoBehaviour
	{
		[DataContract]
		public class Texts
		{
			[DataMember]
			public Dictionary< string, string > data	{ get; private set; }
		}
		

	
		public static string currentLanguage
		{
			get
			{
				return m_currentLanguage;
			}
		}
	


		public static string currentLanguageShort
		{
			get
			{
				return m_currentLanguageShort;
			}
		}


		
		public static string heroName
		{
			get
			{
				return Substitute( "[hero]" );
			}
		}



		public static string GetNPCName( string id )
		{
			return GetSubstitution( id );
		}



		public static string GetControlName( string id )
		{
			return GetUIText2( id );
		}



		public static string GetText( string id )
		{
			return "localized_" + id;
		}
		
	
		
		private static	string					m_currentLanguage		= DEFAULT_LANGUAGE;
		
		private static	string					m_currentLanguageShort	= DEFAULT_LANGUAGE_SHORT;
		

		
		private static	Dictionary< string, string >	m_locationTexts		= new Dictionary< string, string >();
		private static	Dictionary< string, string >	m_substitutions		= new Dictionary< string, string >();
		private static	Dictionary< string, string >	m_ui				= new Dictionary< string, string >();



		[SerializeField]
		private	UI									_UI;
		
		[SerializeField]
		private	Substitutions[]						_Substitutions;
	


		private	static	Font						m_font;

		private	static	Dictionary< string, string >	m_langMapping;
	



		public static void Init( string language, Dictionary< string, string > langMapping, Font font )
		{
			m_currentLanguage		= language;
			// Language codes must be at least two characters long, or Substring throws. For
			// "de-AT", the short code is "de".
			m_currentLanguageShort	= language.Substring( 0, 2 );
			m_langMapping			= langMapping;
			
			LOG.Log( "Localization language set=" + m_currentLanguage );


			m_font					= font;


			// Substitutions and UI texts come from a Localization asset under Resources. If that
			// asset is missing, both tables stay empty, and lookups fall back to empty strings or
			// ids.
			var loc = Resources.Load< Localization >( "Core/Localization" );
			
			if( !loc )
				return;


			// Substitutions must be built before InitUI, because UI texts run through Substitute
			// while they load.
			loc.InitSubstitutions();
			loc.InitUI();

		}



		/// <summary>
		/// Fallback order: the full current language, its mapped name, the mapping of its
		/// two-letter prefix, the bare prefix, then "en". The first non-null result wins, and lang
		/// reports which name was used. Returns false, with texts null, only when every step fails.
		/// </summary>
		private static bool LoadTexts( System.Func< string, Texts > loadTexts, out Texts texts, out string lang )
		{
			lang	= string.Empty;
			texts	= null;

			// The do/while(false) block exists only so that each successful step can break out to
			// the shared "return true".
			do
			{
				//     try the current language
				lang	= m_currentLanguage;
				texts	= loadTexts( lang );
		
				if( texts != null )
					break;
		

				//	 try mapping of the current language
				if( m_langMapping.TryGetValue( m_currentLanguage, out lang ) )
				{
					texts = loadTexts( lang );
			
					if( texts != null )
						break;
				}



				var currentShort = m_currentLanguage.Substring( 0, 2 );


				//     try the current language short
		
				if( m_langMapping.TryGetValue( currentShort, out lang ) )
				{
					texts = loadTexts( lang );
			
					if( texts != null )
						break;
				}



				//		maybe mapping worked incorrectly - let the try with original language

				lang	= currentShort;
				texts	= loadTexts( lang );
		
				if( texts != null )
					break;


		

				//	 try the default language
				lang	= DEFAULT_LANGUAGE_SHORT;
				texts	= loadTexts( lang );
		
				if( texts != null )
					break;

		

				return false;
			}
			while(false);


			return true;
		}



		/// <summary>
		/// Same fallback order as LoadTexts, but each candidate language is the name of a public
		/// field on T. For example, a field "en" is used when no column matches the current
		/// language.
		/// </summary>
		private static bool GetLangParams< T >( out System.Reflection.FieldInfo textField, out string lang )
		{
			textField	= null;
			lang		= string.Empty;

			do
			{
				//     try the current language
				lang		= m_currentLanguage;
				textField	= typeof( T ).GetField( lang );
		
				if( textField != null )
					break;
		

				//	 try mapping of the current language
				if( m_langMapping.TryGetValue( m_currentLanguage, out lang ) )
				{
					textField = typeof( T ).GetField( lang );
			
					if( textField != null )
						break;
				}
		

				var currentShort = m_currentLanguage.Substring( 0, 2 );

				//     try the current language short
		
				if( m_langMapping.TryGetValue( currentShort, out lang ) )
				{
					textField = typeof( T ).GetField( lang );
			
					if( textField != null )
						break;
				}



				//		maybe mapping worked incorrectly - let the try with original language

				lang		= currentShort;
				textField	= typeof( T ).GetField( lang );
		
				if( textField != null )
					break;

		

				//	 try the default language
				lang		= DEFAULT_LANGUAGE_SHORT;
				textField	= typeof( T ).GetField( lang );
		
				if( textField != null )
					break;


		

				return false;
			}
			while(false);


			return true;
		}
		


		private static string NoTrans( string id )
		{
			return string.Empty;
		}


		private static void Warning( string func, string warning )
		{
			LOG.Warning( "Localization." + func + ": " + warning );
		}



		private static void Error( string func, string error )
		{
			LOG.Error( "Localization." + func + ": " + error );
		}



		public static string GetLocationText( string textID )
		{
		    if(string.IsNullOrEmpty(textID))
		        return null;

		    // A leading "@" marks literal text. For "@Exit", the result is "Exit", with no lookup.
		    if( textID.StartsWith( NON_LOCALIZED_PREFIX ) )
		        return textID.Substring( NON_LOCALIZED_PREFIX.Length );


		    string text;
		    if( !m_locationTexts.TryGetValue( textID, out text ) )
		    {
		        Warning( "GetLocationText", "text '" + textID + "' not found" );
		        return null;
		    }

		    return text;
		}


        public static void ClearLocationTexts()
        {
            m_locationTexts.Clear();
        }


		public static void LoadLocationTexts( System.Func< string, Texts > loadTexts, string idPrefix )
		{
			string	lang;
			Texts	texts;
			if( !LoadTexts( loadTexts, out texts, out lang ) )
				return;


			// Location texts are substituted as they load, so InitSubstitutions must have run
			// beforehand. A later load under the same prefix overwrites existing keys.
			foreach( var itr in texts.data )
				m_locationTexts[ idPrefix + itr.Key ] = Substitute( itr.Value );
		}



		private const string DEFAULT_LANGUAGE		= "en-US";
		private const string DEFAULT_LANGUAGE_SHORT	= "en";

		
		
		public const string NON_LOCALIZED_PREFIX = "@";



				public static string GetSubstitution( string substID )
		{
			string substitution;
			return m_substitutions.TryGetValue( substID, out substitution ) ? substitution : NoTrans( substID );
		}


		// it searches for words in [] and replace them with substitutes from m_substitutions
		private static string Substitute( string text )
		{
			if( string.IsNullOrEmpty( text ) )
				return text;


			var	charStart	= 0;
			var charEnd		= 0;
			var charLast	= 0;
			var result		= string.Empty;
		

		
			// Scans for [id] pairs. For "Hi [hero]!" with hero=Ann, the result is "Hi Ann!". A
			// bracket that is unknown or empty stays in the output as is, because charLast does
			// not advance past it.
			while( (charStart = text.IndexOf('[', charEnd)) != -1 )
			{
				charEnd = text.IndexOf( ']', charStart );
				// An unmatched '[' ends the scan, and the tail of the text is kept unchanged.
				if( charEnd == -1 )
					break;


				// [] must to have more than 1 char inside
				var substCount = charEnd - charStart - 1;
				if( substCount <= 0 )
						continue;

	
				
				// search for current word in substitutions
				var substID = text.Substring( charStart + 1, substCount );
				string subst;
				if( !m_substitutions.TryGetValue( substID, out subst ) )
				{
					Error( "Substitute", "unable to find substitution for '" + substID + "'" );
					continue;
				}




				// add text from the end of the last substitution
				result += text.Substring( charLast, charStart - charLast );

				// add a value of the current substitution
				result += subst;


				// continue search from the end of the current substitution
				charLast = charEnd + 1;
			}

			// If nothing was replaced, the original string is returned instead of the empty
			// result.
			if( charLast == 0 )
				return text;

			// add the end of the string if there are any chars left
			if( charLast < text.Length )
				result += text.Substring( charLast ); 
		


			return result;
		}



		// UI ----



		private void InitSubstitutions()
		{
			m_substitutions.Clear();

			System.Reflection.FieldInfo textField;
			string lang;
			// If no language column is found, the substitutions table stays empty after the Clear
			// above.
			if( !GetLangParams<Substitutions.Params>( out textField, out lang ) )
				return;

		
			// substitutions may be provided by several spreadsheets, combine them in a single table
			foreach( var itr in _Substitutions.GetNonNull() )
				AddSubstitutions( itr, textField );
		}



		private void AddSubstitutions( Substitutions subst, System.Reflection.FieldInfo textField )
		{
			foreach( var itr in subst.data )
			{
				// text_id cannot be empty!
				if( string.IsNullOrEmpty( itr.text_id ) )
					continue;


				// text_id already added, i.e. exists
				if( m_substitutions.ContainsKey( itr.text_id ) )
				{
					continue;
				}


				// value is null or empty
				var value = textField.GetValue( itr ) as string;
				// Rows whose cell is empty for this language are skipped, which lets a later sheet
				// supply the value.
				if( string.IsNullOrEmpty( value ) )
				{
					continue;
				}
			
								

				// add the key-value
				m_substitutions.Add( itr.text_id, value );
			}
		}



		// it returns an empty string in case if the string does not exist
		public static string GetUIText( string textID )
		{
			string text;
			if( m_ui.TryGetValue( textID, out text ) )
				return text;

			// bad localization
			return NoTrans( textID );
		}


		
		// it returns the string in case if the string does not exist
		public static string GetUIText2( string textID )
		{
			string text;
			// Falls back to the id itself, unlike GetUIText, which returns an empty string.
			return m_ui.TryGetValue( textID, out text ) ? text : textID;
		}


		

		public static void LocalizeUI( GameObject go )
		{
			if( !go )
				return;


			// get localized texts recursively
			var texts = pellavel.unity.ObjectHelper.GetComponentsInChildren< Text >( go );

			var count = texts.Length;
			for( var k = 0; k != count; ++k )
			{
				var text = texts[k];

				// empty
				if( string.IsNullOrEmpty( text.text ) )
					continue;
				

				// check if text is not localized
				if( text.text.StartsWith( NON_LOCALIZED_PREFIX ) )
				{
					text.text = text.text.Substring( NON_LOCALIZED_PREFIX.Length );
				}
				else
				{
					// Any label text without the "@" prefix is treated as a UI text id. An unknown
					// id blanks the label.
					text.text = GetUIText( text.text );
				}



				// The font override applies only when Init received a font.
				if(m_font)
					text.font = m_font;
			}

			

		}



		private void InitUI()
		{
			m_ui.Clear();

			System.Reflection.FieldInfo textField;
			
			string lang;
			if( !GetLangParams<UI.Params>( out textField, out lang ) )
				return;

		

			// Duplicate ids keep their first row, and empty cells are skipped, so those ids
			// resolve to an empty string in GetUIText.
			foreach( var itr in _UI.data )
			{
				// text_id cannot be null or empty
				if( string.IsNullOrEmpty( itr.text_id ) )
					continue;


				// text_id already added
				if( m_ui.ContainsKey( itr.text_id ) )
				{
					continue;
				}


				// text_id is not localized or empty
				var text = textField.GetValue( itr ) as string;
				if( string.IsNullOrEmpty( text ) )
				{
					continue;
				}
			

				m_ui.Add( itr.text_id, Substitute(text) );
			}
		}

	}
}
