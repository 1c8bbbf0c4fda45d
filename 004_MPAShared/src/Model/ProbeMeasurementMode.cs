/*
 * Declares an enum with no named values; its default value 0 has no name.
 */
namespace MPA.Shared.Model
{
    public enum ProbeMeasurementMode
    {
    }
}
