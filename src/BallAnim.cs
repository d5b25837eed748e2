/*
 * Makes a ball bounce in a loop: it squashes, springs back, spins its child object and jumps,
 * while the sphere collider shrinks and regrows with the mesh. ToggleBounce(true) resets the ball
 * and restarts the loop. ToggleBounce(false) stops coroutines and tweens and restores the radius,
 * scale and height captured in Start.
 */
using System.Collections;

using UnityEngine;

public class BallAnim : MonoBehaviour
{
    SphereCollider m_collider;
    bool m_shouldAnimate = true;
    [SerializeField]
    GameObject m_childGameObject;
    float m_oColliderRadius;
    Vector3 m_oMeshScale;
    float m_oMeshYPos;

    /// <summary>
    /// These captured values are the rest state that Reset returns to, so the ball must be at rest
    /// when Start runs.
    /// </summary>
    void Start()
    {
        m_collider = GetComponent<SphereCollider>();
        m_oColliderRadius = m_collider.radius;
        m_oMeshScale = this.transform.localScale;
        m_oMeshYPos = this.transform.position.y;
    }

    public void ToggleBounce(bool p_shouldBounce)
    {
        if (p_shouldBounce)
        {
            //ensure animation is not Called Twice
            ToggleBounce(false);

            m_shouldAnimate = true;
            // The first cycle starts after 1 s. Each cycle then lasts 0.15 + 0.1 + 2.5 = 2.75 s.
            StartCoroutine(Bounce(1f, 2.5f));
        }
        else
        {
            // Clearing the flag alone would only end the loop at its next check. StopAllCoroutines
            // and iTweenCustom.Stop end it right away.
            m_shouldAnimate = false;
            StopAllCoroutines();
            iTweenCustom.Stop(gameObject);

            Reset();
        }
    }

    IEnumerator Bounce(float p_initialDelay, float p_repeatDelay)
    {
        yield return new WaitForSeconds(p_initialDelay);

        // The flag is read only at the top of each cycle, so a cycle that has started runs to its
        // end.
        while (m_shouldAnimate)
        {
            // Get SMALLER
            iTweenCustom.ValueTo(
                this.gameObject,
                iTweenCustom.Hash(
                    new object[] {
                        "from", 1.0f,
                        "to", (1/1.5f),
                        "time", 0.1f,
                        "easetype", iTweenCustom.EaseType.easeOutSine,
                        "onupdatetarget", gameObject, 
                        "onupdate", "OnUpdateColliderRadius"
                    }
                )
            );

            // squish down in Z so we get the illusion of the ball squishing more
            iTweenCustom.ScaleBy(
                this.gameObject,
                iTweenCustom.Hash("name", "SquishZ",
                                  "easetype", iTweenCustom.EaseType.easeOutSine,
                                  "x", (1.5f/1.125f),
                                  "y", (1.5f/1.125f),
                                  "z", 0.75f,
                                  "time", 0.1f
                )
            );

            yield return new WaitForSeconds(0.15f);

            // gain our Z back
            iTweenCustom.ScaleBy(
                this.gameObject,
                iTweenCustom.Hash("name", "UnsquishZ",
                                  "easetype", iTweenCustom.EaseType.easeInSine,
                                  "x", 0.75f,
                                  "y", 0.75f,
                                  "z", (1.5f/1.125f),
                                  "time", 0.1f
                )
            );
            iTweenCustom.ValueTo(
                this.gameObject,
                iTweenCustom.Hash(
                    new object[] {
                        "from", (1 / 1.5f),
                        "to", 1.0f,
                        "time", 0.1f,
                        "easetype", iTweenCustom.EaseType.easeInSine,
                        "onupdatetarget", gameObject, 
                        "onupdate", "OnUpdateColliderRadius"
                    }
                )
            );
            yield return new WaitForSeconds(0.10f);

            iTweenCustom.RotateBy(this.m_childGameObject, iTweenCustom.Hash("name", "Spin", "z", 1f, "easetype", iTweenCustom.EaseType.easeInOutSine, "time", 0.47f));
            // The jump target is 10 units above wherever the ball is at this moment.
            iTweenCustom.MoveTo(this.gameObject, iTweenCustom.Hash("name", "Jump", "position", transform.position + new Vector3(0, 10f, 0), "easetype", iTweenCustom.EaseType.easeOutQuint, "time", 0.3f));

            yield return new WaitForSeconds(p_repeatDelay);
        }
    }

    /// <summary>
    /// For example, an original radius of 0.5 with a value of 0.667 gives 0.333.
    /// </summary>
    void OnUpdateColliderRadius(float p_value)
    {
        m_collider.radius = m_oColliderRadius * p_value;
    }

    /// <summary>
    /// Only the height is restored. x and z are kept, so a ball that moved sideways stays there.
    /// </summary>
    public void Reset()
    {
        m_collider.radius = m_oColliderRadius;
        transform.localScale = m_oMeshScale;
        this.transform.position = new Vector3(this.transform.position.x, m_oMeshYPos, this.transform.position.z);
    }
}
