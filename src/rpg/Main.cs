/*
 * Keeps a single Main object alive across scene loads, makes sure a platform user id is stored in
 * PlayerPrefs, and passes Unity frame and application callbacks on to App.
 */
using UnityEngine;


namespace rpg
{
	public class Main : MonoBehaviour
	{
		public static bool loaded
		{
			get
			{
				return m_instance != null;
			}
		}
		
		
		
		private static Main	m_instance = null;
		
		
		
		private void Awake()
		{
			// A second copy logs an error and destroys its own object, so the first instance
			// stays.
			if( m_instance != null )
			{
				App.Error( "Main already exists" );
				DestroyImmediate( gameObject );
				return;
			}
			
			
			
			var uid = PlayerPrefs.GetString( "platformUserID" );
			if( string.IsNullOrEmpty( uid ) )
			{
				// new platform id, create it
				uid = pellavel.math.Random.Default.NextString( 16 );
				PlayerPrefs.SetString( "platformUserID", uid );
				PlayerPrefs.Save();
			}
			
			
			m_instance = this;
			name = "@main";
			DontDestroyOnLoad( gameObject );
		}
				
				
				
		private void Update()
		{
			App.OnBeginFrame();
		}
		


		/// <summary>
		/// LateUpdate runs after every Update of the frame, so OnEndFrame follows all of them.
		/// </summary>
		private void LateUpdate()
		{
			App.OnEndFrame();
		}



		private void OnApplicationPause( bool pause )
		{
			App.OnApplicationPause( pause );
		}



		private void OnApplicationQuit()
		{
			App.OnApplicationQuit();
		}
	}
}
