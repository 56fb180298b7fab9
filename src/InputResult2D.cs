/*
 * Bundles a 2D position with an integer touch state.
 */
using UnityEngine;

class InputResult2D
{
    public Vector2 pos;
    public int touchState;
    public InputResult2D(Vector2 pos, int touchState)
    {
        this.pos = pos;
        this.touchState = touchState;
    }
}
