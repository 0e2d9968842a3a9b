/*
 * Feeds up to ten lights to shaders as global _LightNPos and _LightNColor values. Slot 0 holds the
 * single non-ranged light. Slots 1 to 9 hold ranged lights, chosen on each ManualUpdate by sorting
 * enabled lights first and then by distance from the camera minus range. Reinit must run before
 * any other call, because it builds the shader property IDs that the other methods index into.
 */
using System.Collections.Generic;
using UnityEngine;
using pellavel;

namespace rpg
{
	public class SimpleLightManager
	{
		private class SLData
		{
			public SimpleLight light;
			public SimpleLightRanged lightRanged;
			public bool ranged;
			public float range;
			public Transform transform;
		}

		private List<SLData> m_rangedLights = new List<SLData>();
		private SLData m_light;

		private int[] m_lightPosIDs;
		private int[] m_lightColorIDs;

		private const int LIGHT_COUNT = 10;
		/// <summary>
		/// Static so that the static Compare can read the camera position set by ManualUpdate.
		/// </summary>
		private static Vector3 m_camPos;

		public void Reinit()
		{
			m_lightPosIDs = new int[LIGHT_COUNT];
			m_lightColorIDs = new int[LIGHT_COUNT];

			for (int i = 0; i < LIGHT_COUNT; i++)
			{
				string lightStr = "_Light" + i;

				m_lightPosIDs[i] = Shader.PropertyToID(lightStr + "Pos");
				m_lightColorIDs[i] = Shader.PropertyToID(lightStr + "Color");

				Shader.SetGlobalColor(m_lightColorIDs[i], Color.black);
			}

			// Clears the ranged lights but keeps the non-ranged light.
			m_rangedLights.Clear();
		}

		public void AddLight(SimpleLight l)
		{
			if (!l)
				return;

			// Duplicate adds are ignored, whether the light is the non-ranged one or already in
			// the ranged list.
			if (m_light != null && m_light.light == l)
				return;
			foreach (var sl in m_rangedLights)
			{
				if (sl.light == l)
					return;
			}

			AddLightInt(l);
		}

		public void RemoveLight(SimpleLight l)
		{
			if (!l)
				return;

			if (m_light != null && m_light.light == l)
			{
				m_light = null;
				return;
			}

			for (int i = 0, count = m_rangedLights.Count; i < count; i++)
			{
				var data = m_rangedLights[i];
				if (data.light != l)
					continue;
				m_rangedLights.RemoveAt(i);
				return;
			}
		}

		public void SwitchOffAllLights()
		{
			for (int i = 0; i < LIGHT_COUNT; i++)
			{
				Shader.SetGlobalColor(m_lightColorIDs[i], Color.black);
				Shader.SetGlobalVector(m_lightPosIDs[i], Vector4.zero);
			}
		}

		public void ManualUpdate(Vector3 cameraPos)
		{
			m_camPos = cameraPos;

			m_rangedLights.Sort(Compare);

			if (m_light != null)
				SetLight(m_light, 0);
			else
				SwitchOffLight(0);

			// Example: 12 ranged lights give lightCount 9, which fills slots 1 to 9 and clears
			// none. Three ranged lights fill slots 1 to 3 and clear slots 4 to 9.
			int lightCount = Mathf.Min(m_rangedLights.Count, LIGHT_COUNT - 1);

			for (int i = 0; i < lightCount; i++)
				SetLight(m_rangedLights[i], i + 1);

			// Slot lightCount+1 onward is cleared; when there is no non-ranged light, slot 0 is
			// switched off above.
			for (int i = lightCount + 1; i < LIGHT_COUNT; i++)
				SwitchOffLight(i);
		}

		private void AddLightInt(SimpleLight l)
		{
			var lr = l as SimpleLightRanged;

			if (lr)
			{
				SLData data = new SLData();
				data.light = lr;
				data.lightRanged = lr;
				data.ranged = true;
				data.range = lr._Range;
				data.transform = lr.transform;
				m_rangedLights.Add(data);
			}
			else
			{
				if (m_light != null)
				{
					// Only the first non-ranged light is kept; any later one is dropped with a
					// warning.
					LOG.Warning("more then one non-ranged light found");
					return;
				}

				m_light = new SLData();
				m_light.light = l;
				m_light.transform = l.transform;
			}
		}

		private void SetLight(SLData l, int index)
		{
			if (!l.light.enabled)
			{
				SwitchOffLight(index);
				return;
			}

			Vector4 pos = l.transform.position;
			if (l.ranged)
			{
				float r = l.lightRanged._Range;
				// w carries the inverse squared range, so range 4 gives 1/16 = 0.0625. A
				// non-ranged light keeps w = 0 from the Vector3 conversion.
				pos.w = 1.0f / (r * r);
			}

			Shader.SetGlobalVector(m_lightPosIDs[index], pos);

			// Intensity is folded into the uploaded color.
			Color lightColor = l.light._Color * l.light._Intensity;
			Shader.SetGlobalColor(m_lightColorIDs[index], lightColor);

		}

		private void SwitchOffLight(int index)
		{
			Shader.SetGlobalColor(m_lightColorIDs[index], Color.black);
			Shader.SetGlobalVector(m_lightPosIDs[index], Vector4.zero);
		}

		private static int Compare(SLData d1, SLData d2)
		{
			if (d1.light.enabled != d2.light.enabled)
				return d1.light.enabled ? -1 : 1;
			// The score is distance to the camera minus range, so lower scores sort first. For
			// example, distance 10 with range 8 scores 2 and beats distance 5 with range 1, which
			// scores 4.
			float v1 = (d1.transform.position - m_camPos).magnitude - d1.range;
			float v2 = (d2.transform.position - m_camPos).magnitude - d2.range;
			return v1 < v2 ? -1 : 1;
		}
	}
}
