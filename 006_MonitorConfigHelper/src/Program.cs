/*
 * Writes the integer from the first command-line argument to the AxisRotation registry value and
 * reports the outcome as the exit code.
 */
using System;
using telneno;

namespace MonitorConfigHelper
{
    class Program
    {
        private const string MOTIONSERVICE_REGPATH = @"SOFTWARE\TELNENO\MotionService";
        private const string AXISROTATION_REGVALUE = "AxisRotation";

        static int Main(string[] args)
        {
            // Other exception types are not caught.
            try
            {
                // A missing argument, text or a number outside the int range returns -1.
                int axisRotationValue = int.Parse(args[0]);
                if (!MRegistry.SetLocalMachineRegistryValue(MOTIONSERVICE_REGPATH, AXISROTATION_REGVALUE, axisRotationValue))
                {
                    // The argument parsed, but the registry write returned false.
                    return -2;
                }
                
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                // The length check stops this message throwing again when no argument exists.
                Console.WriteLine("Unable to parse '" + (args.Length > 0 ? args[0] : "") + "'");
                return -1;
            }

            return 0;
        }
    }
}
