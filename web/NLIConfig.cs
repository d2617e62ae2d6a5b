/*
 * Holds the web application's settings as a lazily loaded singleton stored in
 * App_Data\NLIConfig.xml under the application's physical path. GetInstance loads the file once
 * through XmlSerializer and caches the object. Later calls return the cached copy, so changes to
 * the file after that point are not read again. Save writes the current instance's public fields
 * back to the same file. The active model name determines the paths of the model and cube files,
 * and the license file supplies an application label.
 */
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using Jalrelix.Utility;
using Jalrelix.LicencedCode;
using System.Web.Hosting;

public class NLIConfig
{
    private static ILogger m_logger = LoggerProvider.GetLogger("NLIConfig");

    public static readonly string DataPath = HostingEnvironment.ApplicationPhysicalPath + "App_Data";
    public static readonly string LicensePath = DataPath+"/license.txt";
    public static readonly string ModelPath = HostingEnvironment.ApplicationPhysicalPath + "App_Data";
    public static readonly string CubePath = HostingEnvironment.ApplicationPhysicalPath + "App_Data";

    private static string m_fileName = HostingEnvironment.ApplicationPhysicalPath + "App_Data\\NLIConfig.xml";
    public const string ModelExtension = ".mdl";
    public const string CubeExtension = ".cbe";

    private static NLIConfig m_instance;

    /// <summary>
    /// Name of the active model, without folder or extension; for "Sales" the model path is the
    /// App_Data folder plus "\Sales.mdl", and the cube path is the same with ".cbe".
    /// </summary>
    public string ActiveModel;

    public string ReportServer;
    public string ReportService;
    
    private NLIConfig()
    {
    }

    public string GetLicenseInfo()
    {
        LicenseInfo licenseInfo = LicenseInfo.Load(LicensePath);
        return licenseInfo.AppLabel;
    }

    public string GetActiveModelPath()
    {
        return ModelPath + "\\" + ActiveModel + ModelExtension;
    }
    public string GetActiveCubePath()
    {
        return ModelPath + "\\" + ActiveModel + CubeExtension;
    }
    
    /// <summary>
    /// Loads singleton from disk if it's first time, return memory object otherwise.
    /// </summary>
    public static NLIConfig GetInstance()
    {

        if (m_instance == null)
        {
            m_instance = Load();
        }
        return m_instance;
    }

    private static NLIConfig Load()
    {
        if (!File.Exists(m_fileName))
        {
            m_logger.Warn("Config file " + m_fileName + " does not exists - running with default config settings");
            // A missing file is not an error: the default instance has every public field null, so
            // GetActiveModelPath then yields the App_Data folder followed by "\.mdl".
            return new NLIConfig();
        }

        m_logger.Info("Loading config " + m_fileName);

        // now we need to deserialize the xml file back into our class.
        XmlSerializer configDeserializer = new XmlSerializer(typeof(NLIConfig));
        using (FileStream configFile = new FileStream(m_fileName, FileMode.Open, FileAccess.Read))
        {
            return (NLIConfig)configDeserializer.Deserialize(configFile);
        }
    }

    /// <summary>
    /// Save the Singleton to disk.
    /// </summary>
    public void Save()
    {
        using (FileStream stream = System.IO.File.Create(m_fileName))
        {
            m_logger.Info("Saving config " + m_fileName);

            XmlSerializer serializer = new XmlSerializer(typeof(NLIConfig));
            XmlTextWriter xmlWriter = new XmlTextWriter(stream, Encoding.UTF8);
            xmlWriter.Formatting = Formatting.Indented;
            serializer.Serialize(xmlWriter, this);
        }
    }
}
