/*
 * Exposes Unity's cursor lock mode as a static property that reads and writes Cursor.lockState.
 */
using UnityEngine;

public static class TinyCursor
{
    public static CursorLockMode LockState
    {
        get
        {
            return Cursor.lockState;
        }
        set
        {
            Cursor.lockState = value;

        }
    }
}
