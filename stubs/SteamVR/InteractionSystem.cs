// Stands in for SteamVR's interaction system (Valve.VR.InteractionSystem). Five files import the
// namespace and use nothing from it; a namespace needs one type to be imported. A plain replacement
// written for this project, not Valve's code.
namespace Valve.VR.InteractionSystem
{
    internal static class Placeholder
    {
    }
}
