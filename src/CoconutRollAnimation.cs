using System.Collections;
using UnityEngine;

/// <summary>
/// Rolls the front coconut sideways when tapped, spinning it as it goes, and after a while rolls
/// it back to where it lay. Taps during a roll are ignored.
/// </summary>
public class CoconutRollAnimation : MonoBehaviour
{
	[SerializeField] private float m_rollDistance = 10f;
	/// <summary>
	/// Spin in revolutions over one roll, as iTween's RotateBy counts it.
	/// </summary>
	[SerializeField] private float m_rollTurns = 0.5f;
	[SerializeField] private float m_rollTime = 0.8f;
	[SerializeField] private float m_restTime = 2f;
	private Vector3 m_startPosition;
	private bool m_isAnimating = false;

	void Start()
	{
		m_startPosition = transform.position;
	}

	public void OnTouch()
	{
		if (m_isAnimating)
		{
			return;
		}

		m_isAnimating = true;
		StartCoroutine(Roll());
	}

	private IEnumerator Roll()
	{
		// Rolling toward +x turns the coconut clockwise seen from the front, that is around -z.
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash("position", m_startPosition + Vector3.right * m_rollDistance, "time", m_rollTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		iTweenCustom.RotateBy(gameObject, iTweenCustom.Hash("z", -m_rollTurns, "time", m_rollTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		yield return new WaitForSeconds(m_rollTime + m_restTime);

		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash("position", m_startPosition, "time", m_rollTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		iTweenCustom.RotateBy(gameObject, iTweenCustom.Hash("z", m_rollTurns, "time", m_rollTime, "easetype", iTweenCustom.EaseType.easeOutSine));
		yield return new WaitForSeconds(m_rollTime);

		m_isAnimating = false;
	}
}
