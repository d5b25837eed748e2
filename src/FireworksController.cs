using UnityEngine;

/// <summary>
/// Sets off every firework under this object at once. Each firework is a burst template: a copy
/// of it is played, so the explosion on it (ExplosionPhysicsForce, run from Start) pushes what is
/// near each time, and the copy is cleared once it has burnt out.
/// </summary>
public class FireworksController : MonoBehaviour
{
	private const float BURST_TIME = 3f;

	#region public methods
	public void PlayAllFireworks()
	{
		ParticleSystem[] fireworks = GetComponentsInChildren<ParticleSystem>(true);
		Utils.Log("FireworksController: playing " + fireworks.Length + " fireworks.");

		for (int i = 0; i < fireworks.Length; i++)
		{
			GameObject burst = Instantiate(fireworks[i].gameObject, fireworks[i].transform.position, fireworks[i].transform.rotation) as GameObject;
			burst.SetActive(true);
			burst.GetComponent<ParticleSystem>().Play();
			Destroy(burst, BURST_TIME);
		}
	}
	#endregion
}
