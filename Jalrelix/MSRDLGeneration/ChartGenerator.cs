/*
 * Writes one chart definition as RDL-style XML through the writer it shares with the
 * MSRDLGenerator, taking the chart's title, category axis and value series from a GraphInfo. Write
 * is the entry point: it emits the chart's legend, title, optional size fields, plot area and both
 * axes in a fixed order, then the category grouping, then the data via WriteData. Label and value
 * expressions come from the generator's TermToExpression, and the generator also writes the
 * grouping. Because a static counter names each chart, every instance adds a new name to the same
 * output.
 */
using System;
using Jalrelix.Logic;
using Jalrelix.QueryViewing;
using System.Xml;
using Jalrelix.Utility;

namespace Jalrelix.MSRDLGeneration
{
    class ChartGenerator
    {
        readonly GraphInfo m_chartDescription;
        readonly MSRDLGenerator m_gen;
        /// <summary>
        /// Shared by all instances and never reset, so chart names keep counting up for as long as
        /// the program runs.
        /// </summary>
        static int m_id = 0;
        readonly XmlTextWriter m_writer;
        /// <summary>
        /// Width and Top are written only when not null or empty; otherwise the Chart element has
        /// no such child.
        /// </summary>
        public string Width = "";
        public string Title = "";
        public string Top = "";

        public ChartGenerator(GraphInfo chartDesc, MSRDLGenerator gen)
        {
            this.m_chartDescription = chartDesc;
            this.m_gen = gen;
            // Elements are written wherever the generator's writer is currently positioned, so the
            // generator must have the right parent element open before Write is called.
            this.m_writer = gen.Writer;
        }

        /// <summary>
        /// Emits ValueAxis/Axis with major grid lines turned on and Scalar set to true; the two
        /// final WriteEndElement calls close Axis and then ValueAxis.
        /// </summary>
        public void WriteValueAxis()
        {
            m_writer.WriteStartElement("ValueAxis");
            m_writer.WriteStartElement("Axis");
            m_writer.WriteStartElement("MajorGridLines");
            m_writer.WriteElementString("ShowGridLines", "true");
            Style.MajorGridLines.Write(m_writer);
            m_writer.WriteEndElement();
            m_writer.WriteStartElement("MinorGridLines");
            Style.MajorGridLines.Write(m_writer);
            m_writer.WriteEndElement();
            m_writer.WriteElementString("Visible", "true");
            m_writer.WriteElementString("Margin", "true");
            m_writer.WriteElementString("Scalar", "true");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Same layout as the value axis, but grid lines are not turned on and there are no Margin
        /// or Scalar elements.
        /// </summary>
        public void WriteCategoryAxis()
        {
            m_writer.WriteStartElement("CategoryAxis");
            m_writer.WriteStartElement("Axis");
            m_writer.WriteStartElement("MajorGridLines");
            Style.MajorGridLines.Write(m_writer);
            m_writer.WriteEndElement();
            m_writer.WriteStartElement("MinorGridLines");
            Style.MajorGridLines.Write(m_writer);
            m_writer.WriteEndElement();
            m_writer.WriteElementString("Visible", "true");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
        }

        public void Write()
        {
            m_writer.WriteStartElement("Chart");
            // The name is the text "Chart1" followed by the counter, so the first charts are named
            // "Chart10", "Chart11" and so on.
            m_writer.WriteAttributeString("Name", null, "Chart1"+m_id++);
            m_writer.WriteStartElement("Legend");
            m_writer.WriteElementString("Visible","true");
            m_writer.WriteElementString("Position","RightCenter");
            m_writer.WriteEndElement();
            m_writer.WriteStartElement("Title");
            m_writer.WriteElementString("Caption", m_chartDescription.Label);
            m_writer.WriteEndElement();
            if (!String.IsNullOrEmpty(Width))
                m_writer.WriteElementString("Width", Width);
            if (!String.IsNullOrEmpty(Top))
                m_writer.WriteElementString("Top",Top);
            m_writer.WriteStartElement("PlotArea");
            Style.PlotArea.Write(m_writer);
            m_writer.WriteEndElement();
            WriteCategoryAxis();
            WriteValueAxis();
            m_writer.WriteStartElement("CategoryGroupings");
            m_writer.WriteStartElement("CategoryGrouping");
            m_writer.WriteStartElement("DynamicCategories");
            GraphAxisInfo axisInfo = m_chartDescription.GraphAxisInfos.TheOne();
            m_gen.writeGrouping(m_chartDescription.Label, axisInfo.IdTerms, TrueFormula.GetInstance());
            // The label expression comes from the axis's label term, while the grouping written
            // just above uses its id terms.
            var chartDim = m_gen.TermToExpression(axisInfo.LabelReferentFunctionTerm);
            // When a format is set, the expression's first character is dropped and the rest is
            // wrapped in Format(...). For example, "=X" with format "N2" becomes
            // "=Format(X,"N2")".
            if (axisInfo.Format != null)
            {
                chartDim = chartDim.Substring(1);
                chartDim="=Format("+chartDim+",\""+axisInfo.Format+"\")";
            }
            m_writer.WriteElementString("Label", chartDim);
            // These three calls close DynamicCategories, CategoryGrouping and CategoryGroupings,
            // innermost first.
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteElementString("DataSetName", "DataSet1");
            WriteData();
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Both loops walk the same collection in the same order, so the nth StaticMember label and
        /// the nth ChartSeries describe the same value. Each series holds exactly one data point,
        /// which holds the value's expression.
        /// </summary>
        void WriteData()
        {
            m_writer.WriteStartElement("SeriesGroupings");
            m_writer.WriteStartElement("SeriesGrouping");
            m_writer.WriteStartElement("StaticSeries");
            foreach (var valueInfo in m_chartDescription.GraphValueInfos)
            {
                m_writer.WriteStartElement("StaticMember");
                m_writer.WriteElementString("Label", valueInfo.Label);
                m_writer.WriteEndElement();
            }

            // These three calls close StaticSeries, SeriesGrouping and SeriesGroupings before
            // ChartData begins.
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();           
            m_writer.WriteStartElement("ChartData");
            foreach (var valueInfo in m_chartDescription.GraphValueInfos)
            {
                m_writer.WriteStartElement("ChartSeries");
                m_writer.WriteStartElement("DataPoints");
                m_writer.WriteStartElement("DataPoint");
                m_writer.WriteStartElement("DataValues");
                m_writer.WriteStartElement("DataValue");
                m_writer.WriteElementString("Value", m_gen.TermToExpression(valueInfo.ValueReferentFunctionTerm));
                m_writer.WriteEndElement();
                m_writer.WriteEndElement();
                m_writer.WriteEndElement();
                m_writer.WriteEndElement();
                m_writer.WriteEndElement();
            }
            
            m_writer.WriteEndElement();
        }
    }
}
