/*
 * Names the layouts a JSON object can be rendered in as HTML.
 */
namespace Common.Support.Extensions
{
    public enum HTMLLayout
    {
        ListVertically_Block
    }
}
