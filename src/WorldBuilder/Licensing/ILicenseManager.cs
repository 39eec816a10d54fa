/*
 * An interface with no members, so implementing it adds no contract.
 */
namespace WorldBuilder.Licensing
{
    public interface ILicenseManager
    {
    }
}
