/*
 * Three path checks: none, the path must exist, or its parent must.
 */
namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

public enum PathExistencePolicy
{
    None,
    MustExist,
    ParentMustExist
}
