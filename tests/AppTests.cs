/*
 * Runs the program end to end with standard output captured and one empty line as standard input.
 * It then checks the printed identity lines, readings and closing prompt against values worked out
 * from the simulated signal.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

// Runs App.Main as the program runs, against the stand-in in stubs/. Both tests are in this one
// class since they set one process-wide variable, DMM_SIGNAL.
public class AppTests
{
    private const string Done = "Done - Press Enter to Exit";

    /// <summary>
    /// Restores Console.Out and clears DMM_SIGNAL in finally, so a throwing Main neither leaves
    /// output captured nor leaks the signal into the other test.
    /// </summary>
    private static string Run(string signal)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Environment.SetEnvironmentVariable("DMM_SIGNAL", signal);
        Console.SetOut(output);
        Console.SetIn(new StringReader(Environment.NewLine));
        try
        {
            App.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
            Environment.SetEnvironmentVariable("DMM_SIGNAL", null);
        }
        return output.ToString();
    }

    // The number printed right after the label
    private static double Number(string output, string label)
    {
        // If the label is absent, the group is empty and double.Parse throws, so a missing line
        // fails the test rather than reading as zero.
        return double.Parse(Regex.Match(output, Regex.Escape(label) + @"(\S+) ").Groups[1].Value);
    }

    [Fact]
    public void MeasuresTheSignal()
    {
        // With ac=0.5, peak is sqrt(2)·0.5 ≈ 0.7071, so maxPeak ≈ 2.2071, minPeak ≈ 0.7929 and
        // pkTopk ≈ 1.4142, each checked within 1e-3.
        double dc = 1.5, ac = 0.5, hz = 60, peak = Math.Sqrt(2) * ac;
        string output = Run("dc=1.5 ac=0.5 hz=60");

        Assert.Contains("Driver Initialized", output);
        foreach (string line in new[] { "Revision:", "Vendor:", "Description:", "Model:", "FirmwareRev:" })
            Assert.Matches("(?m)^" + line + " +\\S", output);
        Assert.Equal(dc, Number(output, "10 PLC reading was: "), 1e-3);
        Assert.Equal(dc + peak, Number(output, "maxPeak = "), 1e-3);
        Assert.Equal(dc - peak, Number(output, "minPeak = "), 1e-3);
        Assert.Equal(2 * peak, Number(output, "pkTopk = "), 1e-3);
        Assert.Equal(ac, Number(output, "AC Volts measurement returned: "), 1e-3);
        Assert.Equal(hz, Number(output, "Frequency measurement returned: "), 1e-3);
        Assert.DoesNotContain("Read out", output);
        Assert.EndsWith(Done + Environment.NewLine, output);
    }

    [Fact]
    public void PrintsTheBadSignalAndCloses()
    {
        string output = Run("dc=abc");

        Assert.Contains("DMM_SIGNAL: the value of 'dc=abc' is not a number", output);
        Assert.DoesNotContain("Driver Initialized", output);
        Assert.EndsWith(Done + Environment.NewLine, output);
    }
}
