/*
 * Three choices for adding a found geotag; the default value is Prompt.
 */
namespace Diarium
{
    public enum AddFoundGeotag
    {
        Prompt,
        Yes,
        No
    }
}
