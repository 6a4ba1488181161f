using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

public sealed record OptionValidationSemantics
{
	/// <summary>
	/// Defaults: Error severity, empty values allowed, no path policy.
	/// </summary>
	public OptionValidationSemantics(
		OptionValidationKind kind,
		FieldIssueSeverity severity = FieldIssueSeverity.Error,
		bool allowEmpty = true,
		PathExistencePolicy? pathPolicy = null)
	{
		// A path policy throws unless the kind is Path, FilePath or DirectoryPath, so non-path
		// options never carry one.
		if (pathPolicy.HasValue && kind is not (
			OptionValidationKind.Path or
			OptionValidationKind.FilePath or
			OptionValidationKind.DirectoryPath))
		{
			throw new ArgumentException(
				"PathPolicy can only be used with path validation kinds.",
				nameof(pathPolicy));
		}

		Kind = kind;
		Severity = severity;
		AllowEmpty = allowEmpty;
		PathPolicy = pathPolicy;
	}

	public OptionValidationKind Kind { get; }
	public FieldIssueSeverity Severity { get; }
	public bool AllowEmpty { get; }
	public PathExistencePolicy? PathPolicy { get; }
}
