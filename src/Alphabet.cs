/*
 * Animates one letter of a word. It rises, twirls into its slot and reports its arrival, and it
 * can also shake, wriggle, hop, celebrate, grey out or drop under physics. A caller supplies the
 * index, letter and callback with InitializeWithCallback and the slot with SetEndPosition, then
 * calls SetupTrajectory. SetupTrajectory's delayed Twirl starts MoveToSlot, and that tween's
 * completion calls ReachedSlot. The pose that MoveToSlot picks from the tables built in Start is
 * stored in m_alphabetRotation, and FaceScreen, GreyOut, EndWordAction and ToggleWriggle put it
 * back. Timed steps are chained by method name through Invoke, coroutines and iTweenCustom
 * callbacks.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class Alphabet : MonoBehaviour
{
   	private const float TRAJECTORY_TIME = 0.5f; // half a second to reach target trajectory
	/// <summary>
	/// This is the shake offset in units, and ShakeLeft and ShakeRight also use it as a factor of
	/// their hand-off wait: 1.5 * 2 * 0.3 = 0.9 s.
	/// </summary>
	private const float EXTRA_JUMP_DISTANCE = 1.5f;
	/// <summary>
	/// Each shake makes this many up-and-down passes of SHAKE_DELAY each, so two passes take 0.6 s.
	/// </summary>
	private const int SHAKE_REPEAT_TIMES = 2;
	private const float SHAKE_DELAY = 0.3f;
    /// <summary>
    /// FallDown waits this long before turning gravity on, so the 0.05 s lift and the shake play
    /// first.
    /// </summary>
    private const float FALL_DELAY = 0.55f;

	/// <summary>
	/// MoveToSlot tweens to this point. GreyOut and EndWordAction move it to the top of their hop,
	/// so it does not always hold the slot.
	/// </summary>
	private Vector3 m_endPosition;
	/// <summary>
	/// This keeps the slot exactly as SetEndPosition received it, so every snap back
	/// (ToggleWriggle, GreyOut, EndWordAction) returns to the slot even after m_endPosition has
	/// moved.
	/// </summary>
	private Vector3 m_endPositionCache;
	private Vector3 m_currentPosition;

	/// <summary>
	/// Celebrate sets this and GreyOut clears it. While it is true, ReachedSlot does not call back.
	/// </summary>
	public bool m_letterPlacedCorrectly;
	/// <summary>
	/// EndWordAction reads and clears this. When it is set, the hop starts from the slot instead of
	/// from m_endPosition.
	/// </summary>
	public bool m_removedLetter;

	public static bool m_isVowel;
	public static char m_value;

	private int m_index;
	/// <summary>
	/// ReachedSlot calls this without a null check, so InitializeWithCallback must run before an
	/// unplaced letter finishes MoveToSlot.
	/// </summary>
	private Action<int, char> m_onReachedSlotCallback;
	/// <summary>
	/// This one is optional. InvokeFallDown skips it when it is null.
	/// </summary>
	private Action<Alphabet> m_onFallCallback;
	private char m_letter;

	/// <summary>
	/// These are fetched in Start. Celebrate needs the renderer and particle system, and
	/// InvokeFallDown needs the rigidbody.
	/// </summary>
	private Renderer m_renderer;
	private ParticleSystem m_particleSystem;
	private Rigidbody m_rigidBody;

	/// <summary>
	/// GreyOut applies this material and Celebrate applies m_enabledMat.
	/// </summary>
	[SerializeField]
	private Material m_disabledMat;

	[SerializeField]
	private Material m_enabledMat;

	// rotation Euler Angles 
	Vector3[] m_threeLetterRotations;
	/// <summary>
	/// One table per word length that MoveToSlot supports, indexed by the letter's position in the
	/// word.
	/// </summary>
	Vector3[] m_fourLetterRotations;
	Vector3[] m_fiveLetterRotations;

	/// <summary>
	/// Together with m_letterIndex, this picks the row in MoveToSlot. Both are set only by
	/// SetupTrajectory.
	/// </summary>
	private int m_wordLength;
	private int m_letterIndex;

	// Store proper rotation for letter
	private AlphabetRotation m_alphabetRotation;

	#region Unity Functions
	/// <summary>
	/// MoveToSlot indexes the tables built here, so it needs Start to have run first.
	/// </summary>
	void Start()
	{
		m_renderer = GetComponent<Renderer>();
		m_particleSystem = GetComponent<ParticleSystem>();
        m_rigidBody = GetComponent<Rigidbody>();


		// Setup Rotation lookup tables
		m_threeLetterRotations = new Vector3[3];
		// The middle entries sit at (340, 180, 0). The outer ones shift y away from 180 and tilt
		// z, e.g. y = 170 and 191 for the two ends of a three-letter word.
		m_threeLetterRotations[0] = new Vector3(341f, 170f, 4f);
		m_threeLetterRotations[1] = new Vector3(340f, 180f, 0f);
		m_threeLetterRotations[2] = new Vector3(341f, 191f, 356f);

		m_fourLetterRotations = new Vector3[4];
		m_fourLetterRotations[0] = new Vector3(342f, 171f, 3f);
		m_fourLetterRotations[1] = new Vector3(340f, 180f, 0f);
		m_fourLetterRotations[2] = new Vector3(339f, 184f, 358f);
		m_fourLetterRotations[3] = new Vector3(341f, 185f, 358f);

		m_fiveLetterRotations = new Vector3[5];
		m_fiveLetterRotations[0] = new Vector3(342f, 167f, 4f);
		m_fiveLetterRotations[1] = new Vector3(341f, 178f, 1f);
		m_fiveLetterRotations[2] = new Vector3(340f, 180f, 0f);
		m_fiveLetterRotations[3] = new Vector3(341f, 183f, 359f);
		m_fiveLetterRotations[4] = new Vector3(342f, 190f, 357f);
	}

	#endregion
	#region Static Functions
	/// <summary>
	/// This loads from Resources on every call. Resources.Load returns null when no asset exists at
	/// the path.
	/// </summary>
	public static Material GetFilledLetterMaterial(char p_letter)
	{
		bool isVowel = IsVowel(p_letter);
		string path = isVowel ? "Materials/Alphabet_Vowel" : "Materials/Alphabet_Consonent";
		return Resources.Load(path) as Material;
	}
	#endregion

	#region Public Functions
	public char GetLetter()
	{
		return this.m_letter;
	}

	public void SetEndPosition(Vector3 p_slotPosition)
	{
		this.m_endPosition = p_slotPosition;
		this.m_endPositionCache = p_slotPosition;
	}

	public void SetOnFallCallback(Action<Alphabet> p_callback)
	{
		this.m_onFallCallback = p_callback;
	}

	#endregion

	/// <summary>
	/// Only the ten ASCII vowels of either case match, so 'y' and accented letters count as
	/// consonants.
	/// </summary>
	public static bool IsVowel(char p_letter)
	{
		bool isVowel = "aeiouAEIOU".IndexOf(p_letter) >= 0;
		return isVowel;
	}

	public void InitializeWithCallback(int p_index, char p_letter, Action<int, char> p_callback)
	{
		this.m_index = p_index;
		this.m_letter = p_letter;
		this.m_onReachedSlotCallback = p_callback;
	}

	/// <summary>
	/// The letter is turned to (0, 180, 0) and lifted 7.5 units over 0.5 s, and then Twirl sends it
	/// to its slot. For MoveToSlot to pick a pose, p_wordLength must be 3, 4 or 5 and p_letterIndex
	/// must be below it.
	/// </summary>
	public void SetupTrajectory(int p_wordLength, int p_letterIndex)
	{
		this.m_wordLength = p_wordLength;
		this.m_letterIndex = p_letterIndex;

		this.transform.rotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
		Levitate(7.5f, 0.5f);
		Invoke("Twirl", 0.5f);
	}

    /// <summary>
    /// Defaults to the middle of a three-letter word, which gives the pose (340, 180, 0).
    /// </summary>
    public void SetupTrajectory() {
        SetupTrajectory(3, 1);
    }

	/// <summary>
	/// The target is computed from wherever the letter is when this is called, not from the slot.
	/// </summary>
	public void Levitate(float p_distance, float p_time)
	{
		iTweenCustom.MoveTo(
            gameObject,
			iTweenCustom.Hash(
                new object[]{
                    "position", transform.position +(Vector3.up * p_distance),
                    "easetype", iTweenCustom.EaseType.easeOutSine,
                    "time", p_time
                }
            )
        );
	}

	/// <summary>
	/// The letter tilts -15 degrees about z and then bounces along its tilted up axis between
	/// points 1.5 units above and below where it started.
	/// </summary>
	public void ShakeLeft()
	{
		gameObject.transform.Rotate(new Vector3(0f, 0f, -15f));

		// Every target is computed now from the same starting point. With i = 0 and 1, the letter
		// goes up at 0 s, down at 0.15 s, up at 0.3 s and down at 0.45 s, and finishes at 0.6 s.
		for (int i = 0; i < SHAKE_REPEAT_TIMES; i++)
		{
			iTweenCustom.MoveTo(
                gameObject,
				iTweenCustom.Hash(
                    new object[]{
                        "position", transform.position + (transform.TransformDirection(Vector3.up) * EXTRA_JUMP_DISTANCE),
                        "delay", SHAKE_DELAY * i,
                        "time", SHAKE_DELAY / 2f,
                        "easetype", iTweenCustom.EaseType.easeInOutQuad
                    }
                )
            );
			iTweenCustom.MoveTo(
                gameObject,
				iTweenCustom.Hash(
                    new object[]{
                        "position", transform.position + (transform.TransformDirection(Vector3.down) * EXTRA_JUMP_DISTANCE),
                        "delay", SHAKE_DELAY / 2f + (i * SHAKE_DELAY),
                        "time", SHAKE_DELAY / 2f,
                        "easetype", iTweenCustom.EaseType.easeInOutQuad
                    }
                )
            );
		}
		
		// ShakeRight starts 0.9 s after ShakeLeft, which leaves 0.3 s of rest after the last pass.
		Invoke("ShakeRight", EXTRA_JUMP_DISTANCE * SHAKE_REPEAT_TIMES * SHAKE_DELAY);
	}

	public void ShakeRight()
	{
		// The +30 cancels ShakeLeft's -15 and tilts the letter 15 degrees the other way.
		gameObject.transform.Rotate(new Vector3(0f, 0f, 30f));

		for(int i = 0; i < SHAKE_REPEAT_TIMES; i++)
		{
			iTweenCustom.MoveTo(
                gameObject, 
				iTweenCustom.Hash(
                    new object[]{
                        "position", transform.position + (transform.TransformDirection(Vector3.up) * EXTRA_JUMP_DISTANCE), 
                        "delay", SHAKE_DELAY * i, 
                        "time", SHAKE_DELAY/2f, 
                        "easetype", iTweenCustom.EaseType.easeInOutQuad
                    }
                )
            );
			iTweenCustom.MoveTo(
                gameObject, 
				iTweenCustom.Hash(
                    new object[]{
                        "position", transform.position + (transform.TransformDirection(Vector3.down) * EXTRA_JUMP_DISTANCE), 
                        "delay", ((SHAKE_DELAY / 2f) + (i * SHAKE_DELAY)), 
                        "time", SHAKE_DELAY / 2f, 
                        "easetype", iTweenCustom.EaseType.easeInOutQuad
                    }
                )
            );
		}

		// Twirl clears the tilt and flies the letter to its slot.
		Invoke("Twirl", EXTRA_JUMP_DISTANCE * SHAKE_REPEAT_TIMES * SHAKE_DELAY);
	}

	/// <summary>
	/// Stopping rotate tweens first keeps an earlier spin from fighting the reset. MoveToSlot must
	/// run before FaceScreen, because it fills m_alphabetRotation, and the spin then starts from
	/// that pose.
	/// </summary>
	public void Twirl()
	{
		iTweenCustom.Stop(gameObject, "rotate");
		transform.rotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));

		MoveToSlot();
		FaceScreen();

		iTweenCustom.RotateBy( 
            gameObject, 
			iTweenCustom.Hash(
                new object[]{
                    "y", 1, 
                    "time", 0.5f
                }
            )
        );
	}

	/// <summary>
	/// Needs an AudioSource on the same object. The clip is reloaded from Resources on each call.
	/// </summary>
	public void ShakeDown()
	{
		AudioSource source = GetComponent<AudioSource>();
		source.clip = Resources.Load("Audio/SFX/SFX_ZW_BowlingSwing") as AudioClip;
		source.Play();
		
		iTweenCustom.ShakePosition( 
            gameObject, 
			iTweenCustom.Hash(
                new object[]{
                    "z", 1, 
                    "x", 1, 
                    "time", 0.5f
                }
            )
        );
	}

	public void MoveToSlot()
	{
		// Get the proper rotation for this alphabet
		switch(m_wordLength) {
			case 3:
				m_alphabetRotation.rotation = m_threeLetterRotations[m_letterIndex];
				break;
			case 4:
				m_alphabetRotation.rotation = m_fourLetterRotations[m_letterIndex];
				break;
			case 5:
				m_alphabetRotation.rotation = m_fiveLetterRotations[m_letterIndex];
				break;
		}

		Utils.Log("rotation for length " + m_wordLength + ", index " + m_letterIndex + ": " + m_alphabetRotation.rotation);
		// When the tween completes, iTweenCustom calls ReachedSlot on this object by name.
		iTweenCustom.MoveTo(
            gameObject, 
			iTweenCustom.Hash(
                new object[]{
                    "position", m_endPosition, 
                    "easetype", iTweenCustom.EaseType.easeOutSine, 
                    "time", TRAJECTORY_TIME, 
                    "oncomplete", "ReachedSlot", 
                    "oncompletetarget", this.gameObject
                }
            )
        );
	}

	private void FaceScreen()
	{
		transform.rotation = Quaternion.Euler(m_alphabetRotation.rotation);
	}

	private void OnDestroy()
	{
		this.m_onFallCallback = null;
		this.m_onReachedSlotCallback = null;
	}

	/// <summary>
	/// A letter that Celebrate has already marked correct does not report again if it flies back to
	/// its slot.
	/// </summary>
	private void ReachedSlot()
	{
		if (!m_letterPlacedCorrectly)
		{
			this.m_onReachedSlotCallback.Invoke(m_index, m_letter);
		}
	}

	/// <summary>
	/// Because of the IsInvoking guard, repeat calls during the 0.55 s wait do nothing. A call made
	/// after the drop has fired starts another drop.
	/// </summary>
	public void FallDown()
	{
		if (IsInvoking("InvokeFallDown"))
		{
			return;
		}

		// The timeline is a 3.5-unit lift over 0.05 s, then the sound and shake at 0.05 s, then
		// gravity at 0.55 s.
		Levitate(3.5f, 0.05f);
		Invoke("ShakeDown", 0.05f);
        Invoke("InvokeFallDown", FALL_DELAY);
	}

	/// <summary>
	/// Turning the wriggle on cancels the flight and snaps to the slot, so the wriggle rocks the
	/// letter in place. Turning it off stops the rotate tweens and both named coroutines, then puts
	/// back the stored pose.
	/// </summary>
	public void ToggleWriggle(bool p_shouldWriggle)
	{
		const float delay = 0.2f;

		if (p_shouldWriggle)
		{
			iTweenCustom.Stop(base.gameObject, "move");
			transform.position = m_endPositionCache;
			StartCoroutine("WriggleRight", delay);
		}
		else
		{
			iTweenCustom.Stop(base.gameObject, "rotate");
			// Name-based StopCoroutine stops only coroutines started by name, which is why the
			// wriggle above is started by name.
			StopCoroutine("WriggleRight");
			StopCoroutine("WriggleLeft");
			transform.rotation = Quaternion.Euler(m_alphabetRotation.rotation);
		}
	}

	/// <summary>
	/// One cycle with p_delay 0.2 tilts +0.05 over 0.1 s, holds from 0.1 to 0.2 s, and tilts back
	/// from 0.2 to 0.3 s. WriggleLeft is then started with 0.2 when the tween completes.
	/// </summary>
	private IEnumerator WriggleRight(float p_delay)
	{
		iTweenCustom.RotateBy(
            base.gameObject,
			iTweenCustom.Hash(
                new object[]{
                    "name", "Wriggle",
                    "z", 0.05f,
                    "easetype", iTweenCustom.EaseType.linear,
                    "time", p_delay/2f
                }
            )
        );

		yield return new WaitForSeconds(p_delay/2f);

		iTweenCustom.RotateBy(
            base.gameObject,
			iTweenCustom.Hash(
                new object[]{
                    "name", "Wriggle", 
                    "z", -0.05f, 
                    "easetype", iTweenCustom.EaseType.linear, 
                    "time", p_delay/2f, 
                    "delay", p_delay/2f, 
                    "oncomplete", "WriggleLeft",
                    "oncompletetarget", base.gameObject,
                    "oncompleteparams", 0.2f
                }
            )
        );
	}
	/// <summary>
	/// This mirrors WriggleRight, tilting the opposite way first and then handing back to
	/// WriggleRight, so the two alternate until stopped.
	/// </summary>
	private IEnumerator WriggleLeft(float p_delay)
	{
		iTweenCustom.RotateBy(
            base.gameObject,
			iTweenCustom.Hash(
                new object[]{
                    "name", "Wriggle",
                    "z", -0.05f,
                    "easetype", iTweenCustom.EaseType.linear,
                    "time", p_delay/2f
                }
            )
        );

		yield return new WaitForSeconds(p_delay/2f);

		iTweenCustom.RotateBy(
            base.gameObject,
			iTweenCustom.Hash(
                new object[]{
                    "name", "Wriggle", 
                    "z", 0.05f, 
                    "easetype", iTweenCustom.EaseType.linear, 
                    "time", p_delay/2f, 
                    "delay", p_delay/2f, 
                    "oncomplete", "WriggleRight",
                    "oncompletetarget", this.gameObject,
                    "oncompleteparams", 0.2f
                }
            )
        );
	}

	/// <summary>
	/// Setting the flag before anything else stops later ReachedSlot calls from reporting.
	/// </summary>
	public void Celebrate()
	{
		this.m_letterPlacedCorrectly = true;
		m_renderer.material = m_enabledMat;
		m_particleSystem.Play();
	}

	/// <summary>
	/// The letter snaps to the slot, hops to slot + (0, 3.5, -3.5) over 0.25 s, returns over the
	/// next 0.25 s, and rotates by y -1 where EndWordAction uses +1. Afterwards m_endPosition is
	/// left at the top of the hop.
	/// </summary>
	public void GreyOut()
	{
		this.m_letterPlacedCorrectly = false;
		m_renderer.material = m_disabledMat;

		// Save original position
		transform.position = m_endPositionCache;
		m_currentPosition = transform.position;
		m_endPosition = m_currentPosition;

		// Move it up for effect
		m_endPosition.y += 3.5f;
		m_endPosition.z += -3.5f;

		iTweenCustom.Stop(gameObject, "rotate");
		transform.rotation = Quaternion.Euler(m_alphabetRotation.rotation);

		iTweenCustom.Stop(gameObject, "move");
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash(
			"position", m_endPosition,
			"easetype", iTweenCustom.EaseType.easeOutSine, 
			"time", 0.25f));
	
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash(
			"position", m_currentPosition, 
			"easetype", iTweenCustom.EaseType.easeOutSine, 
			"delay", 0.25f,
			"time", 0.25f));

		iTweenCustom.RotateBy( 
			gameObject, 
			iTweenCustom.Hash(
				"y", -1, 
				"time", 0.5f
			)
		);
	}

	/// <summary>
	/// VelocityChange adds (0, -10, -2) to the velocity regardless of mass, so the letter is thrown
	/// down and toward -z before the fall callback fires.
	/// </summary>
	private void InvokeFallDown()
	{
		m_rigidBody.useGravity = true;
		m_rigidBody.AddForce((Vector3.down * 10f) + (Vector3.back * 2f), ForceMode.VelocityChange);

		if (this.m_onFallCallback != null)
		{
			this.m_onFallCallback.Invoke(this);
		}
	}

	/// <summary>
	/// Loops between the current position and 2 units above it, 0.25 s each way, until the tween is
	/// stopped.
	/// </summary>
	public void JumpUpAndDown()
	{
		iTweenCustom.MoveTo(
            this.gameObject,
			iTweenCustom.Hash(
            	"position", transform.position + new Vector3(0f, 2f, 0f), 
                "looptype", iTweenCustom.LoopType.pingPong, 
                "time", 0.25f
            )
        );
	}

	/// <summary>
	/// The same hop as GreyOut, but unless m_removedLetter is set, the offset is added to
	/// m_endPosition as it stands. Right after SetEndPosition that is the slot, so the top of the
	/// hop is slot + (0, 3.5, -3.5).
	/// </summary>
	public void EndWordAction()
	{
		transform.position = m_endPositionCache;
		m_currentPosition = transform.position;

		// if the letter was removed, the letter should still be where it always is
		if (m_removedLetter) {
			m_endPosition = m_currentPosition;
			m_removedLetter = false;
		}

		// Move it up for effect
		m_endPosition.y += 3.5f;
		m_endPosition.z += -3.5f;

		iTweenCustom.Stop(gameObject, "rotate");
		transform.rotation = Quaternion.Euler(m_alphabetRotation.rotation);

		iTweenCustom.Stop(gameObject, "move");
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash(
			"position", m_endPosition,
			"easetype", iTweenCustom.EaseType.easeOutSine, 
			"time", 0.25f));
	
		iTweenCustom.MoveTo(gameObject, iTweenCustom.Hash(
			"position", m_currentPosition, 
			"easetype", iTweenCustom.EaseType.easeOutSine, 
			"delay", 0.25f,
			"time", 0.25f));

		iTweenCustom.RotateBy( 
			gameObject, 
			iTweenCustom.Hash(
				"y", 1, 
				"time", 0.5f
			)
		);
	}

	public Vector3 GetRotation() {
		return m_alphabetRotation.rotation;
	}
}
