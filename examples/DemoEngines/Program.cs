using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Jalrelix.DemoData;
using Jalrelix.DomainModelling;
using Jalrelix.Engines;
using Jalrelix.Logic;
using Jalrelix.QueryModifying;
using Jalrelix.Querying;
using Jalrelix.QueryViewing;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

namespace Jalrelix.Examples
{
    /// <summary>
    /// The demo engines (004) and MeasureAdder (017) from the command line: the words after the
    /// engine's name are picked from the menus as a user picks them, then each result view of the
    /// question is printed, and the measures MeasureAdder offers for its report.
    /// Usage: mono DemoEngines.exe nwinds|foodmart|callcentre word ...
    /// </summary>
    public static class Program
    {
        // The setups keep their domain model to themselves; MeasureAdder needs its entities.
        private interface IDemo { IEnumerable<Entity> Entities { get; } }
        private class NWinds : NWindsSetup, IDemo { public IEnumerable<Entity> Entities { get { return m_domainModel.Entities; } } }
        private class FoodMart : FoodMartSetup, IDemo { public IEnumerable<Entity> Entities { get { return m_domainModel.Entities; } } }
        private class CallCentre : CallCentreSetup, IDemo { public IEnumerable<Entity> Entities { get { return m_domainModel.Entities; } } }

        private static readonly Dictionary<string, Func<Engine>> m_engines = new Dictionary<string, Func<Engine>>
            { { "nwinds", () => new NWinds() }, { "foodmart", () => new FoodMart() }, { "callcentre", () => new CallCentre() } };
        // A menu entry as the web part shows it.
        private static readonly Func<QueryModification, string> Text = m => m.AdjustedReplacementBeforeNewEditPositionSurfaceForm.Trim();

        public static int Main(string[] args)
        {
            if (args.Length == 0 || !m_engines.ContainsKey(args[0]))
            {
                Console.WriteLine("Usage: mono DemoEngines.exe " + string.Join("|", m_engines.Keys) + " word ...");
                return 1;
            }
            // The OLAP stand-in logs each MDX statement it receives to "AdomdClient": shown here.
            Logger olapLog = (Logger)log4net.LogManager.GetLogger(typeof(Microsoft.AnalysisServices.AdomdClient.AdomdConnection).Assembly, "AdomdClient").Logger;
            olapLog.AddAppender(new ConsoleAppender { Layout = new PatternLayout("%message%newline") });
            olapLog.Level = log4net.Core.Level.Info;
            olapLog.Repository.Configured = true;

            Engine engine = m_engines[args[0]]();
            ReparsingQuery query = engine.QueryEngine.DefaultQuery;
            foreach (string word in args.Skip(1))
            {
                // Placeholders such as "[measure]" are passed over, as a user moves on past them.
                int position = query.EditPosition;
                QueryModification picked;
                while ((picked = query.Modifications().FirstOrDefault(m => Text(m) == word)) == null && query.EditPosition < query.Count)
                    query.EditPosition++;
                if (picked == null)
                {
                    query.EditPosition = position;
                    Console.WriteLine("\"" + word + "\" is not offered after \"" + query.SurfaceFormBeforeEditPosition + "\"; the menu:");
                    foreach (QueryModification modification in query.Modifications())
                        Console.WriteLine("  " + Text(modification));
                    return 1;
                }
                query.ApplyModification(picked);
            }
            Console.WriteLine("Question: " + query.SurfaceForm);

            // The views of the web part's result: one per grouping, the grand total, the details.
            QuestionInspector inspector = engine.QuestionInspector(query);
            foreach (Referent view in inspector.GroupByReferents.Concat(new[] { inspector.GrandTotalReferent, inspector.TopicReferent }))
            {
                DataTable table = engine.Execute(inspector.Report(view), true, false).Tables[0];
                Console.WriteLine("View " + view + ": " + string.Join(" | ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                    Console.WriteLine("  " + string.Join(" | ", row.ItemArray));
            }

            MeasureAdder adder = new MeasureAdder(engine.StraightAggregateAnswer(query), ((IDemo)engine).Entities);
            Console.WriteLine("Measures to add: " + string.Join(", ", adder.Measures.Select(m => m.Noun)));
            return 0;
        }
    }
}
