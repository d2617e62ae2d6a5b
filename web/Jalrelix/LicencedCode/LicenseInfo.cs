using System;
using System.IO;

namespace Jalrelix.LicencedCode
{
    /// <summary>
    /// The licence the application runs under, read from the licence file that NLIConfig names
    /// (App_Data/license.txt). Its label is what GetLicenseInfo shows to the client.
    /// </summary>
    public class LicenseInfo
    {
        #region Members
        private string m_appLabel;
        #endregion

        #region Instance / Constructor
        private LicenseInfo(string appLabel)
        {
            m_appLabel = appLabel;
        }

        /// <summary>
        /// Reads the licence file. Without a licence file the application is not licensed and
        /// this throws. A licence file is checked against the licence key of its issuer; this
        /// build holds no such key, so no licence file is accepted either.
        /// </summary>
        /// <param name="path">Full path of the licence file</param>
        /// <returns>The licence</returns>
        public static LicenseInfo Load(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No licence file was found (" + Path.GetFileName(path) + "): the application is not licensed.", path);
            }

            throw new InvalidDataException("The licence file (" + Path.GetFileName(path) + ") could not be validated: no licence key to check it against is installed.");
        }
        #endregion

        #region Properties
        /// <summary>
        /// The label of the licensed application.
        /// </summary>
        public string AppLabel
        {
            get { return m_appLabel; }
        }
        #endregion
    }
}
