/// <summary>
/// The VR game's interactive object kinds, numbered as the toolkit's network types
/// (ObjectTypeFlags).
/// </summary>
public enum InteractiveObjectType
{
    LAMP = 5
}
