/*
 * Immutable progress snapshot holding a current value within a minimum and maximum range, handed
 * to progress callbacks.
 */
namespace Starter.Core.Models;

public readonly struct ProgressInfo
{
    public double Maximum { get; }

    public double Minimum { get; }

    public double Value { get; }

    public ProgressInfo(double value, double minimum, double maximum)
    {
        Value = value;
        Minimum = minimum;
        Maximum = maximum;
    }
}
