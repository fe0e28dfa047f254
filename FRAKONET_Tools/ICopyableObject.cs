namespace FRAKONET_Tools
{
    /// <summary>
    /// An object that can copy the values of another of its kind and clone itself.
    /// </summary>
    public interface ICopyableObject
    {
        void CopyFrom(ICopyableObject obj);
        ICopyableObject Clone();
    }
}
