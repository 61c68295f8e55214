/*
 * Times a named stretch of code. Constructing a Timer starts a stopwatch. Disposing it stops the
 * stopwatch, wraps the elapsed milliseconds in a ProfileResult and passes that to the StopTimer
 * callback given at construction, so a using block times its own body.
 */
using System;
using System.Runtime.CompilerServices;
using MicroLibrary;

namespace Akytos.Analysis;

public struct ProfileResult
{
    internal ProfileResult(string name, float time)
    {
        this.Name = name;
        this.Time = time;
    }
    public string Name { get; }
    public float Time { get; }

    public override string ToString()
    {
        // Rounds to three decimals, so a Time of 1.23456 prints as "Name: 1.235ms".
        return $"{Name}: {Time:0.000}ms";
    }

    public static implicit operator string(ProfileResult result)
    {
        return result.ToString();
    }
}

public delegate void StopTimer(ProfileResult result);

public class Timer : IDisposable
{
    private readonly string name;
    private readonly StopTimer onStopTimer;
    private readonly MicroStopwatch stopwatch = new MicroStopwatch();
    public Timer(string name, StopTimer onStopTimer)
    {
        this.name = name;
        this.onStopTimer = onStopTimer;
        stopwatch.Start();
    }

    public void Dispose()
    {
        onStopTimer(Stop());
    }

    private ProfileResult Stop()
    {
        stopwatch.Stop();
        // Dividing by 1000 turns microseconds into milliseconds, so 2500 becomes 2.5.
        float time = stopwatch.ElapsedMicroseconds / 1000f;
        return new ProfileResult(name, time);
    }
}
