/*
 * Drives a bowling ball from touch swipes. SubscribeEvent and UnsubscribeEvent add and remove the
 * EasyTouch handlers, and m_shouldSubscribeToEvents keeps either from running twice in a row. A
 * touch that raycasts onto the ball arms the swipe. On swipe end a second raycast gives the
 * direction, the ball is launched with a velocity change, and the handlers are removed until the
 * next enable. While rolling, Update adds spin torque each frame, OnCollisionEnter records each
 * pin once per roll, and the BallStopper trigger ends the roll and raises the stop callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BallAnim))]
public class BowlingBallController : MonoBehaviour
{
	/// <summary>
	/// When true and the ball is stopped, Update moves the ball toward m_currentTarget and calls
	/// Reset once it arrives.
	/// </summary>
	private bool m_moveToTarget;
	private bool m_swipeOnBall;
	private bool m_isRolling;

	/// <summary>
	/// True while the ball is out of play. A launch clears it; BallStopper, the roll timeout, Reset
	/// and a failed launch raycast set it again.
	/// </summary>
	private bool m_ballStopped = true;

	[SerializeField]
	private LayerMask m_rayCastLayerMask;

	[SerializeField]
	private LayerMask m_bowlingMask;

	[SerializeField]
	private AudioSource m_bowlRolling;

	[SerializeField]
	private AudioSource m_bowlingStrike;

	[SerializeField]
	private AudioSource m_bowlingRelease;

	[SerializeField]
	private AudioSource m_bowlingSwipe;

	[SerializeField]
	private Transform m_resetPosition;

	/// <summary>
	/// The launch direction is normalized before this is applied, so the velocity change is at most
	/// this value. For example, direction (0.6, 0, 0.8) times 5 gives (3, 0, 4).
	/// </summary>
	[SerializeField]
	private float m_swipeForceMultiplier = 5f;

	private float m_forwardForce = 100f;

	private float m_sideForce = 100f;

	private Action<Collision> m_onHitEvent;

	private Action m_onStopEvent;

	private Action m_onLaunchEvent;

	/// <summary>
	/// Pins hit during the current roll, used to stop a pin from being reported twice. Reset clears
	/// it.
	/// </summary>
	private List<GameObject> m_currentRollHits;

	private Vector3 m_currentTarget;

	private Quaternion m_initialRotation;

	private Vector3 m_spinVector = Vector3.zero;

	private Vector3 m_initialPosition = Vector3.zero;

	/// <summary>
	/// Seconds of rolling before Update moves the ball to m_resetPosition.
	/// </summary>
	private float m_timeUntilReset = 7.5f;

	private float m_resetTimer;

	/// <summary>
	/// True while the handlers are detached, so each handler is attached at most once.
	/// </summary>
	private bool m_shouldSubscribeToEvents = true;

	/// <summary>
	/// World position of the ball under the touch-down, used as the start of the launch direction.
	/// </summary>
	private Vector3 m_initialTouchPosition;

	private BallAnim m_ballAnim;

	public void AddOnCollideCallback(Action<Collision> p_callback)
	{
		m_onHitEvent += p_callback;
	}

	public void RemoveOnCollideCallback(Action<Collision> p_callback)
	{
		m_onHitEvent -= p_callback;
	}

	public void AddOnStopCallback(Action p_callback)
	{
		m_onStopEvent += p_callback;
	}

	public void RemoveOnStopCallback(Action p_callback)
	{
		m_onStopEvent -= p_callback;
	}

	public void AddOnLaunchCallback(Action p_callback)
	{
		m_onLaunchEvent += p_callback;
	}

	public void RemoveOnLaunchCallback(Action p_callback)
	{
		m_onLaunchEvent -= p_callback;
	}

	public List<GameObject> GetCurrentRollHits()
	{
		return m_currentRollHits;
	}

	/// <summary>
	/// Attaches the touch handlers. The bounce starts after 1 s, but only if the object is active,
	/// because a coroutine cannot start on an inactive object.
	/// </summary>
	public void EnableBowlingBall()
	{
		ActivateBallControls();
		if (base.gameObject.activeInHierarchy)
		{
			StartCoroutine(StartWriggle(1f));
		}
	}

	public void DisableBowlingBall()
	{
		DeactivateBallControls();
		StopAllCoroutines();
		m_ballAnim.ToggleBounce(false);
	}

	private void ActivateBallControls()
	{
		SubscribeEvent();
	}

	private void DeactivateBallControls()
	{
		UnsubscribeEvent();
	}

	/// <summary>
	/// With p_moveImmediately false, the target is only stored and the ball does not move.
	/// </summary>
	public void SetReturnPosition(Vector3 p_position, bool p_moveImmediately)
	{
		m_moveToTarget = p_moveImmediately;
		m_currentTarget = p_position;
	}

	public void ReturnToInitialPosition()
	{
		base.transform.position = m_initialPosition;
	}

	/// <summary>
	/// Clears the roll state, velocities and rotation, but leaves the position unchanged.
	/// </summary>
	public void Reset()
	{
		m_ballStopped = true;
		m_moveToTarget = false;
		m_isRolling = false;
		m_resetTimer = 0f;
		m_currentRollHits.Clear();
		GetComponent<Rigidbody>().velocity = Vector3.zero;
		GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
		StopAllCoroutines();
		m_ballAnim.ToggleBounce(false);
		base.gameObject.transform.rotation = m_initialRotation;
	}

	public void SubscribeEvent()
	{
		if (m_shouldSubscribeToEvents)
		{
			m_shouldSubscribeToEvents = false;
			EasyTouch.On_TouchDown += OnSwipeStart;
			EasyTouch.On_SwipeEnd += OnSwipeEnd;
		}
	}

	private void OnSwipeStart(Gesture gesture)
	{
		// Cleared on every touch, so a swipe counts only if the same touch began on the ball.
		m_swipeOnBall = false;
		if (!m_isBlockerActive)
		{
			Ray ray = Camera.main.ScreenPointToRay(gesture.position);
			if (Physics.Raycast(ray, out var hitInfo, float.PositiveInfinity, m_bowlingMask.value))
			{
				m_swipeOnBall = true;
				m_initialTouchPosition = hitInfo.transform.position;
			}
		}
	}

	private void OnSwipeEnd(Gesture gesture)
	{
		// Swipes pointing down the screen (negative y) are ignored.
		if (m_isBlockerActive || !m_swipeOnBall || !(gesture.swipeVector.y >= 0f))
		{
			return;
		}

		StopAllCoroutines();
		m_ballAnim.ToggleBounce(false);
		m_swipeOnBall = false;
		m_ballStopped = false;
		m_isRolling = true;
		// Handlers stay detached for the roll, so a second swipe cannot launch the ball again.
		UnsubscribeEvent();
		m_bowlRolling.Play();
		m_bowlingRelease.Play();
		m_bowlingSwipe.Play();
		Ray ray = Camera.main.ScreenPointToRay(gesture.position);
		Debug.DrawRay(ray.origin, ray.direction * 150f, Color.green, 100f, false);
		if (Physics.Raycast(ray, out var hitInfo, float.PositiveInfinity, m_rayCastLayerMask.value))
		{
			// The direction runs from the ball's touch-down position to the point under the finger
			// at swipe end.
			m_spinVector = (hitInfo.point - m_initialTouchPosition).normalized;
			Vector3 force = m_spinVector * m_swipeForceMultiplier;
			// Dropping y keeps the push along the lane. The vector is not normalized again, so a
			// steep direction gives a weaker push.
			force.y = 0f;
			GetComponent<Rigidbody>().AddForce(force, ForceMode.VelocityChange);
			if (m_onLaunchEvent != null)
			{
				m_onLaunchEvent();
			}
		}
		else
		{
			// If the end ray hits nothing, there is no launch direction, so the ball is stopped
			// again and the handlers are added back for another try.
			m_ballStopped = true;
			m_isRolling = false;
			m_bowlRolling.Stop();
			SubscribeEvent();
		}
	}

	public void UnsubscribeEvent()
	{
		if (!m_shouldSubscribeToEvents)
		{
			m_shouldSubscribeToEvents = true;
			EasyTouch.On_TouchDown -= OnSwipeStart;
			EasyTouch.On_SwipeEnd -= OnSwipeEnd;
		}
	}

	private void OnDisable()
	{
		UnsubscribeEvent();
	}

	private void OnDestroy()
	{
		UnsubscribeEvent();
	}

	/// <summary>
	/// maxAngularVelocity is raised to 1000 so that the per-frame torque in Update can spin the
	/// ball well past Unity's default cap.
	/// </summary>
	public void Awake()
	{
		m_currentRollHits = new List<GameObject>();
		m_initialRotation = base.gameObject.transform.rotation;
		m_initialPosition = base.gameObject.transform.position;
		base.gameObject.GetComponent<Rigidbody>().maxAngularVelocity = 1000f;
		m_ballAnim = GetComponent<BallAnim>();
	}

	public void Update()
	{
		if (m_ballStopped && m_moveToTarget)
		{
			// Moves at 100 units per second. MoveTowards returns the exact target once it is
			// within one step, so the equality check below is reached.
			Vector3 position = Vector3.MoveTowards(base.transform.position, m_currentTarget, Time.deltaTime * 100f);
			GetComponent<Rigidbody>().velocity = Vector3.one;
			base.transform.position = position;
			if (position.Equals(m_currentTarget))
			{
				m_bowlRolling.Stop();
				Reset();
			}
		}
		else if (m_isRolling)
		{
			// A constant forward roll about x (100 per second) is combined with side spin about z
			// and y, each equal to -spinVector.x × 100. For example, spinVector.x = 0.6 gives -60
			// on each.
			GetComponent<Rigidbody>().AddTorque((Vector3.right * m_forwardForce + Vector3.forward * m_spinVector.x * -1f * m_sideForce + Vector3.up * m_spinVector.x * -1f * m_sideForce) * Time.deltaTime, ForceMode.VelocityChange);
			if ((m_resetTimer += Time.deltaTime) >= m_timeUntilReset)
			{
				m_ballStopped = true;
				m_moveToTarget = false;
				m_isRolling = false;
				m_resetTimer = 0f;
				// The ball is moved here without calling Reset, and with m_moveToTarget false it
				// stays put until SetReturnPosition is called.
				base.transform.position = m_resetPosition.position;
			}
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		GameObject hitObj = collision.gameObject;
		// Only objects tagged BowlingPin count, and each one only once per roll.
		if (!hitObj.tag.Equals("BowlingPin") || m_currentRollHits.Contains(collision.gameObject))
		{
			return;
		}
		BowlingPin pin = hitObj.GetComponent<BowlingPin>();
		// Pins already down, or with a negative index, are skipped.
		if (!pin.GetIsDown() && pin.GetIndex() >= 0)
		{
			m_onHitEvent(collision);
			m_currentRollHits.Add(collision.gameObject);
			// OnCollisionEnter is handed to the pin as its chain callback, so collisions the pin
			// reports pass through the same tag and duplicate checks.
			pin.AddChainCollisionCallback(OnCollisionEnter);
			pin.SetIsDown(true);
			pin.OnHit();
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		string tag = other.gameObject.tag;
		if (tag.Equals("BackCollider"))
		{
			GetComponent<Rigidbody>().AddTorque(new Vector3(0f, 0f, 200000f), ForceMode.Acceleration);
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			// After the back collider, velocity is zeroed and then replaced with 200 along x.
			GetComponent<Rigidbody>().velocity = new Vector3(200f, 0f, 0f);
		}
		else if (tag.Equals("BowlingGutter"))
		{
			GetComponent<Rigidbody>().AddTorque(new Vector3(0f, 0f, 200000f), ForceMode.Acceleration);
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Rigidbody>().AddForce(0f, 0f, 10f, ForceMode.VelocityChange);
			// In the gutter the final velocity is -300 along z, which overrides the force added
			// just before it.
			GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, -300f);
		}
		else if (other.gameObject.name.Equals("BallStopper"))
		{
			m_ballStopped = true;
			m_isRolling = false;
			GetComponent<Rigidbody>().velocity = Vector3.zero;
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			m_onStopEvent();
		}
	}

	private void OnTriggerStay(Collider other)
	{
		if (other.gameObject.tag.Equals("BowlingGutter") && !m_ballStopped)
		{
			// While the ball is in play inside the gutter, velocity is forced to -1000 along z on
			// every physics step.
			GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, -1000f);
		}
	}

	/// <summary>
	/// Static, so one flag blocks touch input for every ball instance at once.
	/// </summary>
	private static bool m_isBlockerActive = false;

	public static void SetBlockerActive(bool p_isActive)
	{
		m_isBlockerActive = p_isActive;
	}

	private IEnumerator StartWriggle(float p_delay)
	{
		yield return new WaitForSeconds(p_delay);
		m_ballAnim.ToggleBounce(true);
	}
}
