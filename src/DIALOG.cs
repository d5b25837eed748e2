/*
 * Lists dialog keys with implicit values in declared order, so inserting a member renumbers every
 * later one.
 */
using UnityEngine;

public enum DIALOG
{
    /// <summary>
    /// As the zero member, this is what an uninitialised DIALOG holds.
    /// </summary>
    PROMPT_WELCOME,
    INFO_COCONUT,
    GREAT,
    INFO_ROCKS,
    PROMPT_KNOCK,
    PROMPT_KNOCK_2,
    INFO_PICTURE,
    PROMPT_ROLL,
    PROMPT_ROLL2,
    NICE,
    PROMPT_FOUND,
    PROMPT_HIDDEN,
    PROMPT_BLINKING,
    PROMPT_BLINKING2,
    PROMPT_FIRST,
    PROMPT_AROUND,
    PROMPT_TRY_AGAIN,
    PROMPT_FIND,
    PROMPT_SLOT,
    PROMPT_READY,
    PROMPT_REMOVE_EXTRA,
    PROMPT_REMOVE_EXTRAS
}
