/// <summary>
/// Summary of one model file, filled in by ConfigService.GetModelInfo.
/// </summary>
public class ModelInfo
{
    public string Name;
    public string Description;
    public string FileName;
    public bool IsActive;
    
    public ModelInfo()
    {
    }
}
