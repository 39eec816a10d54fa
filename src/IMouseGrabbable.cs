/// <summary>
/// Instead of just using Transform because, this leaves more freedom to add more options like IsGrabbable ect.
/// </summary>
public interface IMouseGrabbable
{
    /// <summary>
    /// The only member; grabbing itself is not part of this contract.
    /// </summary>
    void Release();
}
