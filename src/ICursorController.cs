/// <summary>
/// Sets the cursor to one of six named modes.
/// </summary>
public interface ICursorController
{
    enum Modes
    {
        Default,
        Grab,
        Apply,
        Press,
        Drag,
        Teleport,
    }

    void SetCursor(Modes mode);
}
