/*
 * Declares an interface with no members, so implementing it requires no code.
 */
namespace MPA.Shared.Model
{
    public interface IProbeMeasurementConfiguration
    {
    }
}
