using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Fenrerix.Server.Data;

/// <summary>
/// Stores a DateTimeOffset as one integer: UTC time in units of 0.1 ms, shifted left 11 bits, with the offset in minutes
/// in the low bits. Unlike EF's DateTimeOffsetToBinaryConverter, which encodes the local clock time, integers of
/// values with different offsets compare and sort by the instant.
/// </summary>
public class DateTimeOffsetToUtcBinaryConverter() : ValueConverter<DateTimeOffset, long>(
    v => ((v.UtcTicks / 1000) << 11) | ((long)v.Offset.TotalMinutes & 0x7FF),
    v => new DateTimeOffset((v >> 11) * 1000 + ((v << 53) >> 53) * TimeSpan.TicksPerMinute, TimeSpan.FromMinutes((v << 53) >> 53)));
