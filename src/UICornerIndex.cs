/// <summary>
/// Index of each corner in a widget's corner arrays (localCorners, worldCorners), which run
/// clockwise from the bottom left.
/// </summary>
public enum UICornerIndex
{
    BottomLeft = 0,
    TopLeft = 1,
    TopRight = 2,
    BottomRight = 3
}
