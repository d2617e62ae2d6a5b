/*
 * Pairs a report level with the group-by referents currently drilled into, and derives from them a
 * formula, its referents, its columns and constrained reports. The Formula property is rebuilt
 * from the report level on each access, and the referent and column properties all start from it,
 * so nothing is cached. Drilling never changes an instance: each GroupByDrill method returns a new
 * view on the same report level, with the group-by referents in report-level order.
 */
using System;
using System.Collections.Generic;
using Jalrelix.Utility;
using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Reports;

namespace Jalrelix.QueryViewing {
  public class QuestionView {
    private readonly ReportLevel m_reportLevel;
    private readonly IList<Referent> m_currentGroupByReferents;
    public QuestionView
      (ReportLevel reportLevel,
       IEnumerable<Referent> currentGroupByReferents) {
      m_reportLevel = reportLevel;
      m_currentGroupByReferents =
          CollectionMethods.CreateList(currentGroupByReferents);
      // Runs after both fields are set because it reads Formula, which uses them; exceptions from
      // the conversion are caught inside, so they do not stop construction.
      DebugCheckFormula();
    }
    public IEnumerable<Referent> TopicReferents {
      get {
        // Leaves out topic referents that do not occur free in the formula built for the current
        // grouping.
        return CollectionMethods.Intersect(m_reportLevel.TopicReferents,
                                           FreeReferents);
      }
    }
    public IEnumerable<Referent> AllGroupByReferents {
      get {
        return m_reportLevel.AllGroupByReferents;
      }
    }
    public IEnumerable<Referent> CurrentGroupByReferents {
      get {
        return m_currentGroupByReferents;
      }
    }
    public IEnumerable<Referent> CurrentGroupByAndNonAggregateTopicReferents {
      get {
        return CurrentGroupByReferents;
      }
    }
    public bool IsAggregate(Referent referent) {
      // Rebuilds the formula and collects the aggregate referents again on every call.
      return CollectionMethods.Contains(AggregateReferents, referent);
    }
    public IEnumerable<Referent> AggregateReferents { 
      get {
        Formula formula = Formula.Second;
        bool addMomentValue = true;
        IEnumerable<Referent> aggregateReferents =
          new AggregationFormulaCollector(addMomentValue).CollectAggregateReferents(formula);
        return aggregateReferents;
      }
    }
    public IEnumerable<Referent> FreeReferents { 
      get {
        Formula formula = Formula.Second;
        return new FreeReferentsCollector().Collect(formula);
      }
    }
    public Report Report
      (IEnumerable<QuestionViewConstraint> queryViewConstraints) {
      Pair<IEnumerable<ReferentDesc>, Formula> constrainedFormula =
          ConstrainedFormula(queryViewConstraints);
      // Passes the report level's full topic referents, not the filtered TopicReferents, along
      // with the current group-by referents.
      return new Report(constrainedFormula.Second,
                        constrainedFormula.First,
                        m_reportLevel.TopicReferents,
                        m_currentGroupByReferents,
                        new Referent[] {},
                        null);
    }
    private Pair<IEnumerable<ReferentDesc>, Formula>
      ConstrainedFormula
      (IEnumerable<QuestionViewConstraint> queryViewConstraints) {
      // Every constraint is validated before any wrapping, so a bad one throws ArgumentException
      // before any formula is built; constraints whose Constraint is null are skipped here and
      // below.
      foreach (QuestionViewConstraint queryViewConstraint in
               queryViewConstraints) {
        if (queryViewConstraint.Constraint != null
            && !m_currentGroupByReferents.Contains(queryViewConstraint.Referent))
          throw new ArgumentException
            ("Query view is not drilled to the constraint referent '"
             + queryViewConstraint.Referent + "'.");
      }
      Pair<IEnumerable<ReferentDesc>, Formula> result = Formula;
      Formula resultFormula = result.Second;
      foreach (QuestionViewConstraint queryViewConstraint in
               queryViewConstraints) {
        Formula constraint = queryViewConstraint.Constraint;
        if (constraint != null) {
          // Each constraint wraps the formula built so far, so the last one ends up outermost;
          // with no non-null constraints the formula is returned unchanged.
          resultFormula =
              FormulaBuilder.CreateConstraintFormula(constraint,
                                                     new Referent[] {},
                                                     resultFormula);
        }
      }
      DbgCheckFormula(resultFormula);
      return new Pair<IEnumerable<ReferentDesc>, Formula>(result.First,
                                                          resultFormula);
    }
    private void DbgCheckFormula(Formula result) {
    }
    public IEnumerable<ReportColumn> ReportColumns {
      get {
        Pair<IEnumerable<ReferentDesc>, Formula> f = Formula;
        return new ReportColumnsCollector(f.First).Collect(f.Second);
      }
    }
    public Pair<IEnumerable<ReferentDesc>, Formula> Formula {
      get {
        return m_reportLevel.Formula(m_currentGroupByReferents,
                                     m_reportLevel.TopicReferents);
      }
    }
    public QuestionView GroupByDrillToConstraint
      (IEnumerable<QuestionViewConstraint> queryViewConstraints) {
      // Each step checks the result of the previous one, so a referent named by several
      // constraints is added once.
      QuestionView result = this;
      foreach (QuestionViewConstraint qvc in queryViewConstraints) {
        if (qvc.Constraint != null
            && !result.CurrentGroupByReferents.Contains(qvc.Referent))
          result = result.GroupByDrillDown(qvc.Referent);
      }
      return result;
    }
    public QuestionView GroupByDrillDown(Referent groupByReferent) {
      // The appended referent is moved into its report-level position by GroupByDrillTo.
      List<Referent> list = new List<Referent>();
      list.AddRange(m_currentGroupByReferents);
      list.Add(groupByReferent);
      return GroupByDrillTo(list);
    }
    public QuestionView GroupByDrillTo(Referent groupByReferent) {
      return GroupByDrillTo(new Referent[] { groupByReferent });
    }
    public QuestionView GroupByDrillTo(IEnumerable<Referent> groupByReferents) {
      List<Referent> newGroupByReferents = new List<Referent>();
      // Walks AllGroupByReferents rather than the argument, so the order follows the report level
      // and unknown referents are dropped. Example: with [A, B, C] and input [C, A, X], the new
      // view groups by [A, C].
      foreach (Referent referent in AllGroupByReferents)
        if (groupByReferents.Contains(referent))
          newGroupByReferents.Add(referent);
      return new QuestionView(m_reportLevel, newGroupByReferents);
    }
    public void DebugCheckFormula() {
      Formula formula = Formula.Second;
      try {
        // Any exception is caught and discarded, so the result of this check is never reported.
        new ToExistentialAggregatesConvertor(false).Convert(formula);
      } catch (Exception) { }
    }
  }
}
