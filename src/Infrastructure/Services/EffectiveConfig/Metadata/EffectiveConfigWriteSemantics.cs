/*
 * Chooses the write behavior for any option name. A behavior configured in
 * EffectiveConfigSpecialOptionSemantics is used first, and otherwise the option's parser behavior
 * is mapped to Flag, MultiValue or SingleValue.
 */
namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

public static class EffectiveConfigWriteSemantics
{
    public static EffectiveConfigWriteBehavior GetBehavior(string optionName)
    {
        if (EffectiveConfigSpecialOptionSemantics.GetWriteBehavior(optionName) is { } configured)
        {
            return configured;
        }

        // Any parser behavior other than Flag or Multi, such as LastWins, falls back to
        // SingleValue.
        return EffectiveConfigParserBehaviorMap.GetBehavior(optionName) switch
        {
            EffectiveConfigParserBehavior.Flag => EffectiveConfigWriteBehavior.Flag,
            EffectiveConfigParserBehavior.Multi => EffectiveConfigWriteBehavior.MultiValue,
            _ => EffectiveConfigWriteBehavior.SingleValue,
        };
    }

    public static (string PositiveKey, string NegativeKey)? GetInversePairKeys(string optionName) =>
        EffectiveConfigSpecialOptionSemantics.GetInversePairKeys(optionName);
}
