namespace Jalrelix
{
using System.Net.Mail;
using NLIWS;

  /// <summary>
  /// The application data.
  /// </summary>
	public struct ApplicationData
	{
		/// <summary>
		/// Being a struct, each cast out of Application state yields a copy; only this reference
		/// field is shared.
		/// </summary>
		public WSEngine m_engine;
	}
}
