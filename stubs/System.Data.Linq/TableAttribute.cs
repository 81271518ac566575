// Stand-in for LINQ to SQL's mapping attribute (System.Data.Linq.Mapping): names a model's table.
namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
