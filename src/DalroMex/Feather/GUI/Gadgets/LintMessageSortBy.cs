/*
 * Six sort orders: code, message or resource, each ascending or descending.
 */
namespace DalroMex.Feather.GUI.Gadgets;

public enum LintMessageSortBy
{
    Code,
    CodeDescending,
    Message,
    MessageDescending,
    Resource,
    ResourceDescending
}
