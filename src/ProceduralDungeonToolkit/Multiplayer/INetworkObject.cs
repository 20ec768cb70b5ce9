namespace ProceduralDungeonToolkit.Multiplayer
{
    /// <summary>
    /// An object whose state is shared over the network under the id the generator gave it.
    /// </summary>
    public interface INetworkObject
    {
        InteractiveObjectState GetNetworkState();

        void ApplyNetworkState(InteractiveObjectState state);

        int GetNetworkID();
    }
}
