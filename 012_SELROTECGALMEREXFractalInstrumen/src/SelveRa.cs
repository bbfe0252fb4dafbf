using AN.Drivers.SelveRa.Info;
using System;

namespace SELROTEC.GALMEREX.Fractal.Instruments
{
    static class SelveRa
    {
        /// <summary>
        /// Returns the SelveRa folder under the user's roaming application data and creates it
        /// when it is missing. The driver uses it as its data location. CreateDirectory does no
        /// harm if another process creates it first.
        /// </summary>
        public static string EnsureDataFolder()
        {
            var solution = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var folder = System.IO.Path.Combine(solution, "SelveRa");
            if (!System.IO.Directory.Exists(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            return folder;
        }
    }
}
