// Stand-in for the meter's driver and the meter. No instrument is dialled: the meter is simulated,
// and its input signal is set by the DMM_SIGNAL environment variable, e.g. "dc=1.5 ac=0.5 hz=60".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ivi.Driver.Interop;

namespace Agilent.Agilent34410.Interop
{
    /// <summary>
    /// Simulates the meter in software: Initialize loads the DMM_SIGNAL settings into one shared
    /// Input, and the voltage, frequency and measurement parts advance its clock as they wait on or
    /// watch it. Each reading therefore depends on the calls made before it since Initialize.
    /// </summary>
    public enum Agilent34410ResolutionEnum { Agilent34410ResolutionEnumDef }
    public enum Agilent34410AutoZeroEnum { Agilent34410AutoZeroEnumOnce }
    public enum Agilent34410TriggerSourceEnum { Agilent34410TriggerSourceEnumExt }
    public enum Agilent34410SampleSourceEnum { Agilent34410SampleSourceEnumTimer }
    public enum Agilent34410DataFormatEnum { Agilent34410DataFormatEnumDat32 }
    public enum Agilent34410MemoryTypeEnum { Agilent34410MemoryTypeEnumReading }

    public interface Agilent34410
    {
        void Initialize(string resourceName, bool idQuery, bool reset, string optionString);
        void Close();
        IdentityPart Identity { get; }
        DriverOperationPart DriverOperation { get; }
        VoltagePart Voltage { get; }
        TriggerPart Trigger { get; }
        DataFormatPart DataFormat { get; }
        MeasurementPart Measurement { get; }
        SystemPart System { get; }
        FrequencyPart Frequency { get; }
    }

    public class Agilent34410Class : Agilent34410
    {
        private readonly Input input = new Input();

        public Agilent34410Class()
        {
            Voltage = new VoltagePart(input);
            Measurement = new MeasurementPart(input, Trigger, Voltage.DCVoltage);
            Frequency = new FrequencyPart(input);
        }

        public IdentityPart Identity { get; } = new IdentityPart();
        public DriverOperationPart DriverOperation { get; } = new DriverOperationPart();
        public VoltagePart Voltage { get; }
        public TriggerPart Trigger { get; } = new TriggerPart();
        public DataFormatPart DataFormat { get; } = new DataFormatPart();
        public MeasurementPart Measurement { get; }
        public SystemPart System { get; } = new SystemPart();
        public FrequencyPart Frequency { get; }

        /// <summary>
        /// The IVI driver opens the instrument at resourceName and, on request, queries its
        /// identity and resets it. This stub ignores resourceName, idQuery and reset, and only
        /// loads the simulated signal and reads the Simulate option.
        /// </summary>
        public void Initialize(string resourceName, bool idQuery, bool reset, string optionString)
        {
            input.Connect(Environment.GetEnvironmentVariable("DMM_SIGNAL"));
            DriverOperation.Simulate = optionString.Split(',').Any(option =>
                option.Trim().Equals("Simulate=true", StringComparison.OrdinalIgnoreCase));
        }

        // No instrument is dialled, so there is nothing to release
        public void Close()
        {
        }
    }

    // The meter's input, v(t) = dc + sqrt(2)·ac·sin(2π·hz·t), seen every Step seconds on the
    // meter's own clock
    internal class Input
    {
        public const double Step = 10e-6;
        private double dc, ac, hz;
        private long clock; // in steps since Initialize

        public void Connect(string signal)
        {
            string[] keys = { "dc", "ac", "hz" };
            double[] values = new double[keys.Length];
            foreach (string part in (signal ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = part.Split('=', 2);
                int key = Array.IndexOf(keys, pair[0]);
                if (key < 0)
                    throw new ArgumentException("DMM_SIGNAL: unknown key '" + pair[0] + "' (use dc, ac, hz)");
                if (pair.Length < 2 || !double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[key]))
                    throw new ArgumentException("DMM_SIGNAL: the value of '" + part + "' is not a number");
            }
            dc = values[0];
            ac = values[1];
            hz = values[2];
            clock = 0;
        }

        // Lets the clock run for the given time
        public void Wait(double seconds)
        {
            clock += Math.Max(0, (long)Math.Round(seconds / Step));
        }

        // Lets the clock run for the given time and returns what the meter saw during it
        public double[] Watch(double seconds)
        {
            double[] v = new double[(long)Math.Round(seconds / Step)];
            for (int i = 0; i < v.Length; i++, clock++)
                v[i] = dc + Math.Sqrt(2) * ac * Math.Sin(2 * Math.PI * hz * clock * Step);
            return v;
        }
    }

    public class VoltagePart
    {
        internal VoltagePart(Input input)
        {
            ACVoltage = new ACVoltagePart(input);
        }

        public DCVoltagePart DCVoltage { get; } = new DCVoltagePart();
        public ACVoltagePart ACVoltage { get; }
    }

    public class DCVoltagePart
    {
        internal double Integration = 1 / 60.0; // seconds; 1 PLC until Aperture or NPLC is set

        // The stand-in does no ranging, so there is nothing to set
        public void Configure(double range, Agilent34410ResolutionEnum resolution)
        {
        }

        public double Aperture { set { Integration = value; } }
        public double NPLC { set { Integration = value / 60; } }
        public Agilent34410AutoZeroEnum AutoZero { get; set; }
        public bool PeakState { get; set; }
        public double MaxPeak { get; internal set; }
        public double MinPeak { get; internal set; }
        public double PeakToPeak => MaxPeak - MinPeak;
    }

    public class ACVoltagePart
    {
        private readonly Input input;

        internal ACVoltagePart(Input input)
        {
            this.input = input;
        }

        // True RMS of the signal less its mean, over a 1 s gate
        public double Measure(double range, Agilent34410ResolutionEnum resolution)
        {
            double[] v = input.Watch(1);
            double mean = v.Average();
            return Math.Sqrt(v.Average(x => (x - mean) * (x - mean)));
        }
    }

    public class FrequencyPart
    {
        private readonly Input input;

        internal FrequencyPart(Input input)
        {
            this.input = input;
        }

        // Whole periods between the first and the last rising crossing through the mean, over a 1 s gate
        public double Measure(double range, Agilent34410ResolutionEnum resolution)
        {
            double[] v = input.Watch(1);
            double mean = v.Average(), first = 0, last = 0;
            int periods = -1;
            for (int i = 1; i < v.Length; i++)
            {
                if (v[i - 1] < mean && v[i] >= mean)
                {
                    last = i - 1 + (mean - v[i - 1]) / (v[i] - v[i - 1]);
                    if (++periods == 0)
                        first = last;
                }
            }
            return periods > 0 ? periods / ((last - first) * Input.Step) : 0;
        }
    }

    public class TriggerPart
    {
        public Agilent34410TriggerSourceEnum TriggerSource { get; set; }
        public int TriggerCount { get; set; } = 1;
        public double TriggerDelay { get; set; }
        public int SampleCount { get; set; } = 1;
        public double SampleInterval { get; set; }
        public Agilent34410SampleSourceEnum SampleSource { get; set; }
    }

    public class DataFormatPart
    {
        public Agilent34410DataFormatEnum DataFormat { get; set; }
    }

    public class SystemPart
    {
        public int TimeoutMilliseconds { get; set; }
    }

    public class MeasurementPart
    {
        private readonly Input input;
        private readonly TriggerPart trigger;
        private readonly DCVoltagePart dc;
        private readonly List<double> memory = new List<double>();
        private int taken; // readings taken by the last Initiate

        internal MeasurementPart(Input input, TriggerPart trigger, DCVoltagePart dc)
        {
            this.input = input;
            this.trigger = trigger;
            this.dc = dc;
        }

        // There is no trigger line here, so the trigger counts as arrived at once
        public void Initiate()
        {
            memory.Clear();
            dc.MaxPeak = double.NegativeInfinity;
            dc.MinPeak = double.PositiveInfinity;
            input.Wait(trigger.TriggerDelay);
            for (int i = 0; i < trigger.SampleCount; i++)
            {
                if (i > 0)
                    input.Wait(trigger.SampleInterval - dc.Integration);
                double[] v = input.Watch(dc.Integration);
                memory.Add(v.Average());
                if (dc.PeakState)
                {
                    dc.MaxPeak = Math.Max(dc.MaxPeak, v.Max());
                    dc.MinPeak = Math.Min(dc.MinPeak, v.Min());
                }
            }
            taken = memory.Count;
        }

        public int get_ReadingCount(Agilent34410MemoryTypeEnum memoryType)
        {
            return memory.Count;
        }

        public double[] RemoveReadings(int count)
        {
            if (memory.Count < count)
                throw new InvalidOperationException("RemoveReadings: " + count + " asked, " + memory.Count + " in memory");
            double[] readings = memory.GetRange(0, count).ToArray();
            memory.RemoveRange(0, count);
            return readings;
        }

        public double[] Fetch()
        {
            if (taken == 0)
                throw new InvalidOperationException("Fetch: no readings taken; Initiate first");
            return memory.ToArray();
        }
    }
}
