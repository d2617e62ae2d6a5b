/*
 * Derives functional dependencies from a formula tree. The result maps each referent to a list of
 * alternative sets, and knowing any one of those sets determines that referent. Collect walks the
 * tree through the Visit overloads. Each compound node runs fresh clones with a longer path on its
 * children, merges their maps, and renames its own bound referents using its path. The static
 * helpers then answer questions about a finished map: closure membership, a minimal determining
 * subset, and whether every member of that subset is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalrelix.Logic;
using Jalrelix.Utility;

namespace Jalrelix.LogicProcessing
{
    public class DependencyCollector : FormulaVisitor<Dictionary<Referent, List<Set<Referent>>>>
    {
        /// <summary>
        /// Path used when renaming bound referents. Each Clone appends a short tag, so nested nodes
        /// see paths such as "a" and then "acs".
        /// </summary>
        protected string m_path = "";

        public DependencyCollector()
        {

        }

        protected DependencyCollector(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// A child collector gets the parent's path plus a tag, so renames made at different depths
        /// and in different branches use different path strings.
        /// </summary>
        protected virtual DependencyCollector Clone(string path)
        {
            return new DependencyCollector(m_path + path);
        }
        public Dictionary<Referent, List<Set<Referent>>> Collect(Formula formula)
        {
            return Visit(formula);
        }

        /// <summary>
        /// The aggregate referent depends on every free referent of the whole aggregation except
        /// itself. Inner dependencies from the source are kept only when Exists is set.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(AggregationFormula aggregateFormula)
        {
            Dictionary<Referent, List<Set<Referent>>> result = new Dictionary<Referent, List<Set<Referent>>>();

            Set<Referent> dependsOn = new FreeReferentsCollector().Collect(aggregateFormula);

            if (aggregateFormula.Exists)
            {
                Dictionary<Referent, List<Set<Referent>>> subResult = Clone("a").Visit(aggregateFormula.Source);
                // The aggregation's own Referent is renamed along with its bound referents.
                result = RenameBoundReferents(subResult, aggregateFormula.BoundReferents.Add(aggregateFormula.Referent));
            }

            // Removed so the aggregate referent is not listed as a determinant of itself.
            dependsOn.Remove(aggregateFormula.AggregateReferent);
            // AddDependency keeps this set object itself in the map, not a copy.
            AddDependency(result, aggregateFormula.AggregateReferent, dependsOn);
            dependsOn = null;

            return result;
        }

        public override Dictionary<Referent, List<Set<Referent>>> Visit(TrueFormula trueFormula)
        {
            return new Dictionary<Referent, List<Set<Referent>>>();
        }

        public override Dictionary<Referent, List<Set<Referent>>> Visit(ComparisonFormula comparisonFormula)
        {
            var result = new Dictionary<Referent, List<Set<Referent>>>();
            return result;
        }

        /// <summary>
        /// A side with multiplicity One is fixed by the other side. If HeadMultiplicity is One,
        /// knowing the modifier fixes the head, and the same holds the other way for the modifier.
        /// Both can hold, which gives a two-way dependency. If neither holds, the map is empty.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(BinaryPredicate binaryPredicateFormula)
        {
            var result = new Dictionary<Referent, List<Set<Referent>>>();
            
            var dbRelation = binaryPredicateFormula.DbRelation;

            if (dbRelation.HeadMultiplicity == MultiplicityEnum.One)
            {
                var deps = new Set<Referent>();
                deps.Add(binaryPredicateFormula.ModifierReferent);
                AddDependency(result, binaryPredicateFormula.HeadReferent, deps);
            }

            if (dbRelation.ModifierMultiplicity == MultiplicityEnum.One)
            {
                var deps = new Set<Referent>();
                deps.Add(binaryPredicateFormula.HeadReferent);
                AddDependency(result, binaryPredicateFormula.ModifierReferent, deps);
            }

            return result;
        }

        /// <summary>
        /// Dependencies of the source and of the constraint hold together, so they are merged
        /// before this node's bound referents are renamed.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(ConstraintFormula constraintFormula)
        {
            Dictionary<Referent, List<Set<Referent>>> sourceDependency = Clone("cs").Visit(constraintFormula.Source);
            Dictionary<Referent, List<Set<Referent>>> constraintDependency = Clone("cc").Visit(constraintFormula.Constraint);

            AddDependencies(sourceDependency, constraintDependency);
            return RenameBoundReferents(sourceDependency, constraintFormula.BoundReferents);
        }

        /// <summary>
        /// Both sides hold, so every dependency from either side is kept. The left map is extended
        /// in place and returned.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(JoinFormula joinFormula)
        {
            Dictionary<Referent, List<Set<Referent>>>
                leftDependency = Clone("l").Visit(joinFormula.Left);
            Dictionary<Referent, List<Set<Referent>>>
                rightDependency = Clone("r").Visit(joinFormula.Right);
            AddDependencies(leftDependency, rightDependency);
            return leftDependency;
        }

        /// <summary>
        /// Merges through AddDependency, so sets that are supersets of an existing set are skipped.
        /// The set objects are shared between the two maps, not copied.
        /// </summary>
        private void AddDependencies(Dictionary<Referent, List<Set<Referent>>> result,
                                     Dictionary<Referent, List<Set<Referent>>> dependencies)
        {
            foreach (var key in dependencies.Keys)
            {
                foreach (var referentSet in dependencies[key])
                {
                    AddDependency(result, key, referentSet);
                }
            }
        }

        /// <summary>
        /// Same merge as an inner join: dependencies from the right side are added into the left
        /// map, which is returned.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(LeftJoinFormula leftJoinFormula)
        {
            var leftEvaluator = Clone("ll").Visit(leftJoinFormula.Left);
            var rightEvaluator = Clone("lr").Visit(leftJoinFormula.Right);

            foreach (var key in rightEvaluator.Keys)
            {
                foreach (var referentSet in rightEvaluator[key])
                {
                    AddDependency(leftEvaluator, key, referentSet);
                }
            }
            return leftEvaluator;
        }

        /// <summary>
        /// Only a dependency implied by both branches survives: a right-hand set is kept when the
        /// left map holds a subset of it for the same key. Example: left c &lt;- {a} and right c
        /// &lt;- {a,b} keeps c &lt;- {a,b}, while right d &lt;- {a} with no d on the left is
        /// dropped.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(OrFormula orFormula)
        {
            var left = Clone("orFormula").Visit(orFormula.Left);
            var right = Clone("orFormula").Visit(orFormula.Right);

            var commonDependencies = new Dictionary<Referent, List<Set<Referent>>>();

            foreach (var rightKey in right.Keys)
            {
                foreach (var referentSet in right[rightKey])
                {
                    if (HasDependency(left, rightKey, referentSet))
                    {
                        AddDependency(commonDependencies, rightKey, referentSet);
                    }
                }
            }

            return commonDependencies;
        }

        /// <summary>
        /// A null source starts from an empty map. The projected referent then depends on the free
        /// referents of its term, and bound referents are renamed last.
        /// </summary>
        public override Dictionary<Referent, List<Set<Referent>>> Visit(ProjectionFormula projectionFormula)
        {
            Dictionary<Referent, List<Set<Referent>>> dependency = new Dictionary<Referent, List<Set<Referent>>>();
            if(projectionFormula.Source != null)
            {
                dependency = Clone("ps").Visit(projectionFormula.Source);
            }

            AddDependency(dependency, projectionFormula.Referent, new TermFreeReferentsCollector().Collect(projectionFormula.Term));
            return RenameBoundReferents(dependency, projectionFormula.BoundReferents);
        }

        public override Dictionary<Referent, List<Set<Referent>>> Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            return new Dictionary<Referent, List<Set<Referent>>>();
        }

        /// <summary>
        /// Writes one line per key in the form "c &lt;- [set set ]", using each set's ToString.
        /// </summary>
        public static string DependenciesToString(Dictionary<Referent, List<Set<Referent>>> dependencies)
        {
            StringBuilder result = new StringBuilder();
            foreach(Referent referent in dependencies.Keys)
            {
                result.Append(referent);
                result.Append(" <- [");
                foreach(Set<Referent> set in dependencies[referent])
                {
                    result.Append(set.ToString());
                    result.Append(" ");
                }
                result.Append("]\n");
            }
            
            return result.ToString();
        }

        /// <summary>
        /// Returns a new map in which each bound referent is replaced, both as a key and inside
        /// sets, by a Referent built from it and this collector's path. Other referents pass
        /// through unchanged, and the input map is not modified.
        /// </summary>
        private Dictionary<Referent, List<Set<Referent>>> RenameBoundReferents(Dictionary<Referent, List<Set<Referent>>> dependencies, IEnumerable<Referent> boundReferents)
        {
            Dictionary<Referent, Referent> referentMap = new Dictionary<Referent, Referent>();
            foreach (var boundReferent in boundReferents)
            {
                referentMap[boundReferent] = new Referent(boundReferent, m_path);
            }

            Dictionary<Referent, List<Set<Referent>>> result = new Dictionary<Referent, List<Set<Referent>>>();
            foreach (var referent in dependencies.Keys)
            {
                var multiSet = new List<Set<Referent>>();
                foreach (var set in dependencies[referent])
                {
                    var newSet = new Set<Referent>();
                    foreach (var referent2 in set)
                    {
                        newSet.Add(RenameReferent(referentMap, referent2));
                    }
                    multiSet.Add(newSet);
                }

                result[RenameReferent(referentMap, referent)] = multiSet;
            }
            return result;
        }

        /// <summary>
        /// TryGetValue leaves result null for an unmapped referent, so that referent is returned
        /// unchanged.
        /// </summary>
        private Referent RenameReferent(Dictionary<Referent, Referent> referentMap, Referent referent)
        {
            Referent result = null;
            referentMap.TryGetValue(referent, out result);

            if (result != null)
                return result;

            return referent;
        }

        /// <summary>
        /// Returns true when some stored set for the referent is contained in the given set,
        /// meaning the given set already determines it. Returns false when the referent has no
        /// entry.
        /// </summary>
        protected bool HasDependency(Dictionary<Referent, List<Set<Referent>>> dependencies, Referent referent, Set<Referent> referents)
        {
            List<Set<Referent>> dependencySets = null;
            dependencies.TryGetValue(referent, out dependencySets);

            if (dependencySets == null)
            {
                return false;
            }
            foreach (var dependencySet in dependencySets)
            {
                if (dependencySet.IsSubsetOf(referents))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Keeps redundant supersets out of a list: the new set is skipped when an existing set is
        /// contained in it. Example: with c &lt;- {a} stored, adding {a,b} changes nothing, while
        /// adding {b} appends it. Existing larger sets are not removed.
        /// </summary>
        protected void AddDependency(Dictionary<Referent, List<Set<Referent>>> dependencies, Referent referent, Set<Referent> referents)
        {
            List<Set<Referent>> dependencySets = null;
            dependencies.TryGetValue(referent, out dependencySets);

            if (dependencySets == null)
            {
                dependencySets = new List<Set<Referent>>();
                dependencies[referent] = dependencySets;
            }

            foreach (var dependencySet in dependencySets)
            {
                if (dependencySet.IsSubsetOf(referents))
                {
                    return;
                }
            }
            // The caller's set object goes into the list, so any later change to it also changes
            // the map.
            dependencySets.Add(referents);
        }

        /// <summary>
        /// Computes the closure of the given referents. A key becomes known once one of its sets
        /// lies fully inside the known set, and passes repeat until one adds nothing. Example: with
        /// c &lt;- {a,b} and d &lt;- {c}, starting from {a,b} yields {a,b,c,d}, so d is dependent.
        /// A referent in the input is trivially dependent.
        /// </summary>
        public static bool IsDependentOn(Referent referent, IEnumerable<Referent> referents, Dictionary<Referent, List<Set<Referent>>> dependencies)
        {
            Set<Referent> checkSet = new Set<Referent>();
            checkSet.AddRange(referents);

            int sizeBefore;
            // A single pass can miss keys, because a key learned late can complete a set for a key
            // already passed over.
            do
            {

                sizeBefore = checkSet.Count;

                foreach (var key in dependencies.Keys)
                {
                    if (!checkSet.Contains(key))
                    {
                        foreach (var dependentSet in dependencies[key])
                        {
                            if (dependentSet.IsSubsetOf(checkSet))
                            {
                                checkSet.Add(key);
                            }
                        }
                    }
                }
            } while (sizeBefore != checkSet.Count);

            return checkSet.Contains(referent);
        }


        /// <summary>
        /// Shrinks the referents until no member is determined by the others, removing one
        /// determined member at a time. Example: {a,b,c} with c &lt;- {a,b} drops c and stops at
        /// {a,b}. When several members could go, enumeration order decides which one is removed.
        /// </summary>
        public static IEnumerable<Referent> CoreSet(IEnumerable<Referent> referents,
                                               Dictionary<Referent, List<Set<Referent>>> dependencies)
        {
            bool removed;

            do
            {
                removed = false;
                foreach (Referent referent in referents)
                {
                    Set<Referent> checkSet = referents.Subtract(referent);
                    if (IsDependentOn(referent, checkSet, dependencies))
                    {
                        removed = true;
                        referents = checkSet;
                        // The scan restarts over the smaller collection. The loop ends after a
                        // full pass removes nothing.
                        break;
                    }
                }
            } while (removed);
            return referents;
        }

        /// <summary>
        /// Returns true only when the referents determine the referent and every member of their
        /// core set is needed. Example: x &lt;- {a,b} with core {a,b} gives true. x &lt;- {a} with
        /// core {a,b} gives false, because {a} alone still determines x.
        /// </summary>
        public static bool IsDependentOnAll(Referent referent, IEnumerable<Referent> referents,
                                      Dictionary<Referent, List<Set<Referent>>> dependencies)
        {
            if (!IsDependentOn(referent, referents, dependencies))
            {
                return false;
            }
            IEnumerable<Referent> coreSet = CoreSet(referents, dependencies);

            foreach (var referent2 in coreSet)
            {
                if (IsDependentOn(referent, coreSet.Subtract(referent2), dependencies))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
