/*
 * A map-screen entry for one level: it stays hidden after Awake until SetOpen shows it, shows its
 * localized name and loads its level through a callback supplied by Init.
 */
namespace rpg
{
	using DunGen;
	using System;
	using pellavel;
	using UnityEngine;
	using UnityEngine.UI;
	
	[RequireComponent(typeof(SceneUID))]
	public class MapLevel : MonoBehaviour
	{
		public string levelID	{ get { return _LevelID; } }
		public MapRoad road		{ get; set; }
		public Texture2D hole	{ get { return _Hole; } }
		public GameObject mapObject { get { return _Button.gameObject; } }
		public string uid { get; private set; }
		
		#region Unity
		
		void Awake()
		{
			Show(false);
			
			// RequireComponent guarantees that SceneUID is present here.
			uid = GetComponent<SceneUID>().sceneUID;
			
			if (_LevelName)
				_LevelName.text = Localization.GetSubstitution(levelID);
		}
		
		#endregion
		
		#region Public & Events
		
		/// <summary>
		/// LoadLevel does nothing until Init has supplied the callback.
		/// </summary>
		public void Init(Action<string> loadLevel, bool interactable)
		{
			m_loadLevel = loadLevel;
			_Button.interactable = interactable;
		}
		
		public void SetOpen()
		{
			Show(true);
		}
		
		public void Select()
		{
			if (_Button)
				_Button.Select();
		}
		
		/// <summary>
		/// Because LoadLevel passes the current levelID, changing it here also changes which level
		/// the button loads.
		/// </summary>
		public void SetLevelID(string levelID)
		{
			_LevelID = levelID;
			
			if (_LevelName)
				_LevelName.text = Localization.GetSubstitution(levelID);
		}
		
		public bool IsLevel(GameObject go)
		{
			return _Button && go == _Button.gameObject;
		}
		
		public void ShowOpenEffect()
		{
			if (_OpenEffect)
				_OpenEffect.SetActive(true);
		}
		
		public void ShowTargetEffect()
		{
			if (_TargetEffect)
				_TargetEffect.SetActive(true);
		}
		
		#endregion
		
		#region Private
		
		[SerializeField] private string _LevelID;
		[SerializeField] Text _LevelName;
		[SerializeField] GameObject _ShowObjects;
		[SerializeField] GameObject _HideObjects;
		[SerializeField] Texture2D _Hole;
		[SerializeField] Button _Button;
		[SerializeField] GameObject _OpenEffect;
		[SerializeField] GameObject _TargetEffect;
		
		Action<string> m_loadLevel;

		/// <summary>
		/// Toggles the button and _ShowObjects together, with _HideObjects set to the opposite
		/// state; unassigned references are skipped.
		/// </summary>
		private void Show(bool show)
		{
			if (_Button)
				_Button.gameObject.SetActive(show);

			if (_ShowObjects)
				_ShowObjects.SetActive(show);

			if (_HideObjects)
				_HideObjects.SetActive(!show);
		}
		
		#endregion
		
		#region OnClick
		
		/// <summary>
		/// Invoked on click; it passes the current levelID to the callback from Init.
		/// </summary>
		public void LoadLevel()
		{
			if (m_loadLevel != null)
				m_loadLevel(levelID);
		}
		
		#endregion
	}
}
