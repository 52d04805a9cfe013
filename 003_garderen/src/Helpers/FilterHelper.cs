/*
 * Enumerates filter kinds and the parameter kinds used to specify them.
 */
namespace garderen.Helpers
{
    public enum FilterParameterType
    {
        Q,
        BW,
        S
    }

    public enum FilterType
    {
        Lpf, Hpf, BpfConstantSkirt, BpfConstantPeak, Notch, Apf, PeakingEq, LowShelf, HighShelf
    }
}
