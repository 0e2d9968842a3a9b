/*
 * Reasons a binding may be refused: none, or a duplicate on the action or its set.
 */
namespace InControl
{
    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction,
        DuplicateBindingOnActionSet,
    }
}
