/*
 * Pairs instruction text with a value of the chosen enum type.
 */
namespace Fenrerix.Domain;

public class Instruction<T> : InstructionBase where T : Enum
{
    public T Enum { get; set; } = default!;
}

public class InstructionBase
{
    public string Text { get; set; } = null!;
}
