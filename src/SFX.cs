/*
 * Names six sound effects with implicit values 0 to 5.
 */
using UnityEngine;
public enum SFX
{
	PLACE_AT_FIRST,
	PLACE_AT_NEXT,
	BOARD_CLEAR,
	INSTRUCTION,
	BUTTON,
	PIN_FEEDBACK
}
