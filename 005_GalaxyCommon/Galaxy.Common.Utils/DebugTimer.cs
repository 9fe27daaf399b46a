/*
 * Measures the milliseconds between Timer_Start and Timer_Stop calls and keeps a two-level rolling
 * average. Every SampleFrames stops fill TaskTimes and add one average to TaskAverages. Every
 * SampleFrames such averages produce TaskAverageFinal and the text that ToString returns. With
 * sampleFrames 60, the display first changes after 3,600 stops.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Galaxy.Common.Utils;

namespace Galaxy.Common.Utils;
/// <summary>
///     Utility class to simplify how long a process takes to complete
/// </summary>
public class DebugTimer
{
    private string DisplayString;

    private readonly double TimeStampClockPeriod;

    private int Pos_TaskAverage;

    private int Pos_TaskTime;

    private readonly int SampleFrames;

    private readonly double[] TaskAverages;

    private readonly double[] TaskTimes;

    private double tim_end;

    private double tim_start;

    public double TaskAverageFinal { get; set; }

    public DebugTimer(int sampleFrames)
    {
        SampleFrames = sampleFrames;
        TaskTimes = new double[SampleFrames];
        TaskAverages = new double[SampleFrames];
        Pos_TaskTime = 0;

        Pos_TaskAverage = 0;
        // Seconds per Stopwatch tick, which GetTimeStampMS scales to milliseconds.
        TimeStampClockPeriod = 1.0 / Stopwatch.Frequency;

        DisplayString = "- ms";
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private double GetTimeStampMS()
    {
        return Stopwatch.GetTimestamp() * TimeStampClockPeriod * 1000.0;
    }

    public void Timer_Start()
    {
        tim_start = GetTimeStampMS();
    }

    public void Timer_Stop()
    {
        tim_end = GetTimeStampMS();

        TaskTimes[Pos_TaskTime] = tim_end - tim_start;
        Pos_TaskTime++;

        if (Pos_TaskTime >= SampleFrames)
        {
            Pos_TaskTime = 0;
            CalculateAverage();
        }
    }

    private void CalculateAverage()
    {
        double dblTot = 0;
        foreach (var t in TaskTimes) dblTot += t;

        // Each average covers a full buffer, because it is only computed when the buffer wraps.
        TaskAverages[Pos_TaskAverage] = dblTot / SampleFrames;
        Pos_TaskAverage++;
        if (Pos_TaskAverage >= SampleFrames)
        {
            Pos_TaskAverage = 0;
            CalculateAverage_Final();
        }
    }

    private void CalculateAverage_Final()
    {
        double dblTot = 0;
        foreach (var d in TaskAverages)
            dblTot += d;

        TaskAverageFinal = dblTot / SampleFrames;

        // A non-positive final average shows "- ms" instead of a number.
        if (TaskAverageFinal > 0)
            DisplayString = TaskAverageFinal.ToString("#,##0.00000") + " ms";
        else
            DisplayString = "- ms";
    }

    public override string ToString()
    {
        return DisplayString;
    }
}
