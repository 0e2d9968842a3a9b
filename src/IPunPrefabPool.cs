using UnityEngine;

/// <summary>Defines an easy to use interface for object Instantiation and Destruction.
/// 
/// Custom implementations can be used to avoid memory allocations.
/// </summary>
public interface IPunPrefabPool
{
    /// <summary>Called to instantiate a prefab.</summary>
	GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
    /// <summary>Called to destroy an instance of a pooled prefab. Respawn rather than destroy, if suitable.</summary>
	void Destroy(GameObject gameObject);
}
