/*
 * Plain data holder pairing an AttributeTarget with an AttributeContext.
 */
namespace Kraken.Data
{
	public class AttributeQueryParams
	{
		public AttributeTarget target;

		public AttributeContext context;
	}
}
