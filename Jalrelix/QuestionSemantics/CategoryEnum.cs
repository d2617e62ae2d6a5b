/*
 * Lists fifteen kinds of category, from surface and syntactic forms through entities, relations
 * and quantifiers to query parameters and referents.
 */
using Jalrelix.Logic;

namespace Jalrelix.QuestionSemantics
{
    public enum CategoryEnum
    {
        SurfaceForm,
        BaseSurfaceForm,
        SyntacticCategory,
        SyntacticRole,
        Dependency,
        Entity,
        Relation,
        Quant,
        Aggregator,
        RelativeClause,
        Filter,
        SelectionFormula,
        QueryParameters,
        DefaultQueryParameters,
        Referent,
    }
}
