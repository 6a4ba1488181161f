/*
 * Carries the outcome of a config validation run, with exit code and captured output text.
 */
namespace DnsmasqWebUI.Infrastructure.Services.Dnsmasq.Validation.Abstractions;

public record ConfigValidationResult(
	bool Success,
	bool Attempted,
	int ExitCode,
	string? StdOut,
	string? StdErr,
	string? UserMessage);
