using ProtoBuf;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The raw XML of one cookbook element (Content); Factory.Create builds the object from it.
	/// </summary>
	[ProtoContract]
	public class Recipe : Base
	{
		[ProtoMember(1)]
		public string Content { get; set; }
	}
}
