/*
 * Pairs a value of an enum type with a text for that value.
 */
using System;

namespace Fenrerix.Models;

public interface IInstructionModel<T> where T : Enum
{
    T Enum { get; set; }
    string Text { get; set; }
}
