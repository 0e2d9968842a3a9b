/*
 * Declares an empty MonoBehaviour component with no members of its own.
 */
using UnityEngine;

namespace rpg
{
	public class SceneEditorLoader : MonoBehaviour
	{
	}
}
