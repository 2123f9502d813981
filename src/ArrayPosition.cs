/// <summary>
/// An index cursor into an array. It does no bounds checks; the owner does.
/// </summary>
public struct ArrayPosition
{
    public int current;

    public void GoToNext()
    {
        current++;
    }

    public void GoToPrevious()
    {
        current--;
    }

    public void GoToZero()
    {
        current = 0;
    }
}
