/*
 * Unity component holding only a public integer index, settable in the Inspector.
 */
using UnityEngine;

public class LevelSelectButton : MonoBehaviour
{
    public int index;
}
