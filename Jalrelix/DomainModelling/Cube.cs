using System;
using System.Collections.Generic;

using System.IO;
using System.Xml;

using Jalrelix.Utility;
using Jalrelix.DomainModelling;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Cube
	/// </summary>
	public class Cube
	{
		#region Constants

		/// <summary>
		/// The extension for cubes
		/// </summary>
		public const string CUBE_EXTENSION = ".cbe";

		#endregion

		#region Properties

		/// <summary>
		/// Dimensions
		/// </summary>
		public readonly IEnumerable<Dimension> Dimensions;

		/// <summary>
		/// Measures
		/// </summary>
		public readonly IEnumerable<Measure> Measures;

		/// <summary>
		/// Connection string
		/// </summary>
		public readonly string ConnectionString;

		/// <summary>
		/// Name
		/// </summary>
		public readonly string Name;

		/// <summary>
		/// Filename for the cube
		/// </summary>
		public string Filename;

		#endregion

		#region Static methods

		/// <summary>
		/// Load a cube
		/// </summary>
		/// <param name="filename">Name of the file to load</param>
		/// <returns>New cube</returns>
		public static Cube Load(string filename)
		{
			Cube cube;
			// The stream is closed by the using block even when parsing throws, so a bad file
			// leaves no open handle.
			using (FileStream input = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				cube = new Cube(input);
				input.Close();
				// Filename is set only after a successful parse; a failed load returns nothing.
				cube.Filename = filename;
			}
			return cube;
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Cube Container
		/// </summary>
		/// <param name="filename">File to load</param>
		public Cube(string filename) : this(new MemoryStream(File.ReadAllBytes(filename)))
		{
			Filename = filename;
		}

		/// <summary>
		/// Cube Container
		/// </summary>
		/// <param name="input">Input stream to read</param>
		public Cube(Stream input)
		{
			#region Input validation

			if (input == null)
			{
				throw new ArgumentNullException("input cannot be null");
			}

			#endregion

			XmlDocument document = new XmlDocument();
			// With no resolver, external entities and DTDs named in the cube file are not fetched.
			document.XmlResolver = null;
			document.Load(input);
			// The cube element is the document element; a leading XML declaration or comment
			// is skipped.
			XmlNode cubeNode = document.DocumentElement;
			
			if(cubeNode.Attributes != null && cubeNode.Attributes["name"] != null)
			{
				Name = cubeNode.Attributes["name"].Value;
			}
			else
			{
				Name = "Unnamed";
			}
			// A cube with no ConnectionString child throws a NullReferenceException here.
			ConnectionString = cubeNode.SelectSingleNode("ConnectionString").InnerText;
			
			List<Measure> measures = new List<Measure>();
			// Only direct children are read; measures keep document order and duplicates are kept.
			foreach(XmlNode node in cubeNode.SelectNodes("Measure"))
			{
				measures.Add(new Measure(node));
			}
			Measures = measures;
			
			List<Dimension> dimensions = new List<Dimension>();
			foreach(XmlNode node in cubeNode.SelectNodes("Dimension"))
			{
				dimensions.Add(new Dimension(node));
			}
			Dimensions = dimensions;
		}

		#endregion
	}
}
