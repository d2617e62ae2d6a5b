using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

using Microsoft.AnalysisServices.AdomdClient;
using XmlConst = Jalrelix.DomainModelling.XmlConst;

namespace Jalrelix.CubeModelBuilder
{
	/// <summary>
	/// Reads the structure of a cube from an Analysis Services server through ADOMD.NET and writes
	/// it as a cube file (.cbe) in the form Cube.Load reads, from which ModelBuilder builds a model.
	/// Also lists the servers, their catalogs and the cubes of a catalog to choose from.
	/// </summary>
	public static class MSCubeModelBuilder
	{
		#region Constants

		/// <summary>
		/// The appSetting that lists the OLAP servers offered, separated by ';'.
		/// </summary>
		private const string ServersSetting = "OlapServers";

		/// <summary>
		/// The server offered when the appSetting is not there: the local machine.
		/// </summary>
		private const string LocalServer = "127.0.0.1";

		/// <summary>
		/// The schema rowset that lists a server's catalogs, and its column for the catalog name.
		/// </summary>
		private const string CatalogsSchema = "DBSCHEMA_CATALOGS";
		private const string CatalogNameColumn = "CATALOG_NAME";

		/// <summary>
		/// The measure property that holds the measure's format string.
		/// </summary>
		private const string FormatStringProperty = "DEFAULT_FORMAT_STRING";

		/// <summary>
		/// The hierarchy attribute Hierarchy reads for the all member; XmlConst has no name for it.
		/// </summary>
		private const string HasAllAttribute = "hasAll";

		#endregion

		#region Listing

		/// <summary>
		/// The OLAP servers to choose from: those of the OlapServers appSetting, or else the local
		/// machine.
		/// </summary>
		public static List<string> ListServers()
		{
			List<string> servers = new List<string>();
			string setting = ConfigurationManager.AppSettings[ServersSetting];
			if (string.IsNullOrEmpty(setting))
			{
				servers.Add(LocalServer);
				return servers;
			}
			foreach (string server in setting.Split(';'))
			{
				if (server.Trim().Length > 0)
				{
					servers.Add(server.Trim());
				}
			}
			return servers;
		}

		/// <summary>
		/// The catalogs (databases) of a server.
		/// </summary>
		public static List<string> ListCatalogs(string server)
		{
			List<string> catalogs = new List<string>();
			using (AdomdConnection connection = new AdomdConnection(MakeConnectionString(server, null)))
			{
				connection.Open();
				DataSet schema = connection.GetSchemaDataSet(CatalogsSchema, null);
				foreach (DataRow row in schema.Tables[0].Rows)
				{
					catalogs.Add(row[CatalogNameColumn].ToString());
				}
			}
			return catalogs;
		}

		/// <summary>
		/// The cubes of a catalog of a server.
		/// </summary>
		public static List<string> ListCubes(string server, string catalog)
		{
			List<string> cubes = new List<string>();
			using (AdomdConnection connection = new AdomdConnection(MakeConnectionString(server, catalog)))
			{
				connection.Open();
				foreach (CubeDef cube in connection.Cubes)
				{
					cubes.Add(cube.Name);
				}
			}
			return cubes;
		}

		#endregion

		#region Cube files

		/// <summary>
		/// Writes the cube file for a cube of a catalog of a server.
		/// </summary>
		public static void CreateCubeFile(string server, string catalog, string cube, string cubePath)
		{
			CreateCubeFile(MakeConnectionString(server, catalog), cube, cubePath);
		}

		/// <summary>
		/// Writes the cube file for the named cube of the catalog the connection string names. The
		/// connection string is stored in the file, so that the cube can be read again and queried.
		/// The file is written only once the whole cube has been read.
		/// </summary>
		public static void CreateCubeFile(string connectionString, string cubeName, string cubePath)
		{
			string text;
			using (AdomdConnection connection = new AdomdConnection(connectionString))
			{
				connection.Open();
				text = WriteCube(connection.Cubes[cubeName], connectionString);
			}
			File.WriteAllText(cubePath, text);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Names the Analysis Services provider, as the sample connection strings do, so that the
		/// executor of a model built from the cube file writes the Analysis Services dialect.
		/// </summary>
		static string MakeConnectionString(string server, string catalog)
		{
			string connectionString = "Provider=MSOLAP;Data Source=" + server;
			if (catalog != null)
			{
				connectionString += ";Catalog=" + catalog;
			}
			return connectionString;
		}

		/// <summary>
		/// The cube file's text: the cube with its connection string, its measures, then its
		/// dimensions with their hierarchies, levels and level properties.
		/// </summary>
		static string WriteCube(CubeDef cube, string connectionString)
		{
			StringBuilder text = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// Cube.Load takes the first node for the cube, so no XML declaration is written.
			settings.OmitXmlDeclaration = true;
			using (XmlWriter writer = XmlWriter.Create(text, settings))
			{
				writer.WriteStartElement(XmlConst.Cube);
				writer.WriteAttributeString(XmlConst.name, cube.Name);
				writer.WriteElementString(XmlConst.ConnectionString, connectionString);
				foreach (Measure measure in cube.Measures)
				{
					WriteMeasure(writer, measure);
				}
				foreach (Dimension dimension in cube.Dimensions)
				{
					// The Measures dimension is written as the measures above.
					if (dimension.DimensionType != DimensionTypeEnum.Measure)
					{
						WriteDimension(writer, dimension);
					}
				}
				writer.WriteEndElement();
			}
			return text.ToString();
		}

		static void WriteMeasure(XmlWriter writer, Measure measure)
		{
			writer.WriteStartElement(XmlConst.Measure);
			writer.WriteAttributeString(XmlConst.name, measure.Name);
			if (!string.IsNullOrEmpty(measure.Units))
			{
				writer.WriteAttributeString(XmlConst.units, measure.Units);
			}
			Property formatProperty = measure.Properties.Find(FormatStringProperty);
			string formatString = formatProperty == null ? null : formatProperty.Value as string;
			if (!string.IsNullOrEmpty(formatString))
			{
				writer.WriteAttributeString(XmlConst.formatString, formatString);
			}
			writer.WriteEndElement();
		}

		static void WriteDimension(XmlWriter writer, Dimension dimension)
		{
			writer.WriteStartElement(XmlConst.Dimension);
			writer.WriteAttributeString(XmlConst.name, dimension.Name);
			foreach (Hierarchy hierarchy in dimension.Hierarchies)
			{
				writer.WriteStartElement(XmlConst.Hierarchy);
				// The dimension's default hierarchy bears the dimension's name; it is written
				// unnamed, so that its levels are named [Dimension].[Level].
				if (hierarchy.Name != dimension.Name)
				{
					writer.WriteAttributeString(XmlConst.name, hierarchy.Name);
				}
				bool hasAll = false;
				foreach (Level level in hierarchy.Levels)
				{
					if (level.LevelType == LevelTypeEnum.All)
					{
						hasAll = true;
					}
				}
				writer.WriteAttributeString(HasAllAttribute, XmlConvert.ToString(hasAll));
				foreach (Level level in hierarchy.Levels)
				{
					// The all level is the hasAll attribute, not a level of the file.
					if (level.LevelType != LevelTypeEnum.All)
					{
						WriteLevel(writer, level);
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		static void WriteLevel(XmlWriter writer, Level level)
		{
			writer.WriteStartElement(XmlConst.CubeLevel);
			writer.WriteAttributeString(XmlConst.name, level.Name);
			writer.WriteAttributeString(XmlConst.estimatedNumberOfMembers, XmlConvert.ToString(level.MemberCount));
			foreach (LevelProperty property in level.LevelProperties)
			{
				writer.WriteStartElement(XmlConst.CubeProperty);
				writer.WriteAttributeString(XmlConst.name, property.Name);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion
	}
}
