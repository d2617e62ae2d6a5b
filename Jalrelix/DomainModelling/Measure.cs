using System.Xml;

using Jalrelix.Utility;
using Jalrelix.DomainModelling;

namespace Jalrelix.DomainModelling
{
	/// <summary>
	/// Measure
	/// </summary>
	public class Measure
	{
		#region Properties

		/// <summary>
		/// Name
		/// </summary>
		public string Name;

		/// <summary>
		/// Units
		/// </summary>
		public string Units;

		/// <summary>
		/// FormatString
		/// </summary>
		public string FormatString;

		#endregion

		#region Constructors

		/// <summary>
		/// Measure Container
		/// </summary>
		/// <param name="node">XML</param>
		internal Measure(XmlNode node)
		{
			#region Input validation

			#endregion
			
			// A missing name attribute throws here, so every measure node must carry one.
			Name = node.Attributes["name"].Value;
			// An absent units attribute becomes an empty string, never null, unlike the format
			// string below.
			if (node.Attributes["units"] != null)
			{
				Units = node.Attributes["units"].Value;
			}
			else
			{
				Units = "";
			}
			if (node.Attributes["formatString"] != null)
			{
				this.FormatString = node.Attributes["formatString"].Value;
			}
			else
			{
				// Null here means no format was given.
				FormatString = null;
			}
		}		
		#endregion
	}
}
