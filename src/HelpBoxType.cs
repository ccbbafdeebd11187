/*
 * Lists the severities of help box messages; None is zero and is the default.
 */
using UnityEngine;

public enum HelpBoxType
{
    None = 0,
    Info,
    Warning,
    Error
}
