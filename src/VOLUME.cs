/*
 * Names four volume channels with implicit values, MASTER being zero.
 */
using UnityEngine;
public enum VOLUME
{
    MASTER,
	BGM,
	SFX,
	VFX
}
