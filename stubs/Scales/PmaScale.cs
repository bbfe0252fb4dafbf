// Stand-in controls for the simulated PMA scale inside the scal_cli stand-in (stubs/Scales/scal_cli.c,
// built as libscal_cli.dll.so): the PMA7500 plug-in talks to the same library through Scale_open,
// Scale_command and Scale_close, so what is set here is what the plug-in reads.
using System.Runtime.InteropServices;

namespace Stubs.Scales
{
    public static class PmaScale
    {
        [DllImport("scal_cli.dll")] private static extern void Scale_sim_reset(string port);
        [DllImport("scal_cli.dll")] private static extern void Scale_sim_set_load(double grams);
        [DllImport("scal_cli.dll")] private static extern void Scale_sim_set_unit(string unit);
        [DllImport("scal_cli.dll")] private static extern void Scale_sim_set_power(int on);
        [DllImport("scal_cli.dll")] private static extern double Scale_sim_tare();
        [DllImport("scal_cli.dll")] private static extern double Scale_sim_target();
        [DllImport("scal_cli.dll")] private static extern int Scale_sim_open();

        /// <summary>Puts the scale, switched on and empty, on the given port (COM1..COM8).</summary>
        public static void Reset(string port) => Scale_sim_reset(port);

        /// <summary>Grams on the pan; below zero the scale reports an underflow.</summary>
        public static double Load { set => Scale_sim_set_load(value); }

        /// <summary>Display unit of the weight reply: "g" or "kg".</summary>
        public static string Unit { set => Scale_sim_set_unit(value); }

        /// <summary>A scale switched off does not answer.</summary>
        public static bool PoweredOn { set => Scale_sim_set_power(value ? 1 : 0); }

        /// <summary>Grams tared by the last T;S.</summary>
        public static double Tare => Scale_sim_tare();

        /// <summary>The target of the last TP;W, in the display unit.</summary>
        public static double Target => Scale_sim_target();

        /// <summary>True while a client holds the scale open.</summary>
        public static bool Open => Scale_sim_open() != 0;
    }
}
