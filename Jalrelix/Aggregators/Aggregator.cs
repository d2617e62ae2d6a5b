using System.Collections.Generic;
using Jalrelix.Logic;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.Aggregators {
    /// <summary>
    /// This is a function that takes a bunch of stuff and provides the final set of formulas
    /// for a given quantifier+role pair. It includes upper limitations
    /// as well. Upper limitations cannot be included in the quantifer object.
    /// </summary>
    abstract public class Aggregator : Comparable {
        public  static string ParamName {
            get {
                return "N"; 
            }
        }

        /// <summary>
        /// Reads the "N" parameter, falling back to defaultValue when it is absent or null. The
        /// value may be boxed as any number (an Integer parameter set by a client is an int).
        /// </summary>
        protected double NParamValue(Dictionary<string, object> parameterValues, double defaultValue) {
            object valueObj = null;
            parameterValues.TryGetValue(ParamName, out valueObj);
            if (valueObj == null) {
                valueObj = defaultValue;
            }
            return System.Convert.ToDouble(valueObj);
        }

        protected Aggregator() {}

        abstract public Formula Aggregate(Referent referent, Referent aggregatedReferent, List<Referent> perReferents,
            Formula perReferentsGeneratorFormula, Formula contextFormula, Dictionary<string, object> parameterValues,
            Referent comparativeGroup, Set<ReferentDesc> referentDescs);

        abstract protected string NiceName(string referentNiceName, Dictionary<string, object> parameterValues);

        /// <summary>
        /// Requires a ReferentDesc for aggregatedReferent to be in the set already, since its nice
        /// name is used to build the new column's name.
        /// </summary>
        protected virtual void AddReferentDesc(Set<ReferentDesc> referentDescs, Dictionary<string, object> parameterValues, 
            Referent comparativeGroup, Referent referent, Referent aggregatedReferent) 
        {
            ReferentDesc aggregatedDesc = ReferentDesc.Find(referentDescs, aggregatedReferent);
            string aggregatedNiceName = aggregatedDesc.NiceName;
            referentDescs.Add(new ReferentDesc(referent, NiceName(aggregatedNiceName, parameterValues), ColumnKinds, comparativeGroup));
        }

        /// <summary>
        /// Adds the main column plus a "Total" column for the intermediate sum, named from the
        /// aggregated column, e.g. "Document Total".
        /// </summary>
        protected virtual void AddReferentDescsWithTotal(Set<ReferentDesc> referentDescs, Dictionary<string, object> parameterValues, 
            Referent comparativeGroup, Referent referent, Referent aggregatedReferent, Referent aggreationIntermediateSumReferent) 
        {
            ReferentDesc aggregatedDesc = ReferentDesc.Find(referentDescs, aggregatedReferent);
            string aggregatedNiceName = aggregatedDesc.NiceName;
            referentDescs.Add(new ReferentDesc(referent, NiceName(aggregatedNiceName, parameterValues), ColumnKinds, comparativeGroup));

            referentDescs.Add(new ReferentDesc(aggreationIntermediateSumReferent, aggregatedNiceName + " Total", 
                new ColumnKindEnum[] {ColumnKindEnum.Normal, ColumnKindEnum.Total}, comparativeGroup));       
        }

        /// <summary>
        /// A function to determine the columns for the aggregation. If it is changed,
        /// the functions above should also be changed to reflect the new columns.
        /// </summary>
        virtual protected IEnumerable<ColumnKindEnum> ColumnKinds {
            // Normal and Total by default; subclasses whose results should not be totalled
            // override this to Normal only.
            get {
                return new ColumnKindEnum[] {ColumnKindEnum.Normal, ColumnKindEnum.Total};
            }
        }
    }
}
