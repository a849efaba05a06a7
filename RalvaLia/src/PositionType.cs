/*
 * Side of a position; PaperFill counts Short positions against account value.
 */
namespace RalvaLia
{
	public enum PositionType
	{
		Long,
		Short
	}
}
