/// <summary>
/// The side of a spawned object's bounds it is anchored or slid towards, along each axis.
/// </summary>
public enum SOPAnchor
{
    XNegative,
    XPositive,
    YNegative,
    YPositive,
    ZNegative,
    ZPositive
}
