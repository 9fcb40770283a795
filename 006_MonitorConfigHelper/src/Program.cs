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
            try
            {
                // Only FormatException is caught, so a missing argument or a number outside the
                // int range still throws out of Main instead of returning -1.
                int axisRotationValue = int.Parse(args[0]);
                // A false return maps to exit code -2.
                if (!MRegistry.SetLocalMachineRegistryValue(MOTIONSERVICE_REGPATH, AXISROTATION_REGVALUE, axisRotationValue))
                {
                    return -2;
                }
                
            }
            catch (FormatException)
            {
                Console.WriteLine("Unable to parse '" + args[0] + "'");
                return -1;
            }

            return 0;
        }
    }
}
