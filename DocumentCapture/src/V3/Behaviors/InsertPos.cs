/*
 * Insertion position relative to a target: none, front, or back.
 */
namespace DocumentCapture.V3.Behaviors
{
    public enum InsertPos
    {
        Non,
        Front,
        Back,
    }
}
