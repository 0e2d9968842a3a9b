/*
 * Pushes global shader settings. Init turns off editor mode, sets the editor ambient to 100 and
 * applies the outdoor settings. It also caches the highlight color property ID. SetShaderParams
 * can be called again to switch between the outdoor and dungeon light sets.
 */
using UnityEngine;

using pellavel;

namespace rpg
{
	public static class Shaders
	{
		static int m_highlightColor;
		public static int highlightColor{ get{ return m_highlightColor;} }		

		internal static void Init()
		{
			Shader.DisableKeyword("PELLAVEL_EDITOR_MODE");
			float unityCorrectionScale = 100;
			Shader.SetGlobalColor("_EditorAmbient", new Color(unityCorrectionScale, unityCorrectionScale, unityCorrectionScale));
			
			SetShaderParams(false);
			
			m_highlightColor = Shader.PropertyToID("_HighlightColor");
		}

		public static void SetShaderParams(bool dungeon)
		{
			GlobalParams gp = GlobalParams.instance;
			GlobalParams.Lights lights = dungeon ? gp._LightsDungeon : gp._Lights;
			
			// X-ray is turned on only outside dungeons.
			if(dungeon){
				Shader.DisableKeyword("PELLAVEL_XRAY");
			}else{
				Shader.EnableKeyword("PELLAVEL_XRAY");
			}
			Shader.SetGlobalFloat("_MaxLightsIntensity", lights._MaxIntensity);
			Shader.SetGlobalColor("_Ambient", lights._Ambient);
			
			Shader.SetGlobalFloat("_Outline", gp._OutlineMaterials._Width);
			
			// Packs the x-ray minimum distance, the range and its inverse. For example, min 2 and
			// max 10 give (2, 8, 0.125).
			Vector4 xrayParams = Vector4.zero;
			xrayParams.x = gp._XRayMaterials._MinDist;
			xrayParams.y = gp._XRayMaterials._MaxDist - gp._XRayMaterials._MinDist;
			xrayParams.z = 1.0f / (gp._XRayMaterials._MaxDist - gp._XRayMaterials._MinDist);
			Shader.SetGlobalColor("_XRayColor", gp._XRayMaterials._Color);
			Shader.SetGlobalColor("_XRayParams", xrayParams);
			
			Shader.SetGlobalVector("_DungeonWallParams", Vector4.one);
			
			Shader.SetGlobalMatrix("_SepiaColorMatrix", GlobalParams.map.sepiaColorMatrix);
		}
		
	}

}
