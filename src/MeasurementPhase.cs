/*
 * Lists the measurement phases: initialization, running, stopped and ended.
 */
namespace Vector.CANalyzer.MOST.FBlockMonitor
{
    public enum MeasurementPhase
    {
        Init,
        Running,
        Stop,
        End
    }
}
