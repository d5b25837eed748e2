/*
 * Names three light modes; OFF is zero and so the default.
 */
using UnityEngine;
public enum ZpadLightType
{
	OFF   ,
	SOLID ,
	BLINK ,
}
