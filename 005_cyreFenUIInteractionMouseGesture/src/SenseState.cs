/*
 * Shake's ClrState sets Idle, which is also the base default.
 */
namespace cyreFen.UI.Interaction.MouseGesture
{
    internal enum SenseState:int
    {
        Sensing,
        Idle
    }
}
