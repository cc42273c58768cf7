/*
 * Describes one compiler diagnostic: its code, optional text, and the start and end of its source
 * span.
 */
namespace Cyriren.Mdm.Compiler;

public record CodeCompilationMessage
{
    public required string Code { get; init; }
    public string? Description { get; init; }
    public int StartLine { get; init; }
    public int StartLinePosition { get; init; }
    public int EndLine { get; init; }
    public int EndLinePosition { get; init; }
}
