/*
 * Writes a report definition as indented UTF-8 XML to a stream, in the 2005 report definition
 * namespace. MSRDLGenerator.Generate owns the single XmlTextWriter and emits the report root, one
 * data source and data set whose query comes from the report executor, an optional title textbox,
 * and then hands the same writer to TableGenerator for the table body. TableGenerator calls back
 * into the generator for unique element names, grouping elements, sorting and term-to-expression
 * conversion. FormulaToRdlExpressionConverter turns formulas into "="-prefixed expression strings.
 * Style holds fixed lists of style properties and expands them into nested Style elements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalrelix.QueryViewing;
using System.Xml;
using System.IO;
using Jalrelix.Logic;
using Jalrelix.FormulaExecution;
using Jalrelix.QuerySpecification;
using Jalrelix.Utility;
using Jalrelix.Reports;

namespace Jalrelix.MSRDLGeneration
{
    /// <summary>
    /// Drives one report definition; its writer and name counter are shared with the TableGenerator
    /// created during Generate.
    /// </summary>
    public class MSRDLGenerator
    {
        /// <summary>
        /// The report whose formula, terms, title and layout supply everything written.
        /// </summary>
        private readonly StructuredReport m_structuredReport;
        /// <summary>
        /// Supplies the connection type, connection string and built query text for the data source
        /// and data set.
        /// </summary>
        private readonly IReportExecutor m_formulaExector;
        private readonly FormulaToRdlExpressionConverter m_formulaConverter;
        /// <summary>
        /// Suffix counter for CreateUniqueId; it is never reset, so a second Generate call on the
        /// same instance continues the numbering.
        /// </summary>
        private int uniqueId = 0;
        /// <summary>
        /// Null until Generate assigns it; every writing method here and in TableGenerator relies
        /// on Generate having run first.
        /// </summary>
        private XmlTextWriter m_writer;

        /// <summary>
        /// When true, each field's DataField is the plain identifier; when false, it is an XML
        /// fragment naming the term as a measure.
        /// </summary>
        public bool LocalReport = false;

        public MSRDLGenerator(StructuredReport structuredReport, IReportExecutor reportExecutor)
        {
            m_structuredReport = structuredReport;
            m_formulaExector = reportExecutor;
            m_formulaConverter = new FormulaToRdlExpressionConverter(structuredReport);
        }

        /// <summary>
        /// Lets TableGenerator write into the same document; it captures the value in its
        /// constructor, so it must be constructed after Generate has created the writer.
        /// </summary>
        internal XmlTextWriter Writer
        {
            get { return m_writer; }
        }

        /// <summary>
        /// Converts a term into a "="-prefixed expression string, such as the value or sort
        /// expression of a table cell.
        /// </summary>
        internal string TermToExpression(ReferentFunctionTerm term)
        {
            return m_formulaConverter.Convert(term);
        }

        /// <summary>
        /// Maps characters that cannot appear in an identifier: "Sales %" becomes "Sales_P" and
        /// "[a,b]" becomes "Oa_bC". The mapping is not reversible, so distinct inputs like "a b"
        /// and "a_b" both yield "a_b".
        /// </summary>
        public static string ToClsIdentifier(String input)
        {
            return input.Replace(@" ", @"_").Replace(@"/", @"_")
                        .Replace(@".", "_").Replace(@"%", "P")
                        .Replace(@"[", "O").Replace(@"]", "C")
                        .Replace(@",", "_");
        }

        /// <summary>
        /// Makes the input identifier-safe and appends the running counter, so "textBox" gives
        /// "textBox0", then "textBox1", keeping names unique across the whole document.
        /// </summary>
        internal string CreateUniqueId(String input)
        {
            String id = ToClsIdentifier(input);
            return id + (uniqueId++).ToString();
        }

        /// <summary>
        /// Writes the DataSources and DataSets blocks; the names "DataSource1" and "DataSet1" must
        /// match the query's DataSourceName and the table's DataSetName written elsewhere.
        /// </summary>
        void createDataSetDefn()
        {
            m_writer.WriteStartElement("DataSources");
            m_writer.WriteStartElement("DataSource");

            m_writer.WriteAttributeString("Name", "DataSource1");
            m_writer.WriteStartElement("ConnectionProperties");
            m_writer.WriteElementString("DataProvider", m_formulaExector.ConnectionType());
            m_writer.WriteElementString("ConnectString", m_formulaExector.ConnectionString());
            m_writer.WriteElementString("IntegratedSecurity", "true");
            m_writer.WriteEndElement(); // ConnectionProperties
            m_writer.WriteEndElement(); // DataSource
            m_writer.WriteEndElement(); // DataSources

            m_writer.WriteStartElement("DataSets");
            m_writer.WriteStartElement("DataSet");
            m_writer.WriteAttributeString("Name", "DataSet1");
            m_writer.WriteStartElement("Query");
            m_writer.WriteElementString("DataSourceName", "DataSource1");
            m_writer.WriteElementString("CommandType", "Text");
            // The same term sequence is enumerated twice, once to build the query and once to list
            // the fields.
            IEnumerable<ReferentFunctionTerm> functionTerms = m_structuredReport.ReferentFunctionTerms();

            // The executor builds the query from the report formula plus its terms; only the
            // resulting query string goes into the document.
            m_writer.WriteElementString("CommandText", m_formulaExector.BuildQuery(
                new DbQuerySpec(m_structuredReport.Formula , functionTerms) ).QueryString);
            m_writer.WriteElementString("Timeout", "30");

            m_writer.WriteEndElement(); //Query.
            m_writer.WriteStartElement("Fields");
            foreach (ReferentFunctionTerm term in functionTerms)
            {
                m_writer.WriteStartElement("Field");
                // The field name is the identifier form of the term, matching the expressions the
                // term converter refers to.
                m_writer.WriteAttributeString("Name", ToClsIdentifier(term.ToString()));

                // The non-local fragment is passed as an ordinary string, so the writer escapes
                // its angle brackets and quotes as element text.
                if (LocalReport)
                    m_writer.WriteElementString("DataField", null, ToClsIdentifier(term.ToString()));
                else
                    m_writer.WriteElementString("DataField", null, @"<?xml version=""1.0"" encoding=""utf-8""?><Field xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xsi:type=""Measure"" UniqueName=""[Measures].[" + term.ToString() + @"]"" />");
                m_writer.WriteEndElement();
            }
            // Closes Fields, then DataSet, then DataSets; each call ends the innermost open
            // element.
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();//DataSet
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Uses the grouping's visibility formula as the group's filter.
        /// </summary>
        internal void writeGrouping(Grouping grouping)
        {
            IEnumerable<ReferentFunctionTerm> groupByTerms = grouping.GroupByTerms;
            Formula groupingFormula = grouping.VisibiltyFormula;

            writeGrouping(grouping.Name, groupByTerms, groupingFormula);           
        }

        /// <summary>
        /// Writes one Grouping element: a unique name, its group expressions, and a filter keeping
        /// only rows where the formula evaluates to True.
        /// </summary>
        internal void writeGrouping(string groupingName ,IEnumerable<ReferentFunctionTerm> groupByTerms
            , Formula filterFormula)
        {

            // The given name is made unique, so two groupings with the same name still get
            // distinct element names.
            groupingName = CreateUniqueId(groupingName);
            m_writer.WriteStartElement("Grouping");
            m_writer.WriteAttributeString("Name", groupingName);

            m_writer.WriteStartElement("GroupExpressions");
            foreach (ReferentFunctionTerm groupByTerm in groupByTerms)
            {
                m_writer.WriteElementString("GroupExpression",  m_formulaConverter.Convert(groupByTerm));
            }
            // With no group-by terms a constant "=0" expression is written, so every row falls
            // into one group.
            if (groupByTerms.IsEmpty())
            {
                m_writer.WriteElementString("GroupExpression", "=0");
            }
            m_writer.WriteEndElement();//GroupExpressions


            m_writer.WriteStartElement("Filters");
            m_writer.WriteStartElement("Filter");
            // A TrueFormula converts to "=True", so the filter compares True with True and keeps
            // all rows.
            m_writer.WriteElementString("FilterExpression", m_formulaConverter.Convert(filterFormula));
            m_writer.WriteElementString("Operator", "Equal");
            m_writer.WriteStartElement("FilterValues");
            m_writer.WriteElementString("FilterValue", "=True");
            m_writer.WriteEndElement();//FilterValyes
            m_writer.WriteEndElement();//Filter
            m_writer.WriteEndElement();//Filters
            m_writer.WriteEndElement(); // Grouping
        }

        /// <summary>
        /// Copies the fields into a new list and sorts it by FieldPresentation's own comparison;
        /// the input sequence is left as it is.
        /// </summary>
        internal IEnumerable<FieldPresentation> Sort(IEnumerable<FieldPresentation> fields)
        {
            List<FieldPresentation> sortedFields = new List<FieldPresentation>(fields);
            sortedFields.Sort();

            return sortedFields;
        }


        /// <summary>
        /// Writes the complete document and closes the stream when done, so the caller cannot write
        /// to it afterwards.
        /// </summary>
        public void Generate(Stream stream)
        {
            // The writer is created here rather than in the constructor, so Writer and every
            // writing helper depend on this call.
            m_writer = new XmlTextWriter(stream, Encoding.UTF8);
            m_writer.Formatting = Formatting.Indented;
            m_writer.WriteProcessingInstruction("xml", @"version=""1.0"" encoding=""utf-8""");

            m_writer.WriteStartElement("Report");
            m_writer.WriteAttributeString("xmlns", @"http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition");
            m_writer.WriteElementString("Width",	"6in");

            // The data set is written before the body so the table can refer to "DataSet1".
            createDataSetDefn();

            m_writer.WriteStartElement("Body");
            m_writer.WriteElementString("Height", "5in");
            m_writer.WriteStartElement("ReportItems");

            // The title textbox is written only for a non-empty title; its height of .5in matches
            // the table's top offset of .5in.
            if (!String.IsNullOrEmpty(m_structuredReport.Title))
            {
                m_writer.WriteStartElement("Textbox");
                m_writer.WriteAttributeString("Name", CreateUniqueId("textBox"));
                Style.ReportHeading.Write(m_writer);
                m_writer.WriteElementString("CanGrow", "true");
                m_writer.WriteElementString("Top", "0in");
                m_writer.WriteElementString("Height", ".5in");
                m_writer.WriteElementString("Width", "12.0in");
                m_writer.WriteElementString("Value", m_structuredReport.Title);
                m_writer.WriteEndElement(); // Text Box
            }
            
            // TableGenerator reads Writer in its constructor, so it is created only after the
            // writer exists.
            TableGenerator tableGenerator = new TableGenerator(this, m_structuredReport);
            tableGenerator.Generate();
            
             
            m_writer.WriteEndElement(); //ReportItems
            m_writer.WriteEndElement(); //Body
            m_writer.WriteEndElement(); //Report
            // Flushes buffered output before closing the stream so the last elements are not lost.
            m_writer.Flush();
            stream.Close();
        }
    }

    /// <summary>
    /// Immutable list of style properties written as a Style element; the static instances are
    /// shared, and the Add methods return new copies.
    /// </summary>
    class Style
    {
        public static readonly double DefaultColumnWidth = 1.5;
        public static readonly int DefaultChartHeight = 300;
        /// <summary>
        /// Each property is "Name=value"; a colon in the name, as in
        /// "BorderColor:Default=LightGrey", means nested elements.
        /// </summary>
        public static readonly Style ReportHeading = new Style(
                                                            "FontFamily=Tahoma", 
                                                            "FontSize=20pt", 
                                                            "Color=SteelBlue",
                                                            "FontWeight=700");
        public static readonly Style ColumnHeading = new Style(
                                                            "FontFamily=Tahoma",
                                                            "FontSize=12pt",
                                                            "Color=White",
                                                            "BackgroundColor=SteelBlue",
                                                            "BorderColor:Default=LightGrey", 
                                                            "BorderStyle:Default=Solid",
                                                            "PaddingLeft=2pt",
                                                            "PaddingRight=2pt",
                                                            "PaddingTop=2pt",
                                                            "PaddingBottom=2pt"
                                                            );
        public static readonly Style Detail = new Style(
                                                            "FontFamily=Tahoma",
                                                            "FontSize=10pt",
                                                            "Color=SteelBlue",
                                                            "BorderColor:Default=LightGrey",
                                                            "BorderStyle:Default=Solid",
                                                            "PaddingLeft=2pt",
                                                            "PaddingRight=2pt",
                                                            "PaddingTop=2pt",
                                                            "PaddingBottom=2pt"
                                                            );

        public static readonly Style PlotArea = new Style(
                                                            "BorderStyle:Default=Solid",
                                                            "BackgroundColor=LightGrey");
        public static readonly Style MinorGridLines = new Style("BorderStyle:Default=Solid");
        public static readonly Style MajorGridLines = new Style("BorderStyle:Default=Solid");

        public static readonly Style Footer = new Style(
                                                            "FontFamily=Tahoma",
                                                            "FontSize=10pt",
                                                            "Color=SteelBlue",
                                                            "BorderColor:Default=LightGrey",
                                                            "BorderStyle:Default=Solid",
                                                            "PaddingLeft=2pt",
                                                            "PaddingRight=2pt",
                                                            "PaddingTop=2pt",
                                                            "PaddingBottom=2pt"
                                                            );
        public static readonly Style Header = new Style(
                                                            "FontFamily=Tahoma",
                                                            "FontSize=10pt",
                                                            "Color=SteelBlue",
                                                            "BorderColor:Default=LightGrey",
                                                            "BorderStyle:Default=Solid",
                                                            "PaddingLeft=2pt",
                                                            "PaddingRight=2pt",
                                                            "PaddingTop=2pt",
                                                            "PaddingBottom=2pt"
                                                            );

        /// <summary>
        /// Property strings in write order; arrays passed to the constructor are kept, not copied.
        /// </summary>
        string[] m_properties;

        private Style(params String[]  properties)
        {
            m_properties = properties;
        }

        /// <summary>
        /// Returns a new Style with "TextAlign=..." placed first, followed by all existing
        /// properties; the shared static instance is unchanged.
        /// </summary>
        public Style AddAlignment(String alignment)
        {
            String[] properties = new String[m_properties.Length + 1];
            properties[0] = "TextAlign=" + alignment;
            m_properties.CopyTo(properties, 1);

            return new Style(properties);
        }
        /// <summary>
        /// Same as AddAlignment but prepends "Format=..."; calling both puts the format before the
        /// alignment.
        /// </summary>
        public Style AddFormat(String format)
        {
            String[] properties = new String[m_properties.Length + 1];
            properties[0] = "Format=" + format;
            m_properties.CopyTo(properties, 1);
            return new Style(properties);
        }

        /// <summary>
        /// Splits each property at '=' and its name at ':', opens one element per name part, writes
        /// the value, then closes them all, so "BorderColor:Default=LightGrey" becomes BorderColor
        /// containing Default containing LightGrey. Only the text between the first and any second
        /// '=' is written, and a property without '=' throws an index exception.
        /// </summary>
        public void Write(XmlTextWriter writer)
        {
            writer.WriteStartElement("Style");
            foreach (String property in m_properties)
            {
                String[] subProperty = property.Split('=');
                String[] subProperties = subProperty[0].Split(':');
                foreach (String parent in subProperties)
                    writer.WriteStartElement(parent);
                writer.WriteString(subProperty[1]);
                foreach (String parent in subProperties)
                    writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Turns formulas into expression text; only true, comparison, and/or formulas are converted,
    /// and every other formula kind throws.
    /// </summary>
    class FormulaToRdlExpressionConverter : FormulaVisitor<String>
    {
        private TermToRdlExpressionConverter m_termConverter;
        public FormulaToRdlExpressionConverter(StructuredReport report)
        {
            this.m_termConverter = new TermToRdlExpressionConverter(report);
        }

        /// <summary>
        /// Adds the leading "=" once at the top; nested Visit calls return bare text so the prefix
        /// is not repeated inside.
        /// </summary>
        public String Convert(Formula formula)
        {
            return "=" + Visit(formula);
        }

        /// <summary>
        /// Terms are converted by the term converter and given the same "=" prefix.
        /// </summary>
        public String Convert(Term term)
        {
            return "=" + m_termConverter.Convert(term);
        }

        public override String Visit(TrueFormula trueFormula)
        {
            return "True";
        }

        public override String Visit(UnaryPredicateFormula unaryPredicateFormula)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String Visit(BinaryPredicate binaryPredicate)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Both sides are parenthesised, so a comparison of a with 1 gives "(a)=(1)" whatever the
        /// terms expand to.
        /// </summary>
        public override String Visit(ComparisonFormula comparisonFormula)
        {
            return  "(" + m_termConverter.Convert(comparisonFormula.HeadTerm) + ")" 
                + ComparisonOperatorToString(comparisonFormula.Opeartor)
                + "(" + m_termConverter.Convert(comparisonFormula.ModifierTerm) + ")";
        }

        /// <summary>
        /// Maps the six comparison kinds to expression operators; any other value falls out of the
        /// switch and throws.
        /// </summary>
        private String ComparisonOperatorToString(ComparisonOperatorEnum op)
        {
            switch (op)
            {
                case ComparisonOperatorEnum.EqualTo: return "=";
                case ComparisonOperatorEnum.LessThan: return "<";
                case ComparisonOperatorEnum.LessThanOrEqualTo: return "<=";
                case ComparisonOperatorEnum.MoreThan: return ">";
                case ComparisonOperatorEnum.MoreThanOrEqualTo: return ">=";
                case ComparisonOperatorEnum.NotEqualTo: return "<>";
            }
            throw new ApplicationException("Unsupported comparision operator in visibility formula: " + op);
        }

        public override String Visit(AggregationFormula aggregateFormula)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String  Visit(ConstraintFormula constraintFormula)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override String Visit(ProjectionFormula projectionFormula)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Recurses into both sides, so joining a=1 with b&lt;2 gives "((a)=(1)) and ((b)&lt;(2))".
        /// </summary>
        public override String Visit(JoinFormula joinFormula)
        {
            return "(" + Visit(joinFormula.Left) + ") and (" + Visit(joinFormula.Right) + ")";
        }

        /// <summary>
        /// Same shape as the join case with "or", so nested combinations keep explicit parentheses.
        /// </summary>
        public override String Visit(OrFormula orFormula)
        {
            return "(" + Visit(orFormula.Left) + ") or (" + Visit(orFormula.Right) + ")";

        }

        public override String Visit(LeftJoinFormula leftJoinFormula)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Writes the Table element: groupings with their header and footer rows, column definitions,
    /// one column-heading row and the detail rows. Toggle state flows from one section to the next
    /// through m_toggleBox and m_toggleOpen, so the order of writing sections matters.
    /// </summary>
    class TableGenerator
    {
        readonly static double DefaultColumnWidth = 1.5;

        readonly XmlTextWriter m_writer;
        readonly StructuredReport m_structuredReport;
        readonly MSRDLGenerator m_msrdlGenerator;
        /// <summary>
        /// Name of the textbox in the most recently written section's first cell; the next
        /// section's first row and chart rows toggle on it. Empty means no Visibility element is
        /// written.
        /// </summary>
        String m_toggleBox="";
        /// <summary>
        /// Open state of the section that last set m_toggleBox; detail rows use it for their
        /// initial visibility.
        /// </summary>
        bool m_toggleOpen = true;
        /// <summary>
        /// Width in inches of every column, set at the start of Generate and reused for the header
        /// textbox widths.
        /// </summary>
        double m_columnWidth;

        internal TableGenerator(MSRDLGenerator msrdlGenerator, StructuredReport structuredReport)
        {
            m_structuredReport = structuredReport;
            m_msrdlGenerator = msrdlGenerator;
            m_writer = m_msrdlGenerator.Writer;
        }

        /// <summary>
        /// Groupings are written before the header and detail rows because writing group rows sets
        /// the toggle box and open state that the detail rows then use.
        /// </summary>
        internal void Generate()
        {
            int numColumns = m_structuredReport.NumColumns;
            // Above five columns each is 1.5in; otherwise the columns share 7.5in, so three
            // columns get 2.5in each and the table is 7.5in wide.
            if( numColumns > 5 )
            {
                m_columnWidth = DefaultColumnWidth;
            }
            else
            {
                m_columnWidth = 5.0 * DefaultColumnWidth / numColumns;
            }
            m_writer.WriteStartElement("Table");

            m_writer.WriteAttributeString("Name", "Table1");
            m_writer.WriteElementString("DataSetName", "DataSet1");
            m_writer.WriteElementString("Top", ".5in");
            m_writer.WriteElementString("Left", ".5in");
            m_writer.WriteElementString("Height", ".5in");
            m_writer.WriteElementString("Width", numColumns * m_columnWidth + "in");

            WriteGroupings(m_structuredReport.NonDetailGroupings);

            // define columns
            m_writer.WriteStartElement("TableColumns");
            for( int i = 0; i < numColumns; i++)
            {
                m_writer.WriteStartElement("TableColumn");
                m_writer.WriteElementString("Width", m_columnWidth.ToString() + "in");
                m_writer.WriteEndElement();
            }
            m_writer.WriteEndElement();// TableColumns

            // headers fo each column
            WriteTableHeader(m_structuredReport.DetailFields() );

            // fill each column with the specified expression for each row
            WriteTableDetail(m_structuredReport.DetailFields() );

            m_writer.WriteEndElement();//Table
        }

        /// <summary>
        /// Sorts the grouping's fields into header and footer lists by section; fields in any other
        /// section are not written here.
        /// </summary>
        private void writeGroupHeaderFooter(Grouping grouping)
        {
            IList<FieldPresentation> headerFields = new List<FieldPresentation>();
            IList<FieldPresentation> footerFields = new List<FieldPresentation>();
            foreach (FieldPresentation field in grouping.FieldPresentations)
            {
                switch (field.SectionPosition)
                {
                    case SectionEnum.Footer: footerFields.Add(field); break;
                    case SectionEnum.Header: headerFields.Add(field); break;
                }
            }
            List<GraphInfo> graphs = new List<GraphInfo>();
            graphs.AddRange(grouping.ChartDescriptions);

            //============= Write Header =============

            if (!headerFields.IsEmpty() || !graphs.IsEmpty() ) //only write header if fields exist
            {
                m_writer.WriteStartElement("Header");
                m_writer.WriteStartElement("TableRows");

                if ( !headerFields.IsEmpty() )
                {
                    // Header rows set m_toggleBox to this group's first header cell, so the chart
                    // rows written next toggle on that cell.
                    WriteSectionRows(headerFields, Style.Header, grouping.IsAllGrouping() );
                }
                // Without header fields, charts use whatever toggle box an earlier section left,
                // or none.
                foreach (GraphInfo info in graphs)
                    WriteChartRow(info, m_toggleBox, grouping.IsAllGrouping() );

                m_writer.WriteEndElement();//TableRows
                m_writer.WriteEndElement();//Header
            }

            //=============== Write Footer   ================
            if (!footerFields.IsEmpty() )
            {
                m_writer.WriteStartElement("Footer");
                m_writer.WriteStartElement("TableRows");

                if ( !footerFields.IsEmpty() )
                {
                    // Footer rows take their visibility from the toggle box left by the header,
                    // then replace it with the footer's own first cell.
                    WriteSectionRows(footerFields, Style.Footer, grouping.IsAllGrouping() );
                }

                m_writer.WriteEndElement();//TableRows
                m_writer.WriteEndElement();//Footer
            }
        }

        /// <summary>
        /// Pads the current row with empty cells until it has NumColumns cells; with nCols 2 of 4
        /// it writes two, and at or above NumColumns it writes none.
        /// </summary>
        private void CompleteRow(int nCols, Style style)
        {
            while ( nCols++ < m_structuredReport.NumColumns)
            {
                WriteEmptyTableCell( style );
            }
        }

        /// <summary>
        /// Writes a cell holding an empty, uniquely named textbox in the given style, so every row
        /// keeps a full set of cells.
        /// </summary>
        private void WriteEmptyTableCell(Style style)
        {
            m_writer.WriteStartElement("TableCell");
            m_writer.WriteStartElement("ReportItems");

            m_writer.WriteStartElement("Textbox");
            m_writer.WriteAttributeString("Name", m_msrdlGenerator.CreateUniqueId("textBox"));

            style.Write(m_writer);
            m_writer.WriteElementString("Value", "");
            m_writer.WriteEndElement();//Text Box
            m_writer.WriteEndElement();//ReportItems
            m_writer.WriteEndElement();//Table Cell
        }

        /// <summary>
        /// Writes one row whose single cell spans all columns and holds the chart; the row starts
        /// hidden unless openByDefault, toggled by the named textbox.
        /// </summary>
        private void WriteChartRow(GraphInfo chart, String toggleItem, bool openByDefault)
        {
            m_writer.WriteStartElement("TableRow");
            if( !String.IsNullOrEmpty(toggleItem) )
            {
                m_writer.WriteStartElement("Visibility");
                if( openByDefault )
                    m_writer.WriteElementString("Hidden", "false");
                else
                    m_writer.WriteElementString("Hidden", "true");
                m_writer.WriteElementString("ToggleItem", toggleItem );
                m_writer.WriteEndElement();//Visibility
            }

            m_writer.WriteElementString("Height", chart.Height);
            m_writer.WriteStartElement("TableCells");
            
            m_writer.WriteStartElement("TableCell");
            // ColSpan equals the column count so the chart fills the whole row.
            m_writer.WriteElementString("ColSpan", m_structuredReport.NumColumns.ToString() );

            m_writer.WriteStartElement("ReportItems");

            ChartGenerator chartGenerator = new ChartGenerator(chart, m_msrdlGenerator);
            chartGenerator.Write();

            m_writer.WriteEndElement();//ReportItems
            m_writer.WriteEndElement();//TableCell
            
            m_writer.WriteEndElement();//TableCells
            m_writer.WriteEndElement();//TableRow
        }

        /// <summary>
        /// Lays fields out on a grid by row and column position, filling gaps with empty cells. For
        /// fields at (0,0), (0,2) and (1,1) in three columns, row 0 gets a field cell, an empty
        /// cell and a field cell; row 1 gets an empty cell, the field cell and one padding cell.
        /// </summary>
        private void WriteSectionRows(IEnumerable<FieldPresentation> fields, Style style, bool openByDefault )
        {
            int lastRow = 0, lastCol = 0;
            bool firstCellisSet = false;
            m_writer.WriteStartElement("TableRow");
            // Only the section's first row gets a Visibility element, and it toggles on the
            // previous section's textbox; rows started later in this method have none.
            if( !String.IsNullOrEmpty(m_toggleBox) )
            {
                m_writer.WriteStartElement("Visibility");
                if( openByDefault )
                    m_writer.WriteElementString("Hidden", "false");
                else
                    m_writer.WriteElementString("Hidden", "true");
                m_writer.WriteElementString("ToggleItem", m_toggleBox );
                m_writer.WriteEndElement();//Visibility
            }

            m_writer.WriteElementString("Height", ".25in" );
            m_writer.WriteStartElement("TableCells");
            // Fields behind the current row or column are skipped, so a field is written only if
            // the sort puts it after every field preceding it in row/column order; duplicates at
            // one position keep only the first.
            foreach (FieldPresentation field in m_msrdlGenerator.Sort(fields) )
            {
                if (field.RowPosition < lastRow)
                    continue;
                // Each step closes the current row after padding it and opens the next, so gaps of
                // several rows produce empty rows.
                while( field.RowPosition > lastRow )
                {
                    CompleteRow( lastCol, style );
                    m_writer.WriteEndElement();//TableCells
                    m_writer.WriteEndElement();//TableRow
                    m_writer.WriteStartElement("TableRow");
                    m_writer.WriteElementString("Height", ".25in" );
                    lastRow++;
                    lastCol = 0;
                }
                if (field.ColumnPositon < lastCol)
                    continue;
                while (field.ColumnPositon > lastCol)
                {
                    WriteEmptyTableCell(style);
                    lastCol++;
                }

                m_writer.WriteStartElement("TableCell");
                m_writer.WriteStartElement("ReportItems");

                m_writer.WriteStartElement("Textbox");
                // The first written cell becomes the toggle textbox for following sections, and
                // its toggle image starts in the state matching openByDefault. If no field is
                // written, the previous toggle state is kept.
                if( !firstCellisSet )
                {
                    firstCellisSet = true;
                    m_toggleBox = m_msrdlGenerator.CreateUniqueId("textBox");
                    m_toggleOpen = openByDefault;
                    m_writer.WriteAttributeString("Name", m_toggleBox );
                    m_writer.WriteStartElement("ToggleImage");
                    if( openByDefault)
                        m_writer.WriteElementString("InitialState", "true");
                    else
                        m_writer.WriteElementString("InitialState", "false");
                    m_writer.WriteEndElement();//ToggelImage
                }
                else
                {
                    m_writer.WriteAttributeString("Name", m_msrdlGenerator.CreateUniqueId("textBox"));
                }

                Style myStyle = style;
                // General alignment keeps the base style's alignment; any other value adds a
                // TextAlign property named after the enum value.
                if (field.Alignment != AlignmentEnum.General)
                    myStyle = myStyle.AddAlignment(field.Alignment.ToString());
                if (field.Format != null)
                    myStyle = myStyle.AddFormat(field.Format);
                myStyle.Write(m_writer);
                m_writer.WriteElementString("CanGrow", "true");
                m_writer.WriteElementString("Value", m_msrdlGenerator.TermToExpression(field.ValueTerm));

                m_writer.WriteEndElement();//Text Box
                m_writer.WriteEndElement();//ReportItems
                m_writer.WriteEndElement();//Table Cell

                lastCol++;
            }

            // add empty column to end of each row
            CompleteRow( lastCol, style );

            m_writer.WriteEndElement();//TableCells
            m_writer.WriteEndElement();//TableRow
        }

        private void WriteSection(IEnumerable<FieldPresentation> fields, Style style, bool expandByDefault )
        {
            m_writer.WriteStartElement("TableRows");
            WriteSectionRows(fields,style, expandByDefault);
            m_writer.WriteEndElement();//TableRows
        }

        /// <summary>
        /// Detail rows use the Detail style and start open or hidden according to the last toggle
        /// state left by the grouping sections.
        /// </summary>
        private void WriteTableDetail(IEnumerable<FieldPresentation> columns)
        {
            m_writer.WriteStartElement("Details" );
            WriteSection(m_structuredReport.DetailFields(),Style.Detail, m_toggleOpen);
            m_writer.WriteEndElement();//Details
        }

        /// <summary>
        /// Writes one heading row with one cell per column slot; each cell shows the field title
        /// and allows interactive sorting by its value expression.
        /// </summary>
        private void WriteTableHeader(IEnumerable<FieldPresentation> columns)
        {
            FieldPresentation[] headers = new FieldPresentation[ m_structuredReport.NumColumns ];
            // Fields are placed by column position, a later field overwriting an earlier one in
            // the same column; a position at or beyond NumColumns throws an index exception.
            foreach( FieldPresentation presentation in m_structuredReport.AllFieldPresentations )
            {
                headers[ presentation.ColumnPositon ] = presentation;
            }

            int numCols = 0;

            m_writer.WriteStartElement("Header");
            m_writer.WriteStartElement("TableRows");
            m_writer.WriteStartElement("TableRow");
            m_writer.WriteElementString("Height", ".25in" );
            m_writer.WriteStartElement("TableCells");
            foreach( FieldPresentation presentation in headers )
            {
                numCols++;
                m_writer.WriteStartElement("TableCell");
                m_writer.WriteStartElement("ReportItems");

                m_writer.WriteStartElement("Textbox");
                m_writer.WriteAttributeString("Name", m_msrdlGenerator.CreateUniqueId("textBox"));
                Style.ColumnHeading.Write(m_writer);
                m_writer.WriteElementString("CanGrow", "true");

                // set sort expression if this is a valid column
                m_writer.WriteStartElement("UserSort");
                // Empty slots get the constant "1" as sort expression and an empty title.
                m_writer.WriteElementString("SortExpression", presentation == null ? "1" :  m_msrdlGenerator.TermToExpression(presentation.ValueTerm) );
                m_writer.WriteEndElement();

                m_writer.WriteElementString("Top", "0in");
                m_writer.WriteElementString("Left", "0in");
                m_writer.WriteElementString("Height", ".5in");
                m_writer.WriteElementString("Width", m_columnWidth.ToString() + "in");
                m_writer.WriteElementString("Value", presentation == null ?  "" : presentation.Title);

                m_writer.WriteEndElement();//Text Box
                m_writer.WriteEndElement();//ReportItems
                m_writer.WriteEndElement();//Table Cell
            }
            CompleteRow(numCols, Style.ColumnHeading);

            m_writer.WriteEndElement();//TableCells
            m_writer.WriteEndElement();//TableRow
            m_writer.WriteEndElement();//TableRows
            m_writer.WriteEndElement();//Header
        }

        /// <summary>
        /// With no groupings no TableGroups element is written. Each grouping writes its Grouping
        /// element before its header and footer, in the order given.
        /// </summary>
        private void  WriteGroupings(IEnumerable<Grouping> groupings)
        {
            if (groupings.IsEmpty())
            {
                return;
            }
            m_writer.WriteStartElement("TableGroups");

            foreach (Grouping grouping in groupings)
            {
                m_writer.WriteStartElement("TableGroup");

                m_msrdlGenerator.writeGrouping(grouping);

                writeGroupHeaderFooter(grouping);

                m_writer.WriteEndElement();//TableGroup
            }
            m_writer.WriteEndElement();//TableGroups
        }
    }
}
