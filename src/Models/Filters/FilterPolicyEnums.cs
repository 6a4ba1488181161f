/*
 * Declares filter-policy enums: five categories, three source kinds including Unknown, and three
 * split-DNS modes.
 */
namespace DnsmasqWebUI.Models.Filters;

public enum FilterPolicyCategory
{
    Blocking,
    SplitDns,
    Safety,
    ResponseShaping,
    SetTargeting
}

public enum FilterPolicySourceKind
{
    Managed,
    Included,
    Unknown
}

public enum SplitDnsRuleMode
{
    Forward,
    Reverse,
    LocalOnly
}
