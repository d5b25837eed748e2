/*
 * Keeps the first awakened copy as persistent Instance; duplicates destroy their GameObject.
 */
using UnityEngine;

public class MonoBehaviourSingleton<T> : MonoBehaviour where T :Component {

	
	/// <summary>
	/// Instance.
	/// </summary>
	public static T Instance {get; private set;}
	
	#region MonoBehavior

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public virtual void Awake() {
		if(Instance == null) {
			// Casting via object lets generic T compile; T must be the subclass.
			Instance = (T) (object) this;
			DontDestroyOnLoad(this);
		}
		else {
			Destroy(gameObject);
		}
	}
	#endregion
}
