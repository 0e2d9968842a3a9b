/*
 * Sets a shader highlight color on a tracked list of renderers. Highlight shows a color and starts
 * a timer, and Update is meant to be called by the owner every frame to restore the default color.
 * Renderers can be added or removed at any time. Only the renderers in the list when a color is
 * set receive it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace rpg
{
	public class ObjectHighlighter
	{
		// ----------------------------------------------------------------
		public bool complete{ get{ return m_timer == null || m_timer.fired; } }

		// ----------------------------------------------------------------
		public void SetDefaultColor(Color color)
		{
			m_defaultColor = color;
			
			// While a highlight is active, the new default is only stored, and Update applies it
			// later.
			if(complete)
			{
				SetColor(m_defaultColor);
			}
		}
		
		// ----------------------------------------------------------------
		public void AddHighglight(Renderer[] renderers)
		{
			if(renderers == null)
			{
				return;
			}
			
			foreach(Renderer r in renderers)
			{
				if(r)
				{
					// Duplicates are not filtered. Each removal takes out only one occurrence per
					// listed renderer.
					m_renderers.Add(r);
				}
			}
		}
		
		// ----------------------------------------------------------------
		public void RemoveHighglight(Renderer[] renderers)
		{
			if(renderers == null)
			{
				return;
			}
			
			foreach(Renderer r in renderers)
			{
				if(!r)
				{
					continue;
				}
				
				int i = m_renderers.IndexOf(r);
				if(i != -1)
				{
					m_renderers.RemoveAt(i);
				}
			}
		}

		// ----------------------------------------------------------------
		public void Highlight(Color c, float duration)
		{
			SetColor(c);
			m_timer = new pellavel.WaitTimer(duration);
		}

		// ----------------------------------------------------------------
		public void Update()
		{
			if(m_timer)
			{
				SetColor(m_defaultColor);
			}
		}
		
		// ----------------------------------------------------------------
		private void SetColor(Color c)
		{
			foreach(Renderer r in m_renderers)
			{
				if(r && r.material)
				{
					// Renderer.material gives each renderer its own material instance, so shared
					// materials on other objects stay unchanged.
					r.material.SetColor(Shaders.highlightColor, c);
				}
			}
		}

		private pellavel.WaitTimer m_timer;
		private List<Renderer> m_renderers = new List<Renderer>();
		
		private Color m_defaultColor = Color.black;
	}
}
