using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first instance of each concrete type lives across scene loads; a later copy of the same
/// type destroys its own GameObject.
/// </summary>
public class UniqueAndPersistent : MonoBehaviour
{
	#region definitions
	/// <summary>
	/// Live instance per concrete type. A destroyed instance compares equal to null, so its type
	/// is free again.
	/// </summary>
	private static readonly Dictionary<Type, UniqueAndPersistent> m_instances = new Dictionary<Type, UniqueAndPersistent>();
	#endregion

	#region MonoBehaviour
	protected virtual void Awake()
	{
		UniqueAndPersistent registered;
		if (m_instances.TryGetValue(GetType(), out registered) && registered != null && registered != this)
		{
			Utils.Log("UniqueAndPersistent: " + GetType().Name + " already exists, destroying the copy.");
			Destroy(gameObject);
			return;
		}

		m_instances[GetType()] = this;
		DontDestroyOnLoad(gameObject);
	}
	#endregion
}
