namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

/// <summary>
/// How repeated lines of one option combine (see EffectiveConfigParserBehaviorMap).
/// </summary>
public enum EffectiveConfigParserBehavior
{
    Flag,
    LastWins,
    Multi
}

/// <summary>
/// How a value is written into the managed file (see EffectiveConfigWriteSemantics).
/// </summary>
public enum EffectiveConfigWriteBehavior
{
    Flag,
    SingleValue,
    MultiValue,
    KeyOnlyOrValue,
    MultiKeyOnlyOrValue,
    InversePair
}

/// <summary>
/// Whether the UI shows one value or a list (see EffectiveConfigOptionKindMap).
/// </summary>
public enum EffectiveConfigFieldKind
{
    Single,
    Multi
}

/// <summary>
/// What a value is checked as. PathFile and PathDirectory are the same kinds as FilePath and
/// DirectoryPath, so a path policy is accepted with either name.
/// </summary>
public enum OptionValidationKind
{
    Path,
    FilePath,
    DirectoryPath,
    PathFile = FilePath,
    PathDirectory = DirectoryPath,
    KeyOnlyOrValue,
    InversePair,
    Complex,
    IpAddress
}
