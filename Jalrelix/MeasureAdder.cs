/*
 * Finds the measure entities that can be added to a report's query result, and builds a new report
 * that computes them. The Measures property and ApplyMeasures both take the report's group-by
 * dimensions from GroupBys and pass them to PotentialMeasures. PotentialMeasures maps each measure
 * to the group-by referents linked to it. A measure qualifies when its list is as long as the
 * group-by count. ApplyMeasures then joins one averaging aggregation per chosen measure onto the
 * report formula, and adds the matching columns.
 */
using System;
using System.Collections.Generic;

using Jalrelix.DomainModelling;
using Jalrelix.Logic;
using Jalrelix.LogicProcessing;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix
{
  namespace QueryModifying
  {
    /// <summary>
    /// Análisis de un resultado de una consulta (reporte) con fin de agregarle una medida.
    /// Por ejemplo, si el resultado de una consulta es una cantidad por productos y otras
    /// caraterísticas, se puede calcular los valores para  la medida "Gasto".
    /// </summary>
    public class MeasureAdder
    {
      Report m_report;
      //
      List<Entity> m_allEntities = new List<Entity>();
      //
      public MeasureAdder(Report report, IEnumerable<Entity> allEntities)
      {
        m_report = report;
        //
        m_allEntities.AddRange(allEntities);
      }

      public IEnumerable<Entity> Measures
      {
        get
        {
          List<Entity> measures = new List<Entity>();
          //
          // Entidades de las que el reporte está agrupado.
          IDictionary<Referent, Entity> groupBys = GroupBys();
          //
          // Medidas potenciales
          Dictionary<Entity, List<Referent>> potentialMeasures = PotentialMeasures(groupBys);
          //
          foreach (Entity e in potentialMeasures.Keys)
          {
            // With Product and Region group-bys, a measure linked from both has 2 referents and is
            // kept, while one linked from only one is dropped. With no group-bys, every measure in
            // the entity list qualifies, since its list stays empty.
            if (potentialMeasures[e].Count == groupBys.Count)
            {
              measures.Add(e);
            }
          }
          //
          return measures;
        }
      }

      /// <summary>
      /// Keeps only referents that are free in the formula and whose unary predicate is an Entity
      /// marked as a dimension. Referents whose predicate is not an Entity are skipped.
      /// </summary>
      private IDictionary<Referent, Entity> GroupBys()
      {
        Formula f = m_report.Formula;
        //
        Set<Referent> fref = new FreeReferentsCollector().Collect(f);
        //
        UnaryPredicateCollector upc = new UnaryPredicateCollector(true, true);
        IDictionary<Referent, IUnaryPredicate> rupreds = upc.Collect(m_report.Formula);
        //
        Dictionary<Referent, Entity> groupBys = new Dictionary<Referent,Entity>();
        //
        Entity e;
        foreach (Referent r in rupreds.Keys)
        {
          if (fref.Contains(r))
          {
            e = rupreds[r] as Entity;
            //
            if (e != null && e.IsDimension)
            {
              groupBys[r] = e;
            }
          }
        }
        return groupBys;
      }

      private Dictionary<Entity,List<Referent>> PotentialMeasures(IDictionary<Referent, Entity> groupBys)
      {
        Dictionary<Entity,List<Referent>> potentialMeasures =
          new Dictionary<Entity,List<Referent>>();
        //
        foreach (Entity e in m_allEntities)
        {
          if (e.IsMeasure)
          {
            // Each known measure starts with an empty list, so it is a key even when no dimension
            // links to it.
            potentialMeasures[e] = new List<Referent>();
          }
        }
        //
        Entity dim;
        foreach (Referent r in groupBys.Keys)
        {
          dim = groupBys[r];
          //
          foreach (Relation confRel in dim.AsModifierGroupByRealtions)
          {
            Entity measure = confRel.HeadEntity;
            if (measure.IsMeasure)
            {
              List<Referent> dims;
              potentialMeasures.TryGetValue(measure, out dims);

              // TryGetValue leaves dims null for a measure missing from the entity list, so a new
              // list is made and stored back below.
              if (dims == null)
              {
                dims = new List<Referent>();
              }
              //
              dims.Add(r);
              potentialMeasures[measure] = dims;
            }
          }
        }
        return potentialMeasures;
      }
      
      /// <summary>
      /// Repeats the analysis from Measures and throws ArgumentException for any measure that the
      /// same count test would reject. Descriptions and referent order are copied before new
      /// entries are appended.
      /// </summary>
      public Report ApplyMeasures(IEnumerable<Entity> measures)
      {
        IDictionary<Referent, Entity> groupBys = GroupBys();
        //
        Dictionary<Entity, List<Referent>> potentialMeasures =
          PotentialMeasures(groupBys);
        //
        Formula f = m_report.Formula;
        //
        List<ReferentDesc> descs = new List<ReferentDesc>();
        descs.AddRange(m_report.ReferentDescs);
        //
        List<Referent> refInDFO = new List<Referent>();
        refInDFO.AddRange(m_report.ReferentsInDepthFirstOrder);
        //
        int idNumberBase = -1;
        //
        foreach (Entity m in measures)
        {
          // The title of the measure's count function, read as a column definition, labels both
          // new columns.
          ReferentFunction refFun = ReferentFunction.GetCount(m.ReferentFunctions);
          //
          ColumnDef colDef = refFun as ColumnDef;
          //
          string title = colDef.Title;
          //
          List<Referent> dims;
          potentialMeasures.TryGetValue(m, out dims);
          //
          if (dims == null || dims.Count != groupBys.Count)
          {
            throw new ArgumentException("Measure '" + m.Name + "' cannot be applied to the formula.",
                                        "measures");
          }
          //
          // Link formula:
          Referent logR = new Referent(m.Name + " aggregation", idNumberBase);
          refInDFO.Add(logR);
          //
          descs.Add(new ReferentDesc(logR, title, new ColumnKindEnum[] { ColumnKindEnum.MEASURE, default(ColumnKindEnum) }, logR));
          //
          Referent aggR = new Referent(m.Name, idNumberBase);
          refInDFO.Add(aggR);
          //
          descs.Add(new ReferentDesc(aggR, title, new ColumnKindEnum[] { ColumnKindEnum.Aggregation }, aggR));
          //
          // Aggregation formula
          Formula aggF = new UnaryPredicateFormula(m, aggR);
          //
          foreach (Referent dim in dims)
          {
            // Each linked group-by referent adds a binary predicate on aggR through the measure's
            // relation for that dimension. These predicates are joined under the unary predicate,
            // and the result is averaged into logR with no grouping list and zero limit and skip
            // counts.
            Relation r = m.FindGroupByRelation(groupBys[dim]);
            //
            Formula bf = new BinaryPredicate(r, aggR, dim);
            //
            aggF = FormulaBuilder.CreateJoin(aggF, bf);
          }
          //
          Formula f3 = new AggregationFormula(AggregationEnum.Avg, false, logR, aggR,
                            new List<Referent>(), /*grLimitCount=*/0, /*grSkipCount=*/0, aggF);
          //
          f = FormulaBuilder.CreateJoin(f, f3);
        }
        //
        return new Report(f, descs, m_report.TopicReferents,
                          m_report.GroupByReferents, refInDFO, m_report.Restrictions);
      }

    }
  }
}
