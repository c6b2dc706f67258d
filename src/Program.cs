using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using Agilent.Agilent34410.Interop;
using Ivi.Driver.Interop;

public class App
{
    [STAThread]
    public static void Main(string[] args)
    {
        // As always, we need an Interop Assembly for the 34410 Driver, and we also need
        // to add the IviDriver.Interop assembly.  The way to do this is to use Add Reference from the Project
        // Menu and add the COM assemblies for each driver.  This is in fact what the Interop assembly is.
        Agilent34410 the34410 = new Agilent34410Class();

        try
        {
            //Initialize the driver.  See driver help topic "Initialize" for additional information
            String optionString = "Cache=true, InterchangeCheck=false, " + 
                                  "QueryInstrStatus=true, RangeCheck=true, RecordCoercions=false, "+
                                  "Simulate=true";
            // The address is only used when Simulate is false in the option string.
            the34410.Initialize("TCPIP0::dmm1.example::inst0::INSTR",
                                false, false, optionString);
            Console.WriteLine("  Driver Initialized");

            //Display the version of the driver being used.  This information is available from
            //either the driver itself or the IVI Identity Interface.
            String rev = the34410.Identity.Revision;
            Console.WriteLine("Revision:    {0}", rev);
            String ven = the34410.Identity.Vendor;
            Console.WriteLine("Vendor:      {0}", ven);
            String desc = the34410.Identity.Description;
            Console.WriteLine("Description: {0}", desc);
            String model = the34410.Identity.InstrumentModel;
            Console.WriteLine("Model:       {0}", model);
            String fmwRev = the34410.Identity.InstrumentFirmwareRevision;
            Console.WriteLine("FirmwareRev: {0}\n", fmwRev);

            //Configure the DCV measurement 
            the34410.Voltage.DCVoltage.Configure(10, Agilent34410ResolutionEnum.Agilent34410ResolutionEnumDef);
            the34410.Voltage.DCVoltage.AutoZero = Agilent34410AutoZeroEnum.Agilent34410AutoZeroEnumOnce;
            // The short aperture trades resolution for speed so the 200 µs sample interval below
            // can be met.
            the34410.Voltage.DCVoltage.Aperture = 100e-6; //A generic setting is 1PLC = 1/60 = ~16.66e-3

            //Configure the external trigger Measurement sequence
            the34410.Trigger.TriggerSource = Agilent34410TriggerSourceEnum.Agilent34410TriggerSourceEnumExt;
            // One trigger starts the whole timer-paced burst of SampleCount samples.
            the34410.Trigger.TriggerCount = 1; //Trigger count is defined as the number of trigger inputs that will be accepted by the 34410a before it returns to the 'idle' state.
            the34410.Trigger.TriggerDelay = 0; //No delay between the trigger and the first sample
            the34410.Trigger.SampleCount = 1000;
            // A 200e-6 s interval with a 100e-6 s aperture leaves 100e-6 s for the meter's overhead
            // between samples. 1000 samples span about 0.2 s after a single trigger.
            the34410.Trigger.SampleInterval = 200e-6;
            the34410.Trigger.SampleSource = Agilent34410SampleSourceEnum.Agilent34410SampleSourceEnumTimer;

            // set the data format for higher speed transfers you may choose Dat32 vs. the default Ascii
            the34410.DataFormat.DataFormat = Agilent34410DataFormatEnum.Agilent34410DataFormatEnumDat32;

            // Initiate the readings.  When triggering externally, the reading will not be
            // taken until the External Trigger is received
            the34410.Measurement.Initiate();

            //The Driver returns a reading only if the DMM has been triggered or a failure to timeout exception
            //Read out 1000 readings in 100 reading increments
            int readCnt = 0; // initialize readCnt
            ArrayList readingArray = new ArrayList(); // initialize array to keep readings in
            // Outside simulation the block loop only runs on real hardware; in simulation, polling
            // the reading count for 100 samples would time out, so the block transfer and the
            // printing of the first and last readings are skipped.
            if (!the34410.DriverOperation.Simulate) //this keeps the simulate mode from timing out
            {
                // Ten blocks of 100 must add up to the SampleCount of 1000 set above. With fewer
                // samples the last poll would time out, and readingArray[999] assumes exactly
                // 1000.
                for (int i = 0; i < 10; i++) // 10 loops of 100 readings = 1000 readings total
                {
                    // Poll every 10 ms for up to 2 s. If the external trigger never arrives, or fewer
                    // than 100 samples reach memory, the timeout below is printed by the catch.
                    DateTime deadline = DateTime.UtcNow.AddSeconds(2);
                    do
                    {
                        if (DateTime.UtcNow > deadline)
                            throw new TimeoutException("Timed out waiting for 100 readings; no external trigger?");
                        System.Threading.Thread.Sleep(10);
                        readCnt = the34410.Measurement.get_ReadingCount(Agilent34410MemoryTypeEnum.Agilent34410MemoryTypeEnumReading);
                    }
                    while (readCnt < 100); // Wait until at least 100 readings are in memory
                    // Read 100 values from the instrument
                    double[] values = the34410.Measurement.RemoveReadings(100);
                    readingArray.AddRange(values); // Append readings to the array
                    // Each pass polls fresh, so the reset only matters if the loop body is reused.
                    // RemoveReadings takes the values out of memory, so the next count starts from
                    // what remains.
                    readCnt = 0;
                }
                Console.WriteLine("Read out: {0} readings", readingArray.Count);
                Console.WriteLine("First reading of 1000 taken was: {0} V", readingArray[0]);
                Console.WriteLine("Last reading of 1000 taken was: {0} V", readingArray[999]);
            }

            //Take a Single DCV Reading.  
            //In this case we are taking the fetch without triggering the DMM first.  The fetch
            //will timeout unless immediately after the Fetch we then trigger the DMM.  See the 
            //help topic for fetch for a more in depth example.
            the34410.Voltage.DCVoltage.Configure(10, Agilent34410ResolutionEnum.Agilent34410ResolutionEnumDef);
            // Setting NPLC after Configure overrides the 100e-6 aperture left over from the burst.
            the34410.Voltage.DCVoltage.NPLC = 10;
            the34410.Voltage.DCVoltage.PeakState = true;
            // The trigger settings from the burst, including SampleCount of 1000, are not reset
            // here. readings[0] is only the first of whatever Fetch returns.
            the34410.Measurement.Initiate();
            // The timeout is set before Fetch so that Fetch fails after 2 s instead of waiting for
            // a trigger that never arrives. The external trigger source is still in effect here.
            the34410.System.TimeoutMilliseconds = 2000; //wait up to 2 seconds for reading
            double[] readings = the34410.Measurement.Fetch();
            Console.WriteLine("\n10 PLC reading was: {0} V", readings[0]);
            // Get peak voltage if configured;
            double maxPeak = the34410.Voltage.DCVoltage.MaxPeak;
            double minPeak = the34410.Voltage.DCVoltage.MinPeak;
            double pkTopk = the34410.Voltage.DCVoltage.PeakToPeak;
            Console.WriteLine("maxPeak = " + maxPeak + " V; minPeak = " + minPeak + " V; pkTopk = " + pkTopk + " V");

            //Take an AC Volt measurement.
            double reading = the34410.Voltage.ACVoltage.Measure(-1, Agilent34410ResolutionEnum.Agilent34410ResolutionEnumDef);
            Console.WriteLine("\nAn AC Volts measurement returned: {0} VAC", reading);

            //Take a Frequency Measurement
            double reading2 = the34410.Frequency.Measure(-1, Agilent34410ResolutionEnum.Agilent34410ResolutionEnumDef);
            Console.WriteLine("\nFrequency measurement returned: {0} Hz", reading2);
        }
        catch (Exception Ex)
        {
            // Any driver error after Initialize lands here, and Close below still runs. A failure
            // in Initialize also reaches Close on an uninitialized session.
            Console.WriteLine(Ex.Message);
        }

        //Close the Driver Instance
        the34410.Close();
        Console.WriteLine("Done - Press Enter to Exit");
        Console.ReadLine();
    }
}
