/*
 * Declares a StatView subtype that adds no members of its own.
 */
namespace DriftwoodIsland
{
	public class CostTitleStatView : StatView
	{
	}
}
