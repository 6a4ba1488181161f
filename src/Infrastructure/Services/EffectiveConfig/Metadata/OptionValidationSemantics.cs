/*
 * Holds validation settings for one option, fixed at construction. The constructor throws
 * ArgumentException when a path policy comes with a non-path kind, so a set PathPolicy implies a
 * Path, FilePath or DirectoryPath kind.
 */
using DnsmasqWebUI.Models.Dnsmasq.EffectiveConfig;

namespace DnsmasqWebUI.Infrastructure.Services.EffectiveConfig.Metadata;

public sealed record OptionValidationSemantics
{
	/// <summary>
	/// Left at their defaults, the optional arguments give an Error-severity check that accepts
	/// empty values, has no path policy and runs on write.
	/// </summary>
	public OptionValidationSemantics(
		OptionValidationKind Kind,
		FieldIssueSeverity Severity = FieldIssueSeverity.Error,
		bool AllowEmpty = true,
		PathExistencePolicy? PathPolicy = null,
		bool ValidateForWrite = true)
	{
		if (PathPolicy.HasValue && Kind is not (
			OptionValidationKind.Path or
			OptionValidationKind.FilePath or
			OptionValidationKind.DirectoryPath))
		{
			throw new ArgumentException(
				"PathPolicy can only be used with path validation kinds.",
				nameof(PathPolicy));
		}

		this.Kind = Kind;
		this.Severity = Severity;
		this.AllowEmpty = AllowEmpty;
		this.PathPolicy = PathPolicy;
		this.ValidateForWrite = ValidateForWrite;
	}

	public OptionValidationKind Kind { get; }
	public FieldIssueSeverity Severity { get; }
	public bool AllowEmpty { get; }
	public PathExistencePolicy? PathPolicy { get; }
	/// <summary>
	/// False leaves the value unchecked when the managed file is written.
	/// </summary>
	public bool ValidateForWrite { get; }
}
