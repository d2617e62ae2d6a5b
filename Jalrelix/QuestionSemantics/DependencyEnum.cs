/*
 * Names kinds of dependency; IsModifiedBy is its single member.
 */
namespace Jalrelix.QuestionSemantics
{
    public enum DependencyEnum
    {
        IsModifiedBy,
    }
}
