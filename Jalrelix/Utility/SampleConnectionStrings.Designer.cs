namespace Jalrelix.Utility
{
    public class SampleConnectionStrings
    {
        public const string NWinds = @"Data Source=localhost;Initial Catalog=Northwind;User ID=sa;Password=<password>;";
        public const string FoodMartAS = @"Provider=MSOLAP.3;Data Source=localhost;Catalog=FoodMart 2000";
        public const string FoodMartMondrian = @"Data Source=http://olap.example/mondrian-embedded/xmla;Catalog=FoodMart";
        public const string FoodMart = @"Provider=MSOLAP.3;Data Source=localhost;Catalog=FoodMart 2000";
    }
}
