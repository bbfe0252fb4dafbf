using System;

namespace AN.Drivers.SelveRa.Info
{
    public static class SelveRaStatusExtendedFactory
    {
        public static ISelveRaStatusExtended GetStatusExtended(string status)
        {
            // Null and empty are treated alike, so callers never receive null.
            if (String.IsNullOrEmpty(status))
            {
                // A null or empty status still gets an extended object, which in turn builds a
                // NullSelveRaStatus from the same input.
                return new NullSelveRaStatusExtended(status);
            }

            return new SelveRaStatusExtended(status);
        }
    }
}
