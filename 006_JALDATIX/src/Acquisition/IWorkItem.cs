/*
 * Declares a single parameterless operation that a work item carries out.
 */
namespace Acquisition
{
    internal interface IWorkItem
    {
        void Execute();
    }

} // ~ namespace
