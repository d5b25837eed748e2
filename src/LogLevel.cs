/*
 * Gives explicit values 1 to 4, ERROR lowest; the default zero matches no member.
 */
using UnityEngine;

public enum LogLevel
{
    ERROR = 1,
    WARN = 2,
    INFO = 3,
    DEBUG = 4,
}
