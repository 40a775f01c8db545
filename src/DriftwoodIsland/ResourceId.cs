/// <summary>
/// Resource ID's are defined here and must match ResourceData XML from "resources.xml"
/// </summary>
namespace DriftwoodIsland
{
    /// <summary>
    /// String ids for the resources; each constant must match an id in the resource data.
    /// </summary>
    public sealed class ResourceId
    {
        public const string GEM = "resource_gem";
        public const string FOOD = "resource_food";
        public const string WOOD = "resource_wood";
        public const string STONE = "resource_stone";
        public const string ROPE = "resource_rope";
        public const string METAL = "resource_metal";
        public const string COAL = "resource_coal";
        public const string ESSENCE = "resource_essence";
    }
}
