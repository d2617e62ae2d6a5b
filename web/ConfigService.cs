/*
 * Exposes web methods that manage model files (.mdl) and cube files (.cbe) kept side by side in
 * the application's App_Data folder, along with the shared report and active-model settings held
 * by NLIConfig. Cube files are either already on disk or are generated from an Analysis Services
 * server through MSCubeModelBuilder. ModelBuilder turns a loaded Cube into a Model, which is saved
 * under the same base name with the model extension. Caller-supplied file names in the load, save
 * and delete methods pass through ResolvePath first. Server-listing failures are rethrown as
 * ServiceException with a user hint.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Jalrelix.DomainModelling;
using Jalrelix.CubeModelBuilder;
using System.Web.Hosting;
using Jalrelix.Syntax;
using NLIWS;

[WebService(Namespace = "http://nli-config.example/")]
[WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
public class ConfigService : System.Web.Services.WebService
{
    /// <summary>
    /// Both roots point at the same App_Data folder, so a cube file and its model differ only in
    /// extension.
    /// </summary>
    public static readonly string ModelPath = HostingEnvironment.ApplicationPhysicalPath + "App_Data";
    public static readonly string CubePath = HostingEnvironment.ApplicationPhysicalPath + "App_Data";
    const string ModelExtension = ".mdl";
    const string CubeExtension = ".cbe";

    public ConfigService()
    {
        log4net.Config.XmlConfigurator.Configure();
    }

    /// <summary>
    /// Replaces every occurrence of the cube extension with the model extension, so "sales.cbe"
    /// becomes "sales.mdl"; a name without the cube extension comes back unchanged.
    /// </summary>
    static string cubeToModelFile(string cube)
    {
        return cube.Replace(CubeExtension, ModelExtension);
    }

    static string modelFileToCube(string model)
    {
        return model.Replace(ModelExtension, CubeExtension);
    }

    /// <summary>
    /// Joins name onto baseDir, normalizes the result with Path.GetFullPath, and throws
    /// ArgumentException unless it lies under baseDir (compared case-insensitively). For example
    /// "a.mdl" yields the full App_Data path, while "..\\x.mdl" resolves to the parent folder and
    /// is rejected.
    /// </summary>
    static string ResolvePath(string baseDir, string name)
    {
        string root = Path.GetFullPath(baseDir);
        string full = Path.GetFullPath(baseDir + "\\" + name);
        // Appending the separator stops a sibling folder such as App_Data2 from passing the prefix
        // test.
        string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Invalid file name: " + name, "name");
        }
        return full;
    }

    /// <summary>
    /// Returns bare file names rather than paths, so the results can be passed straight back into
    /// the methods that call ResolvePath.
    /// </summary>
    static List<string> ListFiles(string path, string extension)
    {
        List<string> result = new List<string>();

        DirectoryInfo dir = new DirectoryInfo(path);
        foreach (FileInfo file in dir.GetFiles("*" + extension))
        {
            result.Add(file.Name);
        }
        return result;
    }

    List<string> ListModels()
    {
        return ListFiles(ModelPath, ModelExtension);
    }

    [WebMethod]
    public List<string> ListCubeFiles()
    {
        return ListFiles(CubePath, CubeExtension);
    }

    [WebMethod]
    public List<string> ListServers()
    {
        // Any failure is replaced by a ServiceException that carries a title, a user hint and the
        // original message text; the original exception object itself is not passed on.
        try
        {
            return MSCubeModelBuilder.ListServers();
        }
        catch (Exception ex)
        {
            throw new ServiceException("Problem Listing SQL Servers",
                                           "Please ensure that servers are running and are accessible", ex.Message);
        }
    }

    [WebMethod]
    public List<string> ListCatalogs(string server)
    {
        try
        {
            return MSCubeModelBuilder.ListCatalogs(server);
        }
        catch (Exception ex)
        {
            throw new ServiceException("Problem Listing Analysis Service Catalogs",
                                        "Please ensure the selected server\nis running analysis services and that the catalogs are accessible.", ex.Message);
        }
    }

    [WebMethod]
    public List<string> ListCubes(string server, string catalog)
    {
        try
        {
            return MSCubeModelBuilder.ListCubes(server, catalog);
        }
        catch (Exception ex)
        {
            throw new ServiceException("Problem Listing Analysis Service Cubes",
                                        "Please ensure that cubes within selected server and catalog\nare accessible.", ex.Message);
        }
    }

    [WebMethod]
    public string GetPlural(string word, bool isMeasure)
    {

        // A fresh Inflector with a default config is built on each call, and isMeasure selects
        // measure-name rather than level-name pluralization.
        Inflector inf = new Inflector(new InflectorConfig());
        if (isMeasure)
            return inf.PluralizeMeasureName(word);
        return inf.PluralizeLevelName(word);
    }

    [WebMethod]
    public List<SampleSentence> GetSentences(string modelName, string entityName)
    {
        Model model = GetModel(modelName);
        return SampleSentence.BuildSamples(model, model.FindEntity(entityName));
    }

    [WebMethod]
    public void UpdateModel(string modelName, List<Model.Entity> entities)
    {
        // The model is loaded by modelName as given, and each supplied entity replaces its
        // counterpart through ReplaceEntity before the file is written back. If modelName already
        // ends in the model extension, the save path is the same file that was loaded.
        Model model = GetModel(modelName);
        foreach (Model.Entity entity in entities)
        {
            model.ReplaceEntity(entity);
        }

        string file = ResolvePath(ModelPath, cubeToModelFile(modelName));
        model.Save(file);
    }

    [WebMethod]
    public void DeleteModel(string model)
    {
        // Accepts either a cube or a model name, because the cube extension is rewritten to the
        // model one; File.Delete does not throw when the file is absent.
        string path = ResolvePath(ModelPath, cubeToModelFile(model));
        File.Delete(path);
    }

    [WebMethod]
    public Model GetModel(string filename)
    {
        string path = ResolvePath(ModelPath, filename);
        return Model.Load(path);
    }

    [WebMethod]
    public bool CreateModel(string cubeFile, bool overwrite)
    {
        // Both paths are resolved before anything is written. The method returns false without
        // changes when the model exists and overwrite is false.
        string path = ResolvePath(CubePath, cubeFile);
        string modelPath = ResolvePath(ModelPath, cubeToModelFile(cubeFile));
        if (!overwrite && File.Exists(modelPath))
        {
            return false;
        }

        Model model = ModelBuilder.Create(Cube.Load(path));
        // Drops the last four characters, the dot and extension, so "sales.cbe" names the model
        // "sales".
        model.Name = cubeFile.Remove(cubeFile.Length - 4);
        model.Description = "Created From File";
        model.Save(modelPath);
        return true;
    }


    [WebMethod]
    public List<string> UpdateModelFromCube(string modelId)
    {
        // modelId is the model file name and the cube path is derived from it, so both files must
        // share a base name.
        string modelPath = ResolvePath(ModelPath, modelId);
        string cubePath = ResolvePath(CubePath, modelFileToCube(modelId));
        Model model = Model.Load(modelPath);
        Cube cube = Cube.Load(cubePath);
        // Update changes the loaded model in place, and its messages are returned to the caller
        // after the save.
        List<string> messages = ModelBuilder.Update(model, cube);
        model.Save(modelPath);
        return messages;
    }

    [WebMethod]
    public List<string> UpdateModelFromServer(string modelId)
    {
        string modelPath = ResolvePath(ModelPath, modelId);
        string cubePath = ResolvePath(CubePath, modelFileToCube(modelId));
        // The existing cube file is read only for its connection string and name, then regenerated
        // from the server at the same path. UpdateModelFromCube must run afterwards so that it
        // loads the fresh cube.
        Cube cube = Cube.Load(cubePath);
        MSCubeModelBuilder.CreateCubeFile(cube.ConnectionString, cube.Name, cubePath);
        return UpdateModelFromCube(modelId);
    }

    [WebMethod]
    public bool CreateModelFromServer(string server, string catalog, string cube, bool overwrite)
    {
        // For server "srv", catalog "Sales" and cube "Orders", the files become
        // srv-Sales-Orders.cbe and srv-Sales-Orders.mdl, and the model is named srv-Sales-Orders.
        string fileroot = server + "-" + catalog + "-" + cube;
        string cubePath = ResolvePath(CubePath, fileroot + CubeExtension);
        string modelPath = ResolvePath(ModelPath, fileroot + ModelExtension);
        // With overwrite false, the method returns false if either file already exists, before the
        // server is contacted.
        if (!overwrite)
        {
            if (File.Exists(cubePath) || File.Exists(modelPath))
            {
                return false;
            }
        }
        MSCubeModelBuilder.CreateCubeFile(server, catalog, cube, cubePath);
        Model model = ModelBuilder.Create(Cube.Load(cubePath));
        model.Name = fileroot;
        model.Description = "Model created " + DateTime.Now + " from SQL Instance " + server + ", Catalog " + catalog + ", Cube " + cube + ".";
        model.Save(modelPath);
        return true;
    }

    [WebMethod]
    public void SetActiveModel(string model)
    {
        // Each setter changes the shared NLIConfig instance and persists it immediately with Save.
        NLIConfig config = NLIConfig.GetInstance();
        config.ActiveModel = model;
        config.Save();
    }

    [WebMethod]
    public string GetReportServerUrl()
    {
        return NLIConfig.GetInstance().ReportServer;
    }

    [WebMethod]
    public void SetReportServerUrl(string url)
    {
        NLIConfig config = NLIConfig.GetInstance();
        config.ReportServer = url;
        config.Save();
    }

    [WebMethod]
    public string GetReportServiceUrl()
    {
        return NLIConfig.GetInstance().ReportService;
    }

    [WebMethod]
    public void SetReportServiceUrl(string url)
    {
        NLIConfig config = NLIConfig.GetInstance();
        config.ReportService = url;
        config.Save();
    }

    [WebMethod]
    public System.Collections.Generic.List<ModelInfo> GetModelInfo()
    {
        // Loads every model file in the folder to read its name and description. IsActive holds
        // when the model's Name, not its file name, equals the configured ActiveModel.
        List<ModelInfo> results = new List<ModelInfo>();
        NLIConfig nli = NLIConfig.GetInstance();
        List<string> files = ListModels();
        foreach (string file in files)
        {
            Model model = GetModel(file);
            ModelInfo info = new ModelInfo();
            info.Name = model.Name;
            info.FileName = file;
            info.Description = model.Description;
            info.IsActive = model.Name.Equals(nli.ActiveModel);
            results.Add(info);
        }
        return results;
    }

    /// <summary>
    /// The attribute is created from doc because an XmlAttribute can only be appended to nodes of
    /// the document that created it.
    /// </summary>
    private void AddAttribute(XmlDocument doc, XmlNode node, string name, string value)
    {
        XmlAttribute attrib = doc.CreateAttribute(name);
        attrib.Value = value;
        node.Attributes.Append(attrib);
    }

}
