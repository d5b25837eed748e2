using UnityEngine;

/// <summary>
/// Sends a shooting star across the sky from this object's position on each tap.
/// </summary>
public class SpawnShootingStar : MonoBehaviour
{
	[SerializeField] private GameObject m_shootingStarPrefab;
	[SerializeField] private Vector3 m_travel = new Vector3(-60f, -20f, 0f);
	[SerializeField] private float m_travelTime = 1f;

	public void OnTouch()
	{
		GameObject star = Instantiate(m_shootingStarPrefab, transform.position, Quaternion.identity) as GameObject;
		iTweenCustom.MoveTo(star, iTweenCustom.Hash(
			"position", transform.position + m_travel,
			"time", m_travelTime,
			"easetype", iTweenCustom.EaseType.easeInQuad
		));

		// Gone as soon as the flight ends.
		Destroy(star, m_travelTime);
	}
}
