/*
 * Names nine step results with implicit values, so AllClear is zero and the default.
 */
using UnityEngine;
public enum ContinueState
{
    AllClear,
    WordFinished,
    IncorrectLetter,
    IncorrectPosition,
    UpsideDownLetter,
    AllDown,
    RemovedLetter,
    ExcessLetter,
    NoChange
}
