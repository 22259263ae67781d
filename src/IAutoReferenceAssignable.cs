/*
 * Contract for components that fill in their own references via AutoAssignReferences.
 */
namespace Falcon
{
    public interface IAutoReferenceAssignable
    {
        void AutoAssignReferences();
    }
}
