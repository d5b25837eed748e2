/*
 * Sets up the pins, letter slots, arrow markers and swipe guide for a round built from a word.
 * InitializeWithWord sets the slot and pin counts to the word length, stops any pending slot
 * build, destroys old slots, places the pins and stores the layout values. CreateSlots later
 * builds slot objects and planes from those values, so SetupSlotPositions must run first. Pins
 * come from a fixed array: the first m_maxPinCount are placed and the remaining ones up to index 4
 * are frozen. OnPinDown counts downed pins, and Refresh respawns them once every pin in play is
 * down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BowlingObjectsManager : MonoBehaviour
{
    /// <summary>
    /// Pin objects reused for every round. The array index becomes each pin's index, and the layout
    /// tables assume indices 0 to 4.
    /// </summary>
    [SerializeField]
    private GameObject[] m_originalPins;

    [SerializeField]
    private GameObject m_worldObject;

    [SerializeField]
    private GameObject m_slotPrefab;

    /// <summary>
    /// Arrow markers. Start records the parent of the first one, and ClearArrow returns every arrow
    /// to that parent.
    /// </summary>
    [SerializeField]
    private GameObject[] m_arrowPrefab;

    [SerializeField]
    private Material m_slotMaterialOn;

    [SerializeField]
    private Material m_slotMaterialOff;

    [SerializeField]
    private GameObject m_fingerSprite;

    [SerializeField]
    private GameObject m_arrowSprite;

    private Vector3[] m_pinPositions;

    private int m_downedPinCount;

    /// <summary>
    /// Number of pins in play, set to the word length by InitializeWithWord.
    /// </summary>
    private int m_maxPinCount = 5;

    /// <summary>
    /// Word length. It selects the layout branch in SetupSlotPositions, ICreateSlots, GetPinAngle
    /// and GetPinPosition.
    /// </summary>
    protected int m_numberOfSlots = 3;

    protected float m_screenWidth;

    protected float m_screenWidthVisual;

    protected float m_slotLeftStartingX;

    protected float m_slotVisualLeftStartingX;

    protected float m_slotY;

    protected float m_slotZ;

    protected float m_slotVisualZ;

    private GameObject[] m_slots;

    private GameObject[] m_slotsPlane;

    private Vector3 m_gameObjectPosition;

    private Vector3 m_slotPlanePosition;

    private Transform m_arrowPrefabParent;

    /// <summary>
    /// The x of the first slot; m_gameobjectOffset is the step between slots. Both are set by
    /// SetSlotValues.
    /// </summary>
    private float m_gameSlotsStart;

    private float m_gameobjectOffset;

    private float m_slotOffset;

    private bool m_didLettersFall;

    private void Start()
    {
        m_arrowPrefabParent = m_arrowPrefab[0].transform.parent;
    }

    public bool GetDidLettersFall()
    {
        return m_didLettersFall;
    }

    public void SetDidLettersFall(bool p_value)
    {
        m_didLettersFall = p_value;
    }

    public bool IsArrowOn(int i)
    {
        return m_arrowPrefab[i].gameObject.activeSelf;
    }

    public void SetArrowAt(GameObject g, int i)
    {
        // Parented without keeping world position, then the world rotation and position are
        // overwritten: rotated 90° about z relative to g and placed 10 units above it.
        m_arrowPrefab[i].transform.SetParent(g.transform, false);
        Quaternion rotation = g.transform.rotation * Quaternion.Euler(0f, 0f, 90f);
        Vector3 position = g.transform.position + new Vector3(0f, 10f, 0f);
        m_arrowPrefab[i].SetActive(value: true);
        m_arrowPrefab[i].transform.rotation = rotation;
        m_arrowPrefab[i].transform.position = position;
    }

    public void ClearArrow()
    {
        for (int i = 0; i < m_arrowPrefab.Length; i++)
        {
            ClearArrow(i);
        }
    }

    public void ClearArrow(int i)
    {
        // Entries that are missing or destroyed are skipped. Others are hidden, parked 100 units
        // up and put back under the original parent.
        if (m_arrowPrefab[i])
        {
            m_arrowPrefab[i].SetActive(value: false);
            m_arrowPrefab[i].transform.rotation = Quaternion.Euler(Vector3.zero);
            m_arrowPrefab[i].transform.position = Vector3.up * 100f;
            m_arrowPrefab[i].transform.SetParent(m_arrowPrefabParent, worldPositionStays: false);
        }
    }

    public void InitializeWithWord(string p_word)
    {
        // For example, "CAT" gives 3 slots and 3 pins, and pins 3 and 4 are frozen by SpawnPins.
        m_numberOfSlots = p_word.Length;
        m_maxPinCount = m_numberOfSlots;
        m_worldObject.SetActive(true);
        // Reset must come first: it stops a pending ICreateSlots before the slot count changes and
        // destroys the old slots.
        Reset();
        SpawnPins();
        SetupSlotPositions();
    }

    /// <summary>
    /// For counts other than 3, 4 or 5, the slot fields keep their previous values. m_slotVisualZ
    /// is set in every case.
    /// </summary>
    public void SetupSlotPositions()
    {
        m_screenWidth = 33.3f;
        m_screenWidthVisual = 33.3f;
        if (m_numberOfSlots == 3)
        {
            m_slotLeftStartingX = -20.5f;
            m_slotVisualLeftStartingX = -15.8f;
            m_slotY = 0f;
            m_slotZ = -34.26f;
        }
        if (m_numberOfSlots == 4)
        {
            m_slotLeftStartingX = -20.5f;
            m_slotVisualLeftStartingX = -15.8f;
            m_slotZ = -34.26f;
            m_slotY = 0f;
        }
        if (m_numberOfSlots == 5)
        {
            m_slotLeftStartingX = -20.5f;
            m_slotVisualLeftStartingX = -15.8f;
            m_slotY = 0f;
            m_slotZ = -36f;
        }
        m_slotVisualZ = -44.5f;
    }

    public void EnableWorld()
    {
        m_worldObject.SetActive(value: true);
    }

    public void DisableWorld()
    {
        // Every pin is frozen, not only the downed ones, before the world is hidden.
        FreezePins(p_downedOnly: false);
        m_worldObject.SetActive(value: false);
    }

    public void MockPins()
    {
        for (int i = 0; i < m_originalPins.Length; i++)
        {
            m_originalPins[i].GetComponent<BowlingPin>().OnTouch();
        }
    }

    public void Reset()
    {
        // Stops every coroutine on this component, including a pending slot build and any swipe
        // guide started on it.
        StopAllCoroutines();
        Cleanup();
    }

    public void CreateSlots(float p_delay)
    {
        StartCoroutine(ICreateSlots(p_delay));
    }

    private IEnumerator ICreateSlots(float p_delay)
    {
        yield return new WaitForSeconds(p_delay);
        // Slots and their planes are destroyed again here because CreateSlots may run without a
        // Cleanup since the last build.
        if (m_slots != null && m_slots.Length != 0)
        {
            int j = 0;
            while (j < m_slots.Length)
            {
                UnityEngine.Object.Destroy(m_slots[j]);
                UnityEngine.Object.Destroy(m_slotsPlane[j]);
                j++;
            }
        }
        // For example, with 3 slots the width is 33.3 / 3 = 11.1.
        float slotSizeSlot = m_screenWidthVisual / m_numberOfSlots;
        m_slots = new GameObject[m_numberOfSlots];
        m_slotsPlane = new GameObject[m_numberOfSlots];
        if (m_numberOfSlots == 3)
        {
            // Slot x positions are -13.9, 0.6 and 15.1.
            SetSlotValues(-13.9f, 14.5f, 0f);
            m_gameObjectPosition = new Vector3(m_gameSlotsStart, m_slotY, m_slotZ);
            m_slotPlanePosition = new Vector3(m_slotVisualLeftStartingX + slotSizeSlot / 2f, m_slotY, m_slotVisualZ);
        }
        else if (m_numberOfSlots == 4)
        {
            // Slot x positions are -16.9, -5.6, 5.7 and 17.0.
            SetSlotValues(-16.9f, 11.3f, 0f);
            m_gameObjectPosition = new Vector3(m_gameSlotsStart, m_slotY, m_slotZ);
            m_slotPlanePosition = new Vector3(m_slotVisualLeftStartingX + slotSizeSlot / 2f, m_slotY, m_slotVisualZ);
        }
        else
        {
            // Any count other than 3 or 4 uses this layout. With 5 slots, x runs -19, -9.32, 0.36,
            // 10.04, 19.72.
            SetSlotValues(-19f, 9.68f, 7.3f);
            m_gameObjectPosition = new Vector3(m_gameSlotsStart, m_slotY, m_slotZ);
            // 33.3 / 5 = 6.66 and 6.66 × 0.15 ≈ 1.0, giving x ≈ -14.8.
            m_slotPlanePosition = new Vector3(m_slotVisualLeftStartingX + slotSizeSlot * 0.15f, m_slotY, m_slotVisualZ);
        }
        m_gameObjectPosition.x = m_gameSlotsStart;
        for (int i = 0; i < m_numberOfSlots; i++)
        {
            GameObject slot = new GameObject();
            slot.transform.position = m_gameObjectPosition;
            m_slots[i] = slot;
            // Each plane takes its slot's x but a fixed y of -5 and z of -35.5, so m_slotZ does
            // not affect plane placement.
            Vector3 position = slot.transform.position;
            position.y = -5f;
            position.z = -35.5f;
            GameObject slotPlane;
            if (m_numberOfSlots != 5)
            {
                slotPlane = UnityEngine.Object.Instantiate(m_slotPrefab, position, Quaternion.identity) as GameObject;
            }
            else
            {
                slotPlane = UnityEngine.Object.Instantiate(m_slotPrefab, position, Quaternion.identity) as GameObject;
                Vector3 localScale = slotPlane.transform.localScale;
                // Five-slot planes are scaled to 80% of the prefab scale, where the slot spacing
                // is 9.68 instead of 14.5 or 11.3.
                slotPlane.transform.localScale = localScale * 0.8f;
            }
            slotPlane.transform.Rotate(270f, 0f, 0f);
            m_slotsPlane[i] = slotPlane;
            m_gameObjectPosition.x += m_gameobjectOffset;
            if (m_numberOfSlots != 5)
            {
                m_slotPlanePosition.x += slotSizeSlot;
            }
            else
            {
                m_slotPlanePosition.x += m_slotOffset;
            }
        }
    }

    public GameObject[] GetSlots()
    {
        return m_slots;
    }

    private void SetSlotValues(float p_gameSlotsStart, float p_gameobjectOffset, float p_slotOffset)
    {
        m_gameSlotsStart = p_gameSlotsStart;
        m_gameobjectOffset = p_gameobjectOffset;
        m_slotOffset = p_slotOffset;
    }

    /// <summary>
    /// Destroys the slots and planes but keeps the array references, so GetSlots still returns the
    /// old array afterward.
    /// </summary>
    public void Cleanup()
    {
        if (m_slots != null)
        {
            for (int i = 0; i < m_slots.Length; i++)
            {
                UnityEngine.Object.Destroy(m_slots[i]);
            }
        }
        if (m_slotsPlane != null)
        {
            for (int j = 0; j < m_slotsPlane.Length; j++)
            {
                UnityEngine.Object.Destroy(m_slotsPlane[j]);
            }
        }
    }

    /// <summary>
    /// Each active pin gets index i, is reset, placed at its layout x and z at height 45, has its
    /// collider enabled and is turned to its layout yaw.
    /// </summary>
    private void SpawnPins()
    {
        m_downedPinCount = 0;
        for (int i = 0; i < m_maxPinCount; i++)
        {
            GameObject pinObject = m_originalPins[i];
            BowlingPin pin = pinObject.GetComponent<BowlingPin>();
            pin.SetIndex(i);
            pin.Reset();
            Vector3 pinPosition = GetPinPosition(pin, m_maxPinCount);
            pin.transform.position = new Vector3(pinPosition.x, 45f, pinPosition.z);
            pin.GetComponent<Collider>().enabled = true;
            pinObject.transform.rotation = Quaternion.Euler(0f, GetPinAngle(i, m_maxPinCount), 0f);
        }
        // Pins from m_maxPinCount up to index 4 are frozen, so a three-letter word freezes pins 3
        // and 4.
        for (int j = m_maxPinCount; j < 5; j++)
        {
            GameObject pinObject = m_originalPins[j];
            pinObject.GetComponent<BowlingPin>().Freeze();
        }
    }

    public void FreezePins(bool p_downedOnly)
    {
        for (int i = 0; i < m_originalPins.Length; i++)
        {
            BowlingPin pin = m_originalPins[i].GetComponent<BowlingPin>();
            // With p_downedOnly false, every pin is frozen. Otherwise only pins reporting down are
            // frozen.
            if (p_downedOnly && pin.GetIsDown() || !p_downedOnly)
            {
                pin.Freeze();
            }
        }
    }

    public void OnPinDown()
    {
        m_downedPinCount++;
    }

    public void Refresh()
    {
        // Nothing happens until the count reaches the maximum. For example, with 3 pins and 2
        // down, nothing respawns.
        if (m_downedPinCount >= m_maxPinCount)
        {
            SpawnPins();
        }
    }

    /// <summary>
    /// The 4-pin layout has its own yaw table and defaults to 190. Other counts map ids 1 to 4 to
    /// 190, 169, 195 and 161, with 180 for id 0.
    /// </summary>
    private float GetPinAngle(int p_pinId, int p_pinCount)
    {
        if (p_pinCount == 4)
        {
            if (p_pinId == 1)
            {
                return 203f;
            }
            if (p_pinId == 3)
            {
                return 195f;
            }
            if (p_pinId == 0)
            {
                return 169f;
            }
            if (p_pinId == 2)
            {
                return 161f;
            }
            return 190f;
        }
        if (p_pinId == 1)
        {
            return 190f;
        }
        if (p_pinId == 2)
        {
            return 169f;
        }
        if (p_pinId == 3)
        {
            return 195f;
        }
        if (p_pinId == 4)
        {
            return 161f;
        }
        return 180f;
    }

    private Vector3 GetPinPosition(BowlingPin p_pin, int p_pinCount)
    {
        // With 4 pins, each pin takes its next neighbour's initial position shifted 10 units: pins
        // 0 and 2 to the right, pins 1 and 3 to the left. This reads pin 4's initial position even
        // though pin 4 is frozen.
        if (p_pinCount == 4)
        {
            if (p_pin.GetIndex() == 0 || p_pin.GetIndex() == 2)
            {
                return m_originalPins[p_pin.GetIndex() + 1].GetComponent<BowlingPin>().GetInitialPosition() + Vector3.right * 10f;
            }
            if (p_pin.GetIndex() == 1 || p_pin.GetIndex() == 3)
            {
                return m_originalPins[p_pin.GetIndex() + 1].GetComponent<BowlingPin>().GetInitialPosition() + Vector3.left * 10f;
            }
            return p_pin.GetInitialPosition();
        }
        return p_pin.GetInitialPosition();
    }

    /// <summary>
    /// A coroutine the caller must start. The finger is placed 2 right and 5 back of p_position,
    /// and the arrow 10 forward.
    /// </summary>
    public IEnumerator SetupSwipeGuideAtPosition(Vector3 p_position, float p_delay)
    {
        yield return new WaitForSeconds(p_delay);
        m_fingerSprite.transform.position = p_position + Vector3.right * 2f + Vector3.forward * -5f;
        m_fingerSprite.gameObject.SetActive(value: true);
        m_arrowSprite.transform.position = p_position + Vector3.forward * 10f;
        m_arrowSprite.gameObject.SetActive(value: true);
    }

    public void HideSwipeGuide()
    {
        m_fingerSprite.gameObject.SetActive(value: false);
        m_arrowSprite.gameObject.SetActive(value: false);
    }

    public void SetSlotActiveStatus(int p_index, bool p_isActive)
    {
        // The on material is used only when p_isActive is true and the index is below the slot
        // count. Otherwise the off material is applied.
        if (p_isActive && p_index < m_slots.Length)
        {
            m_slotsPlane[p_index].GetComponent<Renderer>().material = m_slotMaterialOn;
        }
        else
        {
            m_slotsPlane[p_index].GetComponent<Renderer>().material = m_slotMaterialOff;
        }
    }
}
