/*
 * Holds a compilation outcome: a success flag, the assembly bytes, and separate error and warning
 * lists, all empty by default.
 */
namespace Cyriren.Mdm.Compiler;

public record CodeCompilationResult
{
    public bool Success { get; init; } = false;
    public byte[] Assembly { get; init; } = [];
    public IReadOnlyList<CodeCompilationMessage> Errors { get; init; } = [];
    public IReadOnlyList<CodeCompilationMessage> Warnings { get; init; } = [];
}
